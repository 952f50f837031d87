/*
 * Splits a string into paragraphs, sentences and words, each stored as a slice of the divider's
 * own char array. Parse replaces the text, disposes the previous run's containers and calls
 * FindParagraphs. That calls FindSentences for each paragraph, which calls FindWords for each
 * sentence. Each container goes into the divider's flat list and also into its paragraph's or
 * sentence's list. Preprocessors rewrite the string before parsing; postprocessors receive the
 * finished divider.
 */
using System;
using Torvovio.Text;

namespace Ralrilor.NaturalTextParsing
{
	public class TextDivider: TextContainer
	{
		protected ContainersList fWords=new ContainersList();
		protected ContainersList fSentences=new ContainersList();
		protected ContainersList fParagraphs=new ContainersList();

		public TextDivider() : base("")
		{ }

        private bool CompareStringAndChars( int posToCompare, string str)
        {
            if(str.Length+posToCompare>fText.Length)
                return false;
            
            return String.Compare(new string(fText, posToCompare, str.Length), str, StringComparison.OrdinalIgnoreCase)==0;
        }
        
        /// <summary>
        /// Unlike CompareStringAndChars, this uppercases only the text side, so the prefix must be
        /// written in uppercase.
        /// </summary>
        private bool StartsFrom(int posToCompare, string prefix)
        {
            if(prefix.Length+posToCompare>fText.Length)
                return false;

            for(int i=0; i<prefix.Length; i++)
                if(Char.ToUpperInvariant(fText[posToCompare++])!=prefix[i])
                    return false;

            return true;
        }
        
		private bool IsURL(int startPos, ref int curPos, int lastPos)
		{
			if(TextUtilites.IsNotURLFirstChar(fText[startPos]))
				if(!((curPos<lastPos) && (fText[curPos]=='@')))
					return false;

			bool isProtocol = CompareStringAndChars(startPos, "HTTP:") ||
				StartsFrom(startPos, "WWW.") ||
				CompareStringAndChars(startPos, "FTP:") ||
				StartsFrom(startPos, "FTP.") ||
				CompareStringAndChars(startPos, "MAILTO:") ||
				CompareStringAndChars(startPos, "FILE:") ||
				CompareStringAndChars(startPos, "HTTPS:");

			if((curPos<lastPos) && (fText[curPos]=='@'))
				isProtocol=true;

			if(!isProtocol)
				return false;

			while((curPos<lastPos) && TextUtilites.IsURLValidChar(fText[curPos]))
				curPos++;

			while((curPos>startPos) && (curPos<=lastPos) && (">)}.!?\"".IndexOf(fText[curPos-1])>=0))
				curPos--;

			return true;
		}

		private void FindWords(Paragraph curPar, Sentence curSen)
		{
			int curPos=curSen.fFirstChar;
			int lastPos=curPos+curSen.fLength;

			while(curPos<lastPos)
			{
				while((curPos<lastPos) && TextUtilites.IsNotWordsFirstElement(fText[curPos]))
					curPos++;
				
				if(curPos>=lastPos)
					return;

				int startPos = curPos;

				// A character that is valid in a URL user name, followed by a URL-valid character,
				// is stepped over so the token continues. The lastPos-1 test keeps curPos+1 inside
				// the sentence.
				while(true)
				{
					while((curPos<lastPos) && TextUtilites.IsWordsElement(fText[curPos]))
						curPos++;

					if((curPos>=lastPos-1) || !TextUtilites.IsURLUserNameValidChar(fText[curPos]) || !TextUtilites.IsURLValidChar(fText[curPos+1]))
						break;

					curPos++;
				}

				bool isURL = IsURL(startPos, ref curPos, lastPos);

				// Non-URL words drop trailing characters that cannot end a word; URLs keep the end
				// that IsURL set.
				if(!isURL)
					while((curPos>startPos) && (curPos<=lastPos) && TextUtilites.IsNotWordsLastElement(fText[curPos-1]))
						curPos--;

				// One Word object sits in three lists, so ClearAndDispose on the divider's list
				// also disposes the words held by sentences and paragraphs.
				Word newWord = new Word(this, startPos, curPos);

				newWord.fIsURL = isURL;

				fWords.Add(newWord);
				curSen.Words.Add(newWord);
				curPar.Words.Add(newWord);
			}
		}

		/// <summary>
		/// Skips the terminator and the character after it, then reports whether the first
		/// character that is not a space is lowercase.
		/// </summary>
		private bool AfterSpacesIsLowercase(int start, int lastPos)
		{
			char c;

			for(int i=start+2; i<lastPos; i++)
				if(char.IsLower(c=fText[i]))
					return true;
                else if(TextUtilites.IsNotSpace(c))
					return false;
            
			return false;
		}

