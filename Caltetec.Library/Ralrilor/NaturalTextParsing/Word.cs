/*
 * Word span over the divider's text, which the divider flags when it recognizes a URL.
 */
namespace Ralrilor.NaturalTextParsing
{
    public class Word : TextContainer
    {
        internal bool fIsURL=false;

        internal Word(TextContainer textSource, int firstChar, int lastChar) : base(textSource, firstChar, lastChar)
        {  }

        public bool IsURL
        {
            get { return fIsURL; }
        }
    }
}
