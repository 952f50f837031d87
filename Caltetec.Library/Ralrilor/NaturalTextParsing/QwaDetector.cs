using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Ralrilor.NaturalTextParsing
{
	/// <summary>Specialized class that holds serializable data about one language</summary>
	public class QwaHolder
	{
		/// <summary>	This labels are used to identify correct data file	</summary>
		const long label = 3487031236703123281L;

		/// <summary>
		/// Not serialized; the code that loads from a stream passes it to the constructor instead.
		/// </summary>
		public string LangCode { get { return _LangCode; } }
		string _LangCode = "";

		/// <summary>Letters (probably from set of letter to show language identity)</summary>
		string _Symbols;
		public string Symbols { get { return _Symbols; } set { _Symbols = value; } }

		/// <summary>Sorted Words by descending of usage frequence</summary>
		public readonly List<string> Words = new List<string>();


		public QwaHolder(string langCode)
		{
			_LangCode = langCode;
		}

		/// <summary>Read data from stream (see Store to save content to the stream)</summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		public static QwaHolder FromStream(Stream stream)
		{
			// The reader is never disposed, so the stream stays open and belongs to the caller.
			// Field order must match Store exactly: label, LangCode, Symbols, word count, words.
			BinaryReader reader = new BinaryReader(stream);
			// A wrong first 8 bytes rejects the stream before any string is read.
			if (reader.ReadInt64() != label)
				throw new IOException("Stream must start from valid label.");
			string langcode = reader.ReadString();
			QwaHolder res = new QwaHolder(langcode);
			res.Symbols = reader.ReadString();
			// A negative count reads no words.
			int cnt = reader.ReadInt32();
			for (int i = 0; i < cnt; i++)
				res.Words.Add(reader.ReadString());
			return res;
		}

		/// <summary>Read data from file (see Store to save content to the file)</summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static QwaHolder FromFile(string filename)
		{
			using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
				return FromStream(stream);
		}

		/// <summary>Save data to stream</summary>
		/// <param name="stream"></param>
		public void Store(Stream stream)
		{
			// Symbols must be set before storing: it starts as null, and BinaryWriter throws on a
			// null string.
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(label);
			writer.Write(LangCode);
			writer.Write(Symbols);
			writer.Write(Words.Count);
			foreach (string s in Words)
				writer.Write(s);
		}

		/// <summary>Save data to file</summary>
		/// <param name="filename"></param>
		public void Store(string filename)
		{
			using (FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
				Store(stream);
		}
	}

	/// <summary>Quick and dirty language detector</summary>
	public class Qwa
	{
		public const int LeaveBestWordsNumber = 1000;

		/// <summary>Class stores pointer to string</summary>
		class StringPointer
		{
			/// <summary>
			/// Holder indexes stay valid because the detector copies the holder list once and never
			/// reorders it.
			/// </summary>
			public readonly int LanguageIdx; //! Holders[LanguageIdx]
			public readonly int Pos; //! Holders[LanguageIdx].Words[Pos]

			public StringPointer(int languageIdx, int pos)
			{
				LanguageIdx = languageIdx;
				Pos = pos;
			}
		}

		/// <summary>Class stores language possible Symbols</summary>
		class CharInfo
		{
			/// <summary>true if language with this index contains this symbol</summary>
			public readonly bool[] ContainedIn;
			public bool IsUnique;

			public CharInfo(int languagesNumber) { ContainedIn = new bool[languagesNumber]; }
			/// <summary>
			/// A symbol is unique only when exactly one language contains it. The scan stops at the
			/// second hit, and a symbol no language contains stays non-unique.
			/// </summary>
			public void FillUnique()
			{
				int cntTrue = 0;
				IsUnique = false;
				foreach (bool b in ContainedIn)
				{
					if (b)
					{
						cntTrue++;
						if (cntTrue > 1)
							return;
					}
				}
				if (cntTrue == 1) IsUnique = true;
			}
		}

		List<QwaHolder> holders;
		/// <summary>Return detector's holders</summary>
		public List<QwaHolder> Holders { get { return holders; } }

		Dictionary<string, List<StringPointer>> wordsHash = new Dictionary<string, List<StringPointer>>();
		Dictionary<char, CharInfo> charsHash = new Dictionary<char, CharInfo>();

		/// <summary>
		/// Apostrophes and hyphens stay inside a token, so "don't" and "x-ray" are single words.
		/// </summary>
		static Regex wordsDivider = new Regex(@"[\w'-]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		public Qwa(IEnumerable<QwaHolder> holders)
		{
			// Hashes are built only here. Adding, removing or editing holders through Holders
			// afterwards leaves wordsHash and charsHash out of step.
			this.holders = new List<QwaHolder>(holders);
			FillHash();
		}

		/// <summary>Fill wordsHash and charsHash from holders</summary>
		void FillHash()
		{
			wordsHash.Clear();
			charsHash.Clear();
			for (int hldrIdx = 0; hldrIdx < holders.Count; hldrIdx++)
			{
				QwaHolder holder = holders[hldrIdx];

				// fill charsHash
				foreach (char c in holder.Symbols)
				{
					CharInfo ci;
					if (!charsHash.TryGetValue(c, out ci))
					{
						// ContainedIn is sized to the full holder count so every language index is
						// valid.
						ci = new CharInfo(holders.Count);
						charsHash.Add(c, ci);
					}
					ci.ContainedIn[hldrIdx] = true;
				}

				// fill wordsHash
				for (int wrdIdx = 0; wrdIdx < holder.Words.Count; wrdIdx++)
				{
					string word = holder.Words[wrdIdx];
					List<StringPointer> strPlist;
					if (!wordsHash.TryGetValue(word, out strPlist))
					{
						strPlist = new List<StringPointer>();
						wordsHash.Add(word, strPlist);
					}
					// A word listed twice in one holder gets two pointers, so it scores twice in
					// Weight.
					strPlist.Add(new StringPointer(hldrIdx, wrdIdx));
				}
			}
			foreach (CharInfo ci in charsHash.Values)
				ci.FillUnique();
		}

		/// <summary>Return Weight of each holder by effective algoritm</summary>
		/// <param name="textsWords">it must all UPPERCASE</param>
		public long[] Weight(IEnumerable<string> textsWords)
		{
			// textsWords is enumerated twice, so it must be re-enumerable. Holder words must be
			// uppercase to match.
			long[] weights = new long[holders.Count];

			// first pass: check alphabet occurence
			foreach (string textWord in textsWords)
			{
				foreach (char c in textWord)
				{
					CharInfo ci;
					if (!charsHash.TryGetValue(c, out ci))
						continue;
					// Characters found in no holder's Symbols are skipped. A unique symbol gives
					// its language +20 and every other language -10. A shared symbol gives +1 to
					// each language containing it and -2 to the rest.
					for (int hldrIdx = 0; hldrIdx < weights.Length; hldrIdx++)
						if (ci.IsUnique)
							if (ci.ContainedIn[hldrIdx])
								weights[hldrIdx] += 20;
							else
								weights[hldrIdx] -= 10;
						else
							if (ci.ContainedIn[hldrIdx])
								weights[hldrIdx] += 1;
							else
								weights[hldrIdx] -= 2;
				}
			}

			// sceond pass: check vocabulary occurence
			foreach (string word in textsWords)
			{
				List<StringPointer> strPlist;
				if (wordsHash.TryGetValue(word, out strPlist))
				{
					if (strPlist.Count == 1)
					{
						StringPointer ptr = strPlist[0];
						// A word found in only one language scores +20 when it lies in the first
						// half of that list, else +5. For example, with 1000 words, Pos 499 gives
						// +20 and Pos 500 gives +5.
						if (holders[ptr.LanguageIdx].Words.Count / 2 > ptr.Pos)
							weights[ptr.LanguageIdx] += 20;
						else
							weights[ptr.LanguageIdx] += 5;
					}
					else
					{
						// A shared word gives +5 to each language listing it, once per listing.
						foreach (StringPointer ptr in strPlist)
							weights[ptr.LanguageIdx] += 5;
					}
				}
			}
			return weights;
		}

		#region utility functions

		// Convert text to pure upper-case words list
		public static IEnumerable<string> TextToWords(string text)
		{
			MatchCollection mc = wordsDivider.Matches(text);
			List<string> res = new List<string>(mc.Count);
			foreach (Match m in mc)
				res.Add(m.Value.ToUpperInvariant());
			return res;
		}

		class CountedString : IComparable<CountedString>
		{
			public int Counter;
			public readonly string Value = "";

			public CountedString(string ngram) { Value = ngram; }
			public int CompareTo(CountedString other)
			{
				// Negated so that List.Sort yields descending counts.
				return -Counter.CompareTo(other.Counter); // sort by descending
			}
		}

		/// <summary>Due to performance reasons we must limit words count</summary>
		public static IEnumerable<string> LeaveBestStrings(IEnumerable<string> strings, int count)
		{
			// Keeps at most count strings, most frequent first, then drops every string seen only
			// once. For example, a:5, b:3, c:1, d:1 with count 3 gives a, b. Ties come back in no
			// fixed order, and a negative count throws.
			Dictionary<string, CountedString> cntStrs = new Dictionary<string, CountedString>();
			foreach (string str in strings)
			{
				CountedString cs;
				if (!cntStrs.TryGetValue(str, out cs))
				{
					cs = new CountedString(str);
					cntStrs.Add(str, cs);
				}
				cs.Counter++;
			}
			List<CountedString> sorted = new List<CountedString>(cntStrs.Values);
			sorted.Sort();
			if (sorted.Count > count)
				sorted.RemoveRange(count, sorted.Count - count);
			while (sorted.Count > 0)
			{
				if (sorted[sorted.Count - 1].Counter < 2)
					sorted.RemoveAt(sorted.Count - 1);
				else
					break;
			}
			List<string> result = new List<string>(sorted.Count);
			foreach (CountedString item in sorted)
				result.Add(item.Value);
			return result;
		}

		#endregion
	}
}
