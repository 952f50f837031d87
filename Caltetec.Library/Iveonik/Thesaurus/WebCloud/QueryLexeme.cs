/*
 * Wraps another lexeme together with its place in the query text; every ILexeme member reads
 * through to the wrapped lexeme.
 */
using System.Collections.Generic;

using Iveonik.Parsing;

namespace Iveonik.Thesaurus.WebCloud
{
	/// <summary>
	/// A word or a quoted phrase of a query, with its place in the query's text.
	/// </summary>
	public class QueryLexeme : ILexeme
	{
		#region Public Properties

		public ILexeme Lexeme { get; private set; }

		public LexemeEntries.Entry QueryEntry { get; private set; }

		#endregion // Public Properties

		#region Constructors

		public QueryLexeme(ILexeme lexeme)
			: this(lexeme, new LexemeEntries.Entry())
		{
		}

		public QueryLexeme(ILexeme lexeme, LexemeEntries.Entry queryEntry)
		{
			Lexeme = lexeme;
			QueryEntry = queryEntry;
		}

		#endregion // Constructors

		#region ILexeme Members

		public int StemIndex
		{
			get { return Lexeme.StemIndex; }
			// The stem index is written to the wrapped lexeme, so every holder of that lexeme sees
			// it.
			set { Lexeme.StemIndex = value; }
		}

		public string Word
		{
			get { return Lexeme.Word; }
		}

		public int CountParts
		{
			get { return Lexeme.CountParts; }
		}

		public IEnumerable<ILexeme> Parts
		{
			get { return Lexeme.Parts; }
		}

		#endregion // ILexeme Members
	}
}
