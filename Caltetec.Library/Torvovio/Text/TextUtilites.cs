using System;
using System.Text;

namespace Torvovio.Text {
	/// <summary>
	/// Character classes of natural text parsing (paragraphs, sentences, words, URLs)
	/// and text clean-up.
	/// </summary>
	public static class TextUtilites {
		const string SentenceTerminators=".!?\u2026";
		const string URLUserNameChars="._-'";
		const string URLChars="-._~:/?#@!$&*+=%";

		public static bool IsCRorLF(char c) {
			return c=='\r' || c=='\n';
		}

		public static bool IsParagraphTerminator(char c) {
			return IsCRorLF(c) || c=='\u2029' || c=='\f';
		}

		public static bool IsNotParagraphTerminator(char c) {
			return !IsParagraphTerminator(c);
		}

		public static bool IsNotSentenceTerminator(char c) {
			return SentenceTerminators.IndexOf(c)<0;
		}

		/// <summary>Space inside a line (not a line break).</summary>
		public static bool IsSpace(char c) {
			return char.IsWhiteSpace(c) && !IsParagraphTerminator(c);
		}

		public static bool IsNotSpace(char c) {
			return !IsSpace(c);
		}

		public static bool IsWhiteSpace(char c) {
			return char.IsWhiteSpace(c);
		}

		public static bool IsNotWhiteSpace(char c) {
			return !char.IsWhiteSpace(c);
		}

		public static bool IsWordsElement(char c) {
			// Non-spacing marks count as word characters so combining accents do not split a word.
			return char.IsLetterOrDigit(c) || char.GetUnicodeCategory(c)==System.Globalization.UnicodeCategory.NonSpacingMark;
		}

		/// <summary>
		/// Unlike IsWordsElement, this leaves out non-spacing marks, so a word cannot start with a
		/// combining mark.
		/// </summary>
		public static bool IsNotWordsFirstElement(char c) {
			return !char.IsLetterOrDigit(c);
		}

		public static bool IsNotWordsLastElement(char c) {
			return !IsWordsElement(c);
		}

		public static bool IsNotURLFirstChar(char c) {
			return !char.IsLetterOrDigit(c);
		}

		public static bool IsURLValidChar(char c) {
			return char.IsLetterOrDigit(c) || URLChars.IndexOf(c)>=0;
		}

		/// <summary>Characters which join word parts: "a.b", "e-mail", "user_name", "it's".</summary>
		public static bool IsURLUserNameValidChar(char c) {
			return char.IsLetterOrDigit(c) || URLUserNameChars.IndexOf(c)>=0;
		}

		/// <summary>
		/// Removes formatting of DOS texts: hyphens of wrapped words are dropped,
		/// single line breaks inside paragraphs become spaces; empty lines stay.
		/// </summary>
		public static string RemoveDOSFormatting(string text) {
			StringBuilder res=new StringBuilder(text.Length);
			for(int i=0; i<text.Length; i++) {
				if(!IsCRorLF(text[i])) {
					res.Append(text[i]);
					continue;
				}
				int next=i+1;
				// Two different CR/LF characters are one break; "\n\n" is two breaks, so an empty
				// line stays.
				if(next<text.Length && IsCRorLF(text[next]) && text[next]!=text[i])
					next++; // пара CR LF
				int end=res.Length;
				while(end>0 && IsSpace(res[end-1]))
					end--;
				// Joined only when the line ends in a letter, digit, comma or hyphen (trailing
				// spaces ignored) and the next line starts with a non-whitespace character. An
				// empty or indented next line keeps the break.
				bool glue=end>0 && next<text.Length && IsNotWhiteSpace(text[next]) && (char.IsLetterOrDigit(res[end-1]) || res[end-1]==',' || res[end-1]=='-');
				if(!glue) {
					res.Append(text, i, next-i);
					i=next-1;
					continue;
				}
				res.Length=end;
				// "inter-\r\nnational" becomes "international"; otherwise the break becomes one
				// space, so "one,\r\ntwo" gives "one, two".
				if(res[end-1]=='-' && end>1 && char.IsLetter(res[end-2]) && char.IsLower(text[next]))
					res.Length=end-1; // перенос слова
				else
					res.Append(' ');
				i=next-1;
			}
			return res.ToString();
		}

		/// <summary>
		/// Replaces characters which XML 1.0 does not allow (control characters, lone surrogates, U+FFFE, U+FFFF).
		/// </summary>
		public static string ReplaceXML10InvalidChars(string text, char replacement) {
			if(text==null)
				return text;
			char[] res=text.ToCharArray();
			for(int i=0; i<res.Length; i++) {
				char c=res[i];
				// A valid surrogate pair is kept by skipping both halves; only a lone surrogate is
				// replaced.
				if(char.IsHighSurrogate(c) && i+1<res.Length && char.IsLowSurrogate(res[i+1])) {
					i++;
					continue;
				}
				if(c<0x20 && c!='\t' && c!='\n' && c!='\r' || char.IsSurrogate(c) || c=='\uFFFE' || c=='\uFFFF')
					res[i]=replacement;
			}
			return new string(res);
		}
	}
}
