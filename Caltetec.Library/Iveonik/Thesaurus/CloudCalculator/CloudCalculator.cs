using System;
using System.Collections.Generic;

using Iveonik.Parsing;

namespace Iveonik.Thesaurus.CloudCalculator
{
	/// <summary>
	/// Ranks the words found together with the query's words in the same documents.
	/// </summary>
	public class CloudCalculator
	{
		#region Public Types

		/// <summary>
		/// Option set for CloudCalculator; the shown code stores it but never reads it.
		/// </summary>
		public enum OptionsType
		{
			/// <summary>Documents are given as their key phrases.</summary>
			CutDocumentToPhraces
		}

		#endregion // Public Types

		#region Constructors

		public CloudCalculator(OptionsType options)
		{
			_options = options;
		}

		#endregion // Constructors

		#region Public Methods

		/// <summary>
		/// A document weighs as strongly as it holds the query's words (every document weighs 1 when there is no query);
		/// each other word weighs the sum over documents of the document's weight times the word's count there.
		/// The countWords heaviest words come back with weights scaled to 1, and a link for each pair of them
		/// (query words included) found together in a related document.
		/// </summary>
		public CloudResult Calculate(IList<ILexeme> query, List<FinderResults> docs, int countWords, MultilingualLexemeCollection lexems)
		{
			CloudResult result = new CloudResult();
			Dictionary<int, FinderResults.LexemeResult> related = new Dictionary<int, FinderResults.LexemeResult>();
			List<KeyValuePair<double, FinderResults>> weightedDocs = new List<KeyValuePair<double, FinderResults>>();

			foreach (FinderResults doc in docs)
			{
				// With a query a document starts at 0 and gains only from its query words; with no
				// query every document weighs 1.
				double docWeight = (query == null || query.Count == 0) ? 1 : 0;
				foreach (FinderResults.LexemeResult word in doc.Lexemes.Values)
				{
					if (IsQueryWord(word.Word, query))
					{
						// A phrase holding a query word counts too: a document with the query word
						// twice and such a phrase once weighs 3.
						docWeight += word.Count;
					}
				}
				// Documents without any query word are dropped from both the word sums and the
				// links.
				if (docWeight <= 0)
				{
					continue;
				}
				weightedDocs.Add(new KeyValuePair<double, FinderResults>(docWeight, doc));
				foreach (KeyValuePair<int, FinderResults.LexemeResult> word in doc.Lexemes)
				{
					// Query words, and phrases holding one, never become related words.
					if (IsQueryWord(word.Value.Word, query))
					{
						continue;
					}
					FinderResults.LexemeResult sum;
					if (!related.TryGetValue(word.Key, out sum))
					{
						sum = new FinderResults.LexemeResult(word.Value.Word, 0);
						related[word.Key] = sum;
					}
					sum.Count += word.Value.Count;
					// A word seen twice in a document of weight 3 and once in one of weight 1 sums
					// to 7.
					sum.Weight += docWeight * word.Value.Count;
				}
			}

			List<FinderResults.LexemeResult> ranked = new List<FinderResults.LexemeResult>(related.Values);
			ranked.Sort(new FinderResults.LexemeResult.WeightDescComparer());
			// countWords must not be negative, or RemoveRange throws.
			if (ranked.Count > countWords)
			{
				ranked.RemoveRange(countWords, ranked.Count - countWords);
			}
			// The list is heaviest first, so weights 7 and 3.5 become 1 and 0.5; 1 for an empty
			// list only keeps the division defined.
			double maxWeight = ranked.Count > 0 ? ranked[0].Weight : 1;
			foreach (FinderResults.LexemeResult word in ranked)
			{
				word.Weight /= maxWeight;
				result.Lexems.Lexemes[word.Word.StemIndex] = word;
			}

			List<ILexeme> cloud = new List<ILexeme>();
			if (query != null)
			{
				// Query words lead the cloud, so links among them and to related words are counted
				// too.
				cloud.AddRange(query);
			}
			foreach (FinderResults.LexemeResult word in ranked)
			{
				cloud.Add(word.Word);
			}
			for (int i = 0; i < cloud.Count; i++)
			{
				// Each unordered pair is visited once; the cost grows with the square of the cloud
				// size times the number of documents.
				for (int j = i + 1; j < cloud.Count; j++)
				{
					double strength = 0;
					foreach (KeyValuePair<double, FinderResults> doc in weightedDocs)
					{
						if (Contains(doc.Value, cloud[i], query) && Contains(doc.Value, cloud[j], query))
						{
							// A link weighs the summed weights of the documents holding both
							// words.
							strength += doc.Key;
						}
					}
					if (strength > 0)
					{
						result.Links.Add(new CloudResult.LexemsLink(cloud[i], cloud[j], strength));
					}
				}
			}
			return result;
		}

		#endregion // Public Methods

		#region Private Methods

		/// <summary>The word is one of the query's words, or a phrase that holds one of them.</summary>
		private static bool IsQueryWord(ILexeme word, IEnumerable<ILexeme> query)
		{
			// A null query matches nothing.
			if (query == null)
			{
				return false;
			}
			foreach (ILexeme queryWord in query)
			{
				if (SameWord(word, queryWord))
				{
					return true;
				}
				if (word.CountParts > 1)
				{
					foreach (ILexeme part in word.Parts)
					{
						if (SameWord(part, queryWord))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private static bool SameWord(ILexeme first, ILexeme second)
		{
			// A negative stem index never matches by stem, so two words without stems compare by
			// text, ignoring case.
			return (first.StemIndex >= 0 && first.StemIndex == second.StemIndex) ||
				String.Equals(first.Word, second.Word, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>The related document holds the word (a query word: as itself or inside a phrase).</summary>
		private static bool Contains(FinderResults doc, ILexeme word, IList<ILexeme> query)
		{
			// Other words are looked up by stem index; a query word may sit inside a phrase, so
			// every entry of the document is checked.
			if (query == null || !query.Contains(word))
			{
				return doc.Lexemes.ContainsKey(word.StemIndex);
			}
			foreach (FinderResults.LexemeResult found in doc.Lexemes.Values)
			{
				if (IsQueryWord(found.Word, new ILexeme[] { word }))
				{
					return true;
				}
			}
			return false;
		}

		#endregion // Private Methods

		private OptionsType _options;
	}

	/// <summary>
	/// The words of a cloud with their weights, and the links between words found together.
	/// </summary>
	public class CloudResult
	{
		#region Public Classes

		public class LexemsLink
		{
			public ILexeme First;
			public ILexeme Second;
			public double Weight;

			public LexemsLink(ILexeme first, ILexeme second, double weight)
			{
				First = first;
				Second = second;
				Weight = weight;
			}
		}

		#endregion // Public Classes

		#region Public Fields

		public FinderResults Lexems = new FinderResults();

		public List<LexemsLink> Links = new List<LexemsLink>();

		#endregion // Public Fields
	}
}
