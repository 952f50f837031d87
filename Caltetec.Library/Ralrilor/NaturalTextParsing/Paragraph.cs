/*
 * Paragraph span over a parent container's text, with its own lists of sentences and words; these
 * hold the same objects as the divider's lists.
 */
namespace Ralrilor.NaturalTextParsing
{
    public class Paragraph : TextContainer
    {
        protected ContainersList fWords=new ContainersList();
        protected ContainersList fSentences=new ContainersList();

        internal Paragraph(TextContainer textSource, int firstChar, int lastChar) : base(textSource, firstChar, lastChar)
        { }

        public ContainersList Words
        {
            get { return fWords; }
        }

        public ContainersList Sentences
        {
            get { return fSentences; }
        }
    }
}
