/*
 * Routes lexemes and stop words to one collection per language. The language is the one
 * MultilingualStemIndexer.GetLanguage reports for a stem index, or else the language passed in,
 * which defaults to the one given to the constructor. Collections are created on first access
 * through the language indexer. GetWord and IsInStopWords check ContainsKey first, answering null
 * or false for languages not yet created instead of creating them. Count, Lexemes and StopWords
 * sum over the collections created so far.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;

namespace Iveonik.Parsing
{
	public class MultilingualLexemeCollection : ILexemeCollection
	{
		#region Variables

		private CultureInfo _defaultLanguage;

		private Dictionary<CultureInfo, ILexemeCollection> _languages = new Dictionary<CultureInfo, ILexemeCollection>();

		#endregion

		#region Properties

		public IEnumerable<CultureInfo> Languages
		{
			get { return _languages.Keys; }
		}

		public int LanguagesCount
		{
			get	{ return _languages.Count; }
		}

		public ILexemeCollection this[CultureInfo language]
		{
			// Creates a MaskedLexemeCollection only when MultilingualStemIndexer.IsSupported
			// accepts the language; otherwise nothing is stored and null is returned.
			get
			{
				ILexemeCollection collection = null;
				_languages.TryGetValue(language, out collection);
				if (collection == null && MultilingualStemIndexer.IsSupported(language))
				{
					collection = new MaskedLexemeCollection(language);
					_languages[language] = collection;
				}
				return collection;
			}
		}

		#endregion

		#region Constructors

		public MultilingualLexemeCollection(CultureInfo defaultLanguage)
		{
			_defaultLanguage = defaultLanguage;
		}

		public MultilingualLexemeCollection()
			: this(CultureInfo.InvariantCulture)
		{
		}

		#endregion

		#region Methods

		public CultureInfo Language
		{
			get { return _defaultLanguage; }
		}

		public IEnumerable<ILexeme> Lexemes
		{
			get
			{
				List<ILexeme> allLexemes = new List<ILexeme>(Count);
				foreach (ILexemeCollection lexemes in _languages.Values)
					allLexemes.AddRange(lexemes.Lexemes);
				return allLexemes;
			}
		}

		public int Count
		{
			get 
			{
				int count = 0;
				foreach (ILexemeCollection lexemes in _languages.Values)
					count += lexemes.Count;
				return count;
			}
		}

		public ILexeme this[int stemIndex]
		{
			get { return GetWord(stemIndex); }
		}

		#endregion

		#region Add

		public int Add(string word)
		{
			return Add(word, Language);
		}

		/// <summary>
		/// A word already known in this language or in the invariant culture keeps its stem index
		/// and is passed on as a Lexeme with that index. Otherwise the language's collection
		/// assigns a new index.
		/// </summary>
		public int Add(string word, CultureInfo language)
		{
			int stemIndex = GetStemIndex(word, language);
			if (stemIndex < 0)
				stemIndex = this[language].Add(word);
			else
				Add(new Lexeme(word, stemIndex));
			return stemIndex;
		}


		public void Add(ILexeme lexeme)
		{
			Add(lexeme, Language);
		}

		/// <summary>
		/// The lexeme's own stem index decides its language before the argument does. For a
		/// multi-part lexeme without a stem index, the parts' languages are compared by Name; if
		/// all indexed parts agree, that language is used, otherwise the fallback is. Parts indexed
		/// in another language then lose their stem index, as does the whole lexeme, before it goes
		/// to the chosen collection.
		/// </summary>
		public void Add(ILexeme lexeme, CultureInfo language)
		{
			if (lexeme == null)
				throw new ArgumentNullException("lexeme");
			CultureInfo cult = MultilingualStemIndexer.GetLanguage(lexeme.StemIndex);
			if (cult == null)
				cult = language;

			// A single-part lexeme without a stem index goes through Add(word, language) and takes
			// the index that call returns. The recursion ends because that call only passes on
			// lexemes whose stem index is set.
			if (lexeme.CountParts > 1)
			{
				CultureInfo mainCult = null;
				if (lexeme.StemIndex < 0)
				{
					foreach (ILexeme part in lexeme.Parts)
					{
						if (part.StemIndex >= 0)
						{
							CultureInfo partCult = MultilingualStemIndexer.GetLanguage(part.StemIndex);
							if (mainCult == null)
								mainCult = partCult;
							else
								if (mainCult.Name != partCult.Name)
								{
									mainCult = null;
									break;
								}
						}
					}
				}
				if (mainCult == null)
					mainCult = cult;

				foreach (ILexeme part in lexeme.Parts)
				{
					if (part.StemIndex >= 0)
					{
						CultureInfo partCult = MultilingualStemIndexer.GetLanguage(part.StemIndex);
						if (partCult != mainCult)
						{
							part.StemIndex = -1;
							lexeme.StemIndex = -1;
						}
					}
				}
				this[mainCult].Add(lexeme);
			}
			else
				if (lexeme.StemIndex < 0)
					lexeme.StemIndex = Add(lexeme.Word, cult);
				else
					this[cult].Add(lexeme);
		}

		public void AddRange(IEnumerable<ILexeme> lexemes)
		{
			AddRange(lexemes, Language);
		}

		public void AddRange(IEnumerable<ILexeme> lexemes, CultureInfo language)
		{
			foreach (ILexeme lex in lexemes)
				Add(lex, language);
		}

		#endregion

		#region Get

		/// <summary>
		/// The given language's collection is searched only if it already exists. The fallback to
		/// the invariant culture goes through the indexer, so it may create that collection.
		/// </summary>
		public int GetStemIndex(string word, CultureInfo language)
		{
			int stemIndex = language != null && _languages.ContainsKey(language) ?
				this[language].GetStemIndex(word) : -1;
			if (stemIndex < 0 && language != CultureInfo.InvariantCulture)
				return this[CultureInfo.InvariantCulture].GetStemIndex(word);
			else
				return stemIndex;
		}

		public int GetStemIndex(string word)
		{
			return GetStemIndex(word, Language);
		}

		public ILexeme GetWord(int stemIndex)
		{
			CultureInfo language = MultilingualStemIndexer.GetLanguage(stemIndex);
			if (language == null || !_languages.ContainsKey(language))
				return null;
			else
				return this[language].GetWord(stemIndex);
		}

		#endregion

		#region Stop words

		public IEnumerable<ILexeme> StopWords
		{
			get
			{
				List<ILexeme> allStopWords = new List<ILexeme>();
				foreach (ILexemeCollection lexemes in _languages.Values)
					allStopWords.AddRange(lexemes.StopWords);
				return allStopWords;
			}
		}

		public int AddStopWord(string word)
		{
			return AddStopWord(word, Language);
		}

		public int AddStopWord(string word, CultureInfo language)
		{
			return this[language].AddStopWord(word);
		}

		public void AddStopWord(int stemIndex)
		{
			CultureInfo language = MultilingualStemIndexer.GetLanguage(stemIndex);
			this[language].AddStopWord(stemIndex);
		}

		public void AddStopWords(IEnumerable<string> words)
		{
			AddStopWords(words, Language);
		}

		public void AddStopWords(IEnumerable<string> words, CultureInfo language)
		{
			if (words == null)
				return;

			foreach (string word in words)
				AddStopWord(word, language);
		}


		public void AddStopWord(ILexeme lexeme)
		{
			AddStopWord(lexeme, Language);
		}

		/// <summary>
		/// A lexeme without a stem index is added first so that it gets one; the stop word is then
		/// filed under the language of that index.
		/// </summary>
		public void AddStopWord(ILexeme lexeme, CultureInfo language)
		{
			if (lexeme == null)
				throw new ArgumentNullException("lexeme");
			if (lexeme.StemIndex < 0)
				Add(lexeme, language);
			AddStopWord(lexeme.StemIndex);
		}

		public void AddStopWords(IEnumerable<ILexeme> lexemes)
		{
			AddStopWords(lexemes, Language);
		}

		public void AddStopWords(IEnumerable<ILexeme> lexemes, CultureInfo language)
		{
			if (lexemes == null)
				return;

			foreach (ILexeme lex in lexemes)
				AddStopWord(lex, language);
		}


		/// <summary>
		/// Never creates a collection; an index whose language has no collection yet is not a stop
		/// word.
		/// </summary>
		public bool IsInStopWords(int stemIndex)
		{
			CultureInfo language = MultilingualStemIndexer.GetLanguage(stemIndex);
			if (language == null || !_languages.ContainsKey(language))
				return false;
			else
				return this[language].IsInStopWords(stemIndex);
		}

		public bool IsInStopWords(string word, CultureInfo language)
		{
			return IsInStopWords(GetStemIndex(word, language));
		}

		public bool IsInStopWords(string word)
		{
			return IsInStopWords(word, Language);
		}

		public bool IsInStopWords(ILexeme lexeme)
		{
			if (lexeme != null)
				return IsInStopWords(lexeme.StemIndex);
			else
				return false;
		}

		#endregion

		#region Save and Load

		public void Save(Stream stream)
		{
		}

		#endregion
	}
}
