/*
 * Splits text into WordItems through TextDivider. URLs are kept whole and flagged as hyperlinks.
 * With additional splitting on, which is the default, other words are broken at hyphens and
 * one-character pieces are dropped. A piece with exactly one dot is then split into two words when
 * neither part contains punctuation. Null or empty text yields an empty list, never null.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace Ralrilor.Common {
	public static class Parser {
		#region Разбор журнала на слова

		public static IList<WordItem> Parse(string text) {
			return Parse(text, true);
		}

		private static string[] SplitString = { "-" };
		public static IList<WordItem> Parse(string text, bool additionalSplitOn) {
			List<WordItem> result = null;

			if(!string.IsNullOrEmpty(text)) {
				Ralrilor.NaturalTextParsing.TextDivider divider = new Ralrilor.NaturalTextParsing.TextDivider();
				divider.Parse(text);
				result = Parser.NPTPtoWordItem(divider, additionalSplitOn);
			}

			if(result!=null) return result;
			else return new List<WordItem>();
		}

		/// <summary>
		/// The language argument is not used; the call is the same as Parse(text).
		/// </summary>
		public static IList<WordItem> Parse(string text, CultureInfo language) {
			return Parse(text);
		}

		public static List<WordItem> NPTPtoWordItem(Ralrilor.NaturalTextParsing.TextDivider td) {
			return Parser.NPTPtoWordItem(td, true);
		}

		public static List<WordItem> NPTPtoWordItem(Ralrilor.NaturalTextParsing.TextDivider td, bool additionalSplitOn) {
			// A null divider gives an empty list.
			if(td==null) return new List<WordItem>();

			List<WordItem> source = new List<WordItem>(td.Words.Count);
			for(int i = 0; i<td.Words.Count; i++) {
				// Each element of Words is cast to Word, so any other element type throws
				// InvalidCastException.
				Ralrilor.NaturalTextParsing.Word word = (Ralrilor.NaturalTextParsing.Word)td.Words[i];
				if(word.IsURL) source.Add(new WordItem(word.Text, true));
                
				else if (additionalSplitOn)
				{
					// Example: "state-of-the-art" gives "state", "of", "the" and "art", while
					// "e-mail" gives only "mail" because "e" is one character. RemoveEmptyEntries
					// drops the empty pieces left by leading or doubled hyphens.
					string[] splits = word.Text.Split(SplitString, StringSplitOptions.RemoveEmptyEntries);
					if(splits!=null)
						foreach(string split in splits)
							if(!string.IsNullOrEmpty(split) && split.Length>1)
								source.AddRange(Parser.SplitSentences(new WordItem(split)));
				}
                else source.Add(new WordItem(word.Text, false));
			}

			return source;
		}

		private static List<WordItem> SplitSentences(WordItem wordItem) {
			List<WordItem> dest = new List<WordItem>(1);

			// Items without punctuation, and items made only of digits and symbols (IsNumber),
			// pass through unchanged, so "3.14" stays whole.
			if(!wordItem.ContainsPunctuation || wordItem.IsNumber) dest.Add(wordItem);
			else {
				bool pass = false;

				string[] splits = wordItem.Word.Split('.');
				// The split needs exactly one dot and at least one side longer than one character.
				// "end.Start" gives "end" and "Start". "a.b" and "x.y.z" stay whole. A trailing
				// dot, as in "end.", yields "end" and an empty WordItem.
				if(splits.Length==2 && (splits[0].Length>1 || splits[1].Length>1)) {
					WordItem word0 = new WordItem(splits[0]), word1 = new WordItem(splits[1]);
					if(!word0.ContainsPunctuation && !word1.ContainsPunctuation) {
						dest.Add(word0);
						dest.Add(word1);
						pass = true;
					}
				}

				if(!pass) dest.Add(wordItem);
			}

			return dest;
		}

		#endregion
	}
}
