/*
 * Turns a query string into QueryLexeme items in the order they appear, each keeping its start and
 * length in the query. The loop alternates two steps: text up to the next double quote is split
 * into single words, dropping any a service test accepts, then the quoted part becomes one phrase
 * or one word.
 */
using System.Collections.Generic;

using Iveonik.Parsing;
using Iveonik.Thesaurus.WebCloud;

namespace Iveonik.Thesaurus.QueryRules
{
	/// <summary>Tells whether a word of a query is a service word (an operator), not a word to search.</summary>
	public delegate bool IsServiceDelegate(string word);

	/// <summary>
	/// Splits a query into its words and "quoted phrases", each with its place in the query; service words are skipped.
	/// </summary>
	public class QueryParser
	{
		#region Constructors

		public QueryParser(IsServiceDelegate[] isService)
		{
			_isService = isService;
		}

		#endregion // Constructors

		#region Public Methods

		public List<QueryLexeme> Parse(string query)
		{
			List<QueryLexeme> result = new List<QueryLexeme>();
			int i = 0;
			while (i < query.Length)
			{
				int quote = query.IndexOf('"', i);
				// Unquoted words are taken only up to the next quote, or to the end when no quote
				// is left.
				int end = quote < 0 ? query.Length : quote;
				foreach (LexemeEntries.Entry entry in CrutchParser.ParseBySeparators(query, i, end - i))
				{
					int start = entry.Start;
					int length = entry.Length;
					CrutchParser.TrimPunctuation(query, ref start, ref length);
					string word = query.Substring(start, length);
					if (length > 0 && !IsService(word))
					{
						result.Add(new QueryLexeme(new Lexeme(word), new LexemeEntries.Entry(start, length)));
					}
				}
				if (quote < 0)
				{
					break;
				}
				int close = query.IndexOf('"', quote + 1);
				// An unclosed quote runs to the end of the query.
				if (close < 0)
				{
					close = query.Length;
				}
				// Words inside quotes are not checked against the service tests.
				List<string> words = new List<string>();
				foreach (LexemeEntries.Entry entry in CrutchParser.ParseBySeparators(query, quote + 1, close - quote - 1))
				{
					int start = entry.Start;
					int length = entry.Length;
					CrutchParser.TrimPunctuation(query, ref start, ref length);
					if (length > 0)
					{
						words.Add(query.Substring(start, length));
					}
				}
				i = close + 1;
				// The entry spans both quotes: in find "red car" now the quote is at 5 and the
				// close at 13, so i is 14 and the entry is start 5, length 9; an unclosed quote
				// makes i Length+1, which Min cuts back and which ends the loop.
				LexemeEntries.Entry phrase = new LexemeEntries.Entry(quote, System.Math.Min(i, query.Length) - quote);
				// Empty quotes add nothing; a single quoted word becomes a plain Lexeme.
				if (words.Count > 1)
				{
					result.Add(new QueryLexeme(new LexemeChain(words), phrase));
				}
				else if (words.Count == 1)
				{
					result.Add(new QueryLexeme(new Lexeme(words[0]), phrase));
				}
			}
			return result;
		}

		#endregion // Public Methods

		#region Private Methods

		private bool IsService(string word)
		{
			// True when any test accepts the word; with no tests, no word is a service word.
			foreach (IsServiceDelegate isService in _isService)
			{
				if (isService(word))
				{
					return true;
				}
			}
			return false;
		}

		#endregion // Private Methods

		private IsServiceDelegate[] _isService;
	}
}
