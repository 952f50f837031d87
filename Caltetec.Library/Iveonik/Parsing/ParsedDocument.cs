/*
 * Holds a document's text and the per-stem occurrence statistics that LexemeFinder.Parse replaces
 * on each run.
 */
using System.Collections.Generic;

namespace Iveonik.Parsing
{
	public class ParsedDocument
	{
		public string Text;

		public StatisticsType Statistics;

		public ParsedDocument()
		{ }

		public ParsedDocument(string text)
		{ Text = text; }

		public class StatisticsType
		{
			public int Length = 0;

			public Dictionary<int, LexemeEntries> Lexemes = new Dictionary<int,LexemeEntries>();

			/// <summary>
			/// Creates the stem's entry list on first use. Length grows by one for every entry
			/// added, duplicates included.
			/// </summary>
			public void AddEntry(int stemIndex,
				LexemeEntries.Entry entry)
			{
				LexemeEntries lexemeEntries;
				Lexemes.TryGetValue(stemIndex, out lexemeEntries);

				if (lexemeEntries == null)
				{
					lexemeEntries = new LexemeEntries(stemIndex);
					Lexemes.Add(stemIndex, lexemeEntries);
				}

				lexemeEntries.Entries.Add(entry);
				Length ++;
			}
		}
	}
}
