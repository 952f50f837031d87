/*
 * A value type holding a word string and a hyperlink flag, with character tests used by the
 * parsing code. ContainsNumbers checks for any digit and ContainsPunctuation for any listed
 * symbol. IsNumber checks whether nothing is left after trimming whitespace and then digits and
 * symbols from both ends. A null or empty word gives false for all three.
 */
using System;

namespace Ralrilor.Common
{
	[Serializable]
	public struct WordItem
	{
		public string Word;
		private bool _isHyperlink;
		public bool IsHyperlink { get { return this._isHyperlink; } }
		public bool ContainsNumbers {
			get {
				if(string.IsNullOrEmpty(this.Word)) return false;
				return this.Word.IndexOfAny(_numbers)>=0;
			}
		}
		public bool IsNumber {
			get {
				if(string.IsNullOrEmpty(this.Word)) return false;

				// Example: "3.14" trims to empty, so it counts as a number. "12abc" trims only to
				// "abc" and does not.
				string word = this.Word.Trim();
				word = word.Trim(_nonliterals);
				return string.IsNullOrEmpty(word);
			}
		}
		public bool ContainsPunctuation {
			get {
				if(string.IsNullOrEmpty(this.Word)) return false;
				return this.Word.IndexOfAny(_punctuation)>=0;
			}
		}

        static char[] _numbers = new[] {
			'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'
		};
		static char[] _punctuation = new [] {
			'+', '-', '.', ';', '?', ':', '@', '&', '|', '=', '+', '\'', '"', '%', '/', '\\', '(', ')', '$', '_', '!', '<', '>', '[', ']'
		};
		static char[] _nonliterals = new [] {
			'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '+', '-', '.', ';', '?', ':', '@', '&', '|', '=', '+', '\'', '%', '/', '\\', '(', ')', '$', '_', '!', '<', '>', '[', ']'
		};

		public WordItem(string word):this(word, false) {}
		public WordItem(string word, bool isHyperlink) {
			this.Word = word; this._isHyperlink = isHyperlink;
		}

		/// <summary>
		/// Empty has a null Word, so IsEmpty(Empty) is true.
		/// </summary>
		public static WordItem Empty { get { return new WordItem(); } }

		public static bool IsEmpty(WordItem item) { return string.IsNullOrEmpty(item.Word); }

		public override string ToString() { return this.Word;}
	}
}
