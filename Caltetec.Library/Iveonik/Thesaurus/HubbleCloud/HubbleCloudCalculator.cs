/*
 * Turns per-document keyword lists into weighted, deduplicated related lexemes for a word cloud.
 * The public CalculateMeta overloads convert their inputs to LexemeMeta queries and DocumentMeta
 * documents and then pass them to the list-based CalculateMeta. That method marks the query items
 * and calls Calculate. Calculate assigns stem indexes to the query and to every keyword from one
 * shared collection, counts the keywords per document and hands the counts to CloudCalculator. The
 * resulting weights are written back onto the LexemeMeta objects, so a run mutates the objects the
 * caller passed in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Iveonik.Parsing;

namespace Iveonik.Thesaurus.HubbleCloud
{
	public class DocumentMeta
	{
		#region Public Fields

		public IList<ILexeme> Keywords;

		public Information Info;

		#endregion

		#region Constructors

		public DocumentMeta(IEnumerable<ILexeme> keywords, Information info)
		{
			Keywords = new List<ILexeme>(keywords);
			Info = info;
		}

		public DocumentMeta()
		{
			Keywords = new List<ILexeme>();
			Info = new Information();
		}

		/// <summary>
		/// Splits each keyword string on separators and trims punctuation from each piece. Two or
		/// more non-empty pieces become a LexemeChain, exactly one becomes a Lexeme, and a string
		/// with none is dropped.
		/// </summary>
		public DocumentMeta(IEnumerable<string> keywords, string cultureName)
		{
			Keywords = new List<ILexeme>();
			Info = new Information() { Language = new CultureInfo(cultureName) };
			foreach (var item in keywords)
			{
				var lexems = new List<string>();
				foreach (LexemeEntries.Entry lexemeEntry in CrutchParser.ParseBySeparators(item, 0, item.Length))
				{
					int start = lexemeEntry.Start;
					int length = lexemeEntry.Length;
					CrutchParser.TrimPunctuation(item, ref start, ref length);
					if (length > 0)
						lexems.Add(item.Substring(start, length));
				}

				if (lexems.Count > 1)
				{
					Keywords.Add(new LexemeChain(lexems));
				}
				else if (lexems.Count > 0)
				{
					Keywords.Add(new Lexeme(lexems[0]));
				}
			}
		}

		#endregion // Constructors

		#region Public Classes

		public class Information
		{
			#region Public Fields

			public CultureInfo Language;

			public string Type;

			public string Name;

			/// <summary>
			/// Calculate takes the maximum of this value over all documents and records keyword
			/// times only when that maximum is above zero.
			/// </summary>
			public double Time;

			public List<string> Categories = new List<string>();

			#endregion // Public Fields
		}

		#endregion // Public Classes
	}

	public class HubbleCloudCalculator
	{
		#region Public Classes

		public class Result : IEnumerable<LexemeMeta>
		{
			public List<LexemeMeta> Query = new List<LexemeMeta>();
			public List<LexemeMeta> Related = new List<LexemeMeta>();
			public List<CloudCalculator.CloudResult.LexemsLink> Links = new List<CloudCalculator.CloudResult.LexemsLink>();

			#region IEnumerable Members

			/// <summary>
			/// Returns an enumerator over a fresh copy holding all Query items first, then Related,
			/// so changing the lists during enumeration does not affect it.
			/// </summary>
			public IEnumerator<LexemeMeta> GetEnumerator()
			{
				List<LexemeMeta> array = new List<LexemeMeta>(Query.Count + Related.Count);
				array.AddRange(Query);
				array.AddRange(Related);
				return array.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return (this as IEnumerable<LexemeMeta>).GetEnumerator();
			}

			#endregion
		}

		#endregion // Public Classes

		#region Constructors

		public HubbleCloudCalculator()
			: this(CloudCalculator.CloudCalculator.OptionsType.CutDocumentToPhraces)
		{
		}

		protected HubbleCloudCalculator(CloudCalculator.CloudCalculator.OptionsType options)
		{
			_options = options;
		}

		#endregion // Constructors

		#region Public Methods

		/// <summary>
		/// The query and all documents take stem indexes from the same
		/// MultilingualLexemeCollection, while counts are kept in one FinderResults per document,
		/// keyed by stem index.
		/// </summary>
		internal CloudCalculator.CloudResult Calculate(IList<LexemeMeta> query, IEnumerable<DocumentMeta> documents, int countWords)
		{
			MultilingualLexemeCollection lexems = new MultilingualLexemeCollection();
			List<FinderResults> finderResults = new List<FinderResults>();
			IList<ILexeme> queryLexems = new List<ILexeme>();
			FinderResults.LexemeResult keywordResult;

			if (query != null)
			{
				foreach (LexemeMeta lexeme in query)
				{
					lexems.Add(lexeme, lexeme.Info.Language);
					queryLexems.Add(lexeme);
				}
			}

			if (documents != null)
			{
				// The documents sequence is enumerated twice, first for the latest time and then
				// to build results, so it must yield the same items on both passes.
				double maxTime = 0f;
				foreach (var item in documents)
				{
					maxTime = Math.Max(item.Info.Time, maxTime);
				}
				foreach (var document in documents)
				{
					var result = new FinderResults();
					finderResults.Add(result);
					foreach (ILexeme keyword in document.Keywords)
					{
						// Only keywords with a negative stem index are looked up. Parts of a
						// multi-word keyword are stemmed only when the whole keyword has a
						// non-negative index.
						if (keyword.StemIndex < 0)
							keyword.StemIndex = lexems.GetStemIndex(keyword.Word, document.Info.Language);
						if (keyword.CountParts > 1 && keyword.StemIndex >= 0)
							foreach (ILexeme part in keyword.Parts)
								part.StemIndex = lexems.GetStemIndex(part.Word, document.Info.Language);
						// Repeats within one document share one LexemeResult. The first occurrence
						// creates a LexemeMeta with the document's language and a count of 1, and
						// later occurrences only increment the count. The same stem in two
						// documents gives two separate entries.
						result.Lexemes.TryGetValue(keyword.StemIndex, out keywordResult);
						if (keywordResult == null)
						{
							var information = new LexemeMeta.Information();
							information.Language = document.Info.Language;
							keywordResult = new FinderResults.LexemeResult(new LexemeMeta(keyword, information), 1);
							lexems.Add(keywordResult.Word, information.Language);
							result.Lexemes[keyword.StemIndex] = keywordResult;
						}
						else
						{
							keywordResult.Count++;
						}
						// Each occurrence appends the document time to the first occurrence's
						// LexemeMeta. For example, a keyword seen three times in a document with
						// time 5 ends up with Time [5, 5, 5].
						if (maxTime > 0f)
						{
							(keywordResult.Word as LexemeMeta).Info.Time.Add(document.Info.Time);
						}
					}
				}
			}

			CloudCalculator.CloudCalculator calculator = new CloudCalculator.CloudCalculator(_options);
			return calculator.Calculate(queryLexems, finderResults, countWords, lexems);
		}

		/// <summary>
		/// Sets Weight to 1 and IsQuery to true on the caller's query items before calculating.
		/// Afterwards it copies each calculated weight onto its LexemeMeta and gathers the Related
		/// entries.
		/// </summary>
		public Result CalculateMeta(IList<LexemeMeta> query, IEnumerable<DocumentMeta> documents, int countWords)
		{
			Result result = new Result();
			if (query != null)
			{
				result.Query = new List<LexemeMeta>(query);
				foreach (var item in query)
				{
					item.Info.Weight = 1f;
					item.Info.IsQuery = true;
				}
			}

			CloudCalculator.CloudResult calculated = Calculate(query, documents, countWords);
			if (calculated.Links != null)
			{
				result.Links = new List<CloudCalculator.CloudResult.LexemsLink>(calculated.Links);
			}

			// These lists are seeded with the query's upper-cased words and stem indexes, so query
			// terms never reappear in Related. A lexeme is added only if both its stem index and
			// its upper-cased word are unseen, and among duplicates the first one in dictionary
			// order wins.
			List<string> visited = new List<string>();
			List<int> visitedStems = new List<int>();
			if (query != null)
			{
				foreach (var item in query)
				{
					visited.Add(item.Word.ToUpperInvariant());
					visitedStems.Add(item.StemIndex);
				}
			}

			foreach (FinderResults.LexemeResult lexeme in calculated.Lexems.Lexemes.Values)
			{
				LexemeMeta meta = lexeme.Word as LexemeMeta;
				if (meta != null)
				{
					// The weight is written even for lexemes that are then skipped as already
					// seen.
					meta.Info.Weight = lexeme.Weight;
					string key = meta.Word.ToUpperInvariant();
					if (!visitedStems.Contains(meta.StemIndex) && !visited.Contains(key))
					{
						result.Related.Add(meta);
						visited.Add(key);
						visitedStems.Add(meta.StemIndex);
					}
				}
			}

			return result;
		}

		public Result CalculateMeta(List<WebCloud.QueryLexeme> QueryLexems, IEnumerable<DocumentMeta> documents, int countWords)
		{
			List<LexemeMeta> query = QueryToMeta(QueryLexems);

			return CalculateMeta(query, documents, countWords);
		}

		public Result CalculateMeta(List<WebCloud.QueryLexeme> QueryLexems, IEnumerable<Hubble.AbstractDocumentAgregator> documents, int countWords)
		{
			List<LexemeMeta> query = QueryToMeta(QueryLexems);

			return CalculateMeta(query, Convert(documents), countWords);
		}

		#endregion // Public Methods

		#region Private Methods

		/// <summary>
		/// Each QueryLexeme's stem index is reset to -1 on the caller's object, and each is wrapped
		/// with invariant-culture information.
		/// </summary>
		private static List<LexemeMeta> QueryToMeta(List<WebCloud.QueryLexeme> QueryLexems)
		{
			List<LexemeMeta> query = new List<LexemeMeta>();
			foreach (WebCloud.QueryLexeme item in QueryLexems)
			{
				item.StemIndex = -1;
				query.Add(new LexemeMeta(item, new LexemeMeta.Information()));
			}
			return query;
		}

		/// <summary>
		/// Skips aggregators whose Document or Documents is null or empty. Keywords come only from
		/// the first inner document's entity texts, and the culture comes from the aggregator's
		/// culture name.
		/// </summary>
		private IEnumerable<DocumentMeta> Convert(IEnumerable<Hubble.AbstractDocumentAgregator> documents)
		{
			List<DocumentMeta> meta = new List<DocumentMeta>();
			foreach (var item in documents)
			{
				if (item.Document == null || item.Document.Documents == null || item.Document.Documents.Count == 0)
					continue;
				var keywords = item.Document.Documents[0].Entities.Select(e => e.Value.Text).ToArray();
				var culture = item.Culture.ToString();
				meta.Add(new DocumentMeta(keywords, culture));
			}
			return meta;
		}

		#endregion // Private Methods

		private CloudCalculator.CloudCalculator.OptionsType _options;
	}

	/// <summary>
	/// Every ILexeme member forwards to Lexeme, so setting StemIndex changes the wrapped lexeme
	/// itself.
	/// </summary>
	public class LexemeMeta : ILexeme
	{
		#region Public Classes

		public class Information
		{
			#region Public Properties

			public CultureInfo Language { get; set; }

			public bool IsQuery { get; set; }

			public double Weight { get; set; }

			public List<double> Time
			{
				get { return _time; }
			}

			#endregion // Public Properties

			#region Private Fields

			/// <summary>
			/// Time returns this list itself, so Calculate appends to it directly. Every
			/// constructor path starts Weight at 1.
			/// </summary>
			private List<double> _time = new List<double>();

			#endregion // Private Fields

			#region Constructors

			public Information()
				: this(CultureInfo.InvariantCulture)
			{
			}

			public Information(CultureInfo language)
				: this(language, false)
			{
			}

			public Information(CultureInfo language, bool isQuery)
			{
				Language = language;
				IsQuery = isQuery;
				Weight = 1f;
			}

			#endregion // Constructors
		}

		#endregion // Public Classes

		#region Public Properties

		public ILexeme Lexeme { get; set; }
		public Information Info { get; set; }

		#endregion // Public Properties

		#region Constructors

		public LexemeMeta(ILexeme lexeme, Information info)
		{
			Lexeme = lexeme;
			Info = info;
		}

		#endregion // Constructors

		#region ILexeme Members

		public int StemIndex
		{
			get { return Lexeme.StemIndex; }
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
