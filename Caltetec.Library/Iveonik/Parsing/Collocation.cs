/*
 * Pairs a lexeme with its occurrence lists, copying each list so later changes to the source lists
 * don't reach it.
 */
namespace Iveonik.Parsing
{
	internal class Collocation
	{
		private ILexeme _lexeme;
		private CollocationEntries _entries;
		public ILexeme Lexeme
		{ get { return _lexeme; } }
		public CollocationEntries Entries
		{ get { return _entries; } }
		public Collocation(ILexeme lexeme, CollocationEntries entries)
		{
			_lexeme = lexeme;
			_entries = new CollocationEntries(entries);
        }
	}
}
