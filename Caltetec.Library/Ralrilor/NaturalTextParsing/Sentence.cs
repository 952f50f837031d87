/*
 * Sentence span over a parent container's text, with a list of the words found inside it.
 */
namespace Ralrilor.NaturalTextParsing
{
    public class Sentence : TextContainer
    {
        protected ContainersList fWords=new ContainersList();

        internal Sentence(TextContainer textSource, int firstChar, int lastChar) : base(textSource, firstChar, lastChar)
        { }

        public ContainersList Words
        {
            get { return fWords; }
        }
    }
}
