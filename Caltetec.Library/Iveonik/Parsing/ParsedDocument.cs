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

			public void AddEntry(int stemIndex,
				LexemeEntries.Entry entry)
			{
				LexemeEntries lexemEntry;
				Lexemes.TryGetValue(stemIndex, out lexemEntry);

				if (lexemEntry == null)
				{
					lexemEntry = new LexemeEntries(stemIndex);
					Lexemes.Add(stemIndex, lexemEntry);
				}

				lexemEntry.Entries.Add(entry);
				Length ++;
			}
		}
	}
}
