/*
 * Splits a span of text into word entries (start and length pairs) by one of three rules: runs of
 * letters and digits, runs between separators and punctuation, or runs between separators only.
 * Each splitter clamps the span end to the text length. TrimPunctuation narrows one span in place,
 * and ToStringArray turns entries back into strings.
 */
using System;
using System.Collections.Generic;

namespace Iveonik.Parsing
{
	public static class CrutchParser
	{
		public static List<LexemeEntries.Entry> ParseByPunctuation(string text)
		{
			return ParseByPunctuation(text, 0, text.Length);
		}

		public static List<LexemeEntries.Entry> ParseBrutal(string text)
		{
			return ParseBrutal(text, 0, text.Length);
		}

		/// <summary>
		/// A word is a run of letters, digits and apostrophes that starts with a letter or digit.
		/// For example, "rock'n'roll'" yields one entry covering "rock'n'roll".
		/// </summary>
		public static List<LexemeEntries.Entry> ParseBrutal(string text, int start, int length)
		{
			List<LexemeEntries.Entry> entries = new List<LexemeEntries.Entry>();

			int end = Math.Min(start + length, text.Length);
			int i = start;

			while (i < end)
			{
				// Пропускаем разделители слов
				while (i < end && !char.IsLetterOrDigit(text, i))
					i++;

				if (i < end)
				{
					int j = i;
					// Собираем слово
					for (; j < end && (text[j] == '\'' || char.IsLetterOrDigit(text, j)); j++)
						; // empty

					// Некоторые отсекаемые исчисляемые элементы
					for (; text[j - 1] == '\''; j--)
						; // empty

					// The trailing-apostrophe trim cannot pass i, because text[i] is a letter or
					// digit, so every entry has a length of at least one.
					entries.Add(new LexemeEntries.Entry(i, j - i));

					i = j;
				}
			}

			return entries;
		}

		/// <summary>
		/// Skips separators and punctuation, then takes a run up to the next separator or
		/// punctuation mark other than an apostrophe, period or comma. A run holding a period or
		/// comma is kept whole only if WordItem.IsNumber accepts it. Otherwise it is split on
		/// commas alone, so "red,green" yields "red" and "green" while periods stay inside the
		/// pieces.
		/// </summary>
		public static List<LexemeEntries.Entry> ParseByPunctuation(string text, int start, int length)
		{
			List<LexemeEntries.Entry> entries = new List<LexemeEntries.Entry>();

			int end = Math.Min(start + length, text.Length);
			int i = start;

			while (i < end)
			{
				// Пропускаем разделители слов
				while (i < end && 
					(char.IsSeparator(text, i) || char.IsPunctuation(text, i)))
						i++;

				if (i < end)
				{
					int j = i;
					bool hasDot = false;

					// Собираем слово
					for (; j < end; j++)
					{
						if (text[j] == '.' || text[j] == ',')
							hasDot = true;
						else if (text[j] != '\'' &&
							(char.IsSeparator(text, j) || char.IsPunctuation(text, j)))
							break;
					}

					// Некоторые отсекаемые элементы
					for(; text[j - 1] == '\'';j--)
						; // empty

					if (!hasDot || WordItem.IsNumber(text, i, j - i))
						entries.Add(new LexemeEntries.Entry(i, j - i));
					else
					{
						int k = i;
						while (k < j)
						{
							// Пропускаем разделители слов
							while (k < end && text[k] == ',')
								k++;
							int m = k;
							while (m < j && text[m] != ',')
								m++;
							if (m > k)
								entries.Add(new LexemeEntries.Entry(k, m - k));
							k = m;
						}
					}

					i = j;
				}
			}

			return entries;
		}

		public static List<LexemeEntries.Entry> ParseBySeparators(string text, int start, int length)
		{
			List<LexemeEntries.Entry> entries = new List<LexemeEntries.Entry>();

			int end = Math.Min(start + length, text.Length);
			int i = start;

			while (i < end)
			{
				// Пропускаем разделители слов
				while (i < end && char.IsSeparator(text, i))
					i++;

				if (i < end)
				{
					int j = i;

					// Собираем слово
					while (j < end && !char.IsSeparator(text, j))
						j++;

					entries.Add(new LexemeEntries.Entry(i, j - i));
					i = j;
				}
			}

			return entries;
		}

		/// <summary>
		/// Moves start past leading punctuation and shortens length past trailing punctuation. It
		/// returns false, with length zero, when the span is empty or all punctuation. For "(42)."
		/// with start 0 and length 5, the result is start 1 and length 2, giving "42".
		/// </summary>
		public static bool TrimPunctuation(string text, ref int start, ref int length)
		{
			int end = start + length;
			while (start < end && char.IsPunctuation(text, start))
			{
				start++;
				length--;
			}
			if (start < end)
			{
				int i = end - 1;
				while (length > 0)
					if (char.IsPunctuation(text, i))
					{
						length--;
						i--;
					}
					else
						break;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each entry must lie inside text, or Substring throws.
		/// </summary>
		public static string[] ToStringArray(string text, IList<LexemeEntries.Entry> entries)
		{
			string[] result = new string[entries.Count];
			
			for (int i = 0; i < entries.Count; i++)
				 result[i] = text.Substring(entries[i].Start, entries[i].Length);

			return result;
		}
	}
}