		private void FindSentences( Paragraph curPar)
		{
            int curPos = curPar.fFirstChar;
			int lastPos = curPos + curPar.fLength;
			int senStart = curPos;
			
			while(curPos<lastPos)
			{
                // eat spaces
				while((curPos<lastPos)&&TextUtilites.IsWhiteSpace(fText[curPos]))
					curPos++;
				
                if(curPos>=lastPos)
                    return;

				senStart = curPos;

				while(true)
				{
					curPos++;

					// скип некоцовых символов
					while((curPos<lastPos) && TextUtilites.IsNotSentenceTerminator(fText[curPos]))
						curPos++;

					// A terminator with a space two places back does not end the sentence. For
					// example, in "a J. Doe" the period at index 3 has a space at index 1.
					if(((curPos>1)&&(curPos+2<lastPos)) && TextUtilites.IsSpace(fText[curPos-2]))
						continue;

					// The sentence ends at the paragraph's end. It also ends when whitespace
					// follows a terminator that is at least 10 characters past senStart and the
					// next text is not lowercase. Otherwise scanning resumes.
					if((curPos+1>=lastPos) || (!TextUtilites.IsNotWhiteSpace(fText[curPos+1]) &&
						(curPos-senStart>=10) && !AfterSpacesIsLowercase(curPos, lastPos)))
						break;
					else
						continue;
				}
	
				// Moves past the terminator so that it stays inside the sentence.
				curPos++;

				int senEnd;
				if(curPos>=lastPos)
					senEnd = lastPos;
				else
					senEnd = curPos;

				Sentence newSentence = new Sentence( this, senStart, senEnd);

				fSentences.Add( newSentence);
				curPar.Sentences.Add(newSentence);
				FindWords(curPar, newSentence);
			}
		}

		private void FindParagraphs()
		{
			int curPos = 0;
			int lastPos = fText.Length;
			int paraStart = curPos;
			while(curPos<lastPos)
			{
				char currentChar = fText[curPos++];

				if(TextUtilites.IsParagraphTerminator(currentChar))
				{
					// curPos is already past the terminator, so curPos-1 leaves the terminator out
					// of the paragraph.
					Paragraph newParagraph = new Paragraph(this, paraStart, curPos-1);

					fParagraphs.Add(newParagraph);
					FindSentences(newParagraph);

					if(curPos<lastPos)
					{
						char newChar = fText[curPos];

						// A CR and LF pair in either order is consumed as one break; two equal
						// characters are handled separately.
						if(TextUtilites.IsCRorLF(currentChar) && TextUtilites.IsCRorLF(newChar) && (currentChar!=newChar))
							curPos++;
					}

					paraStart = curPos;
				}
			}

			// Text after the last terminator becomes a final paragraph.
			if(paraStart<lastPos)
			{
				Paragraph newParagraph = new Paragraph( this, paraStart, lastPos);
				
				fParagraphs.Add(newParagraph);
				FindSentences(newParagraph);
			}
			
		}
		
		public void Parse(string text)
		{
			this.fText = text.ToCharArray();
			fWords.ClearAndDispose();
			fSentences.ClearAndDispose();
			fParagraphs.ClearAndDispose();
			FindParagraphs();
		}

		/// <summary>
		/// Each preprocessor receives the previous one's output in array order, and postprocessors
		/// run after parsing; a null array is skipped.
		/// </summary>
		public void Parse(string text, ITextPreprocessor[] preprocessors, ITextPostprocessor[] postprocessors)
		{
			if(preprocessors!=null)
				for( int j = 0; j<preprocessors.Length; j++)
					text = preprocessors[j].PreprocessText(text);
			
			Parse(text);
			
			if(postprocessors!=null)
				for( int j = 0; j<postprocessors.Length; j++)
					postprocessors[j].PostprocessText(this);
		}
		
		public void Parse(string text, ITextPreprocessor preprocessor, ITextPostprocessor postprocessor)
		{
			if(preprocessor!=null)
				text = preprocessor.PreprocessText(text);
			
			Parse(text);
			
			if(postprocessor!=null)
				postprocessor.PostprocessText(this);
		}

		public void Parse(string text, ITextPreprocessor preprocessor)
		{
			Parse(text, preprocessor, null);
		}

		public void Parse(string text, ITextPostprocessor postprocessor)
		{
			Parse(text,null,postprocessor);
		}
		
		public ContainersList Words
		{
			get { return fWords; }
		}

		public ContainersList Sentences
		{
			get { return fSentences; }
		}

		public ContainersList Paragraphs
		{
			get { return fParagraphs; }
		}
	}
}
