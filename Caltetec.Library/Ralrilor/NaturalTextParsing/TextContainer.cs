/*
 * Span of text that is either a root owning its own char array or a slice of a parent container,
 * given by a start index and a length. Child containers read through their parent, so each slice
 * resolves against the root's array.
 */
using System;

namespace Ralrilor.NaturalTextParsing
{
    public class TextContainer
    {
        internal int fFirstChar;
        internal int fLength;
        internal TextContainer fTextSource;
        internal char[] fText;

        /// <summary>
        /// lastChar is exclusive: firstChar 5 and lastChar 9 give a length of 4.
        /// </summary>
        public TextContainer(TextContainer textSource, int firstChar, int lastChar)
        {
            fFirstChar = firstChar;
            fLength = lastChar - firstChar;
            fTextSource = textSource;
        }

        public TextContainer(string text)
        {
            fText = text.ToCharArray();
        }

        public void Dispose()
        {
            fTextSource = null;
            fText = null;
        }

        public string Text
        {
            get { return new string(Chars);  }
        }

        /// <summary>
        /// For a slice, this builds a fresh copy from the parent's Chars on every call; for a root,
        /// it returns the stored array itself.
        /// </summary>
        public char[] Chars
        {
            get
            {
                if( fTextSource != null)
                {
                    char[] result = new char[fLength];

                    Array.Copy(fTextSource.Chars, fFirstChar, result, 0, fLength);
                    return result;
                } 
                else
                    return fText;
            }
        }

        public int TextStart
        {
            get
            {
                if( fTextSource != null)
                {
                    return fFirstChar;
                } 
                else
                   return 0;
            }
		}

		public int TextLength
		{
			get
			{
				if( fTextSource != null)
				{
					return fLength;
				} 
				else
					return fText.Length;
			}
		}

		/// <summary>
		/// Inclusive last index, so an empty root gives -1.
		/// </summary>
		public int TextEnd
		{
			get
			{
				if( fTextSource != null)
				{
					return fFirstChar + fLength-1;
				} 
				else
					return fText.Length-1;
			}
		}
	}
}
