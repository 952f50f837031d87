using System;
using System.Collections.Generic;
using System.Globalization;
using Ralrilor.Digest;
using System.IO;

namespace Iveonik.Parsing
{
    /// <summary>
    /// Lexeme collection
    /// </summary>
    public class LexemeCollection : ILexemeCollection
    {
        #region Service classes

        /// <summary>
        /// Statistical information about the occurrence of the dictionary lexeme.
        /// </summary>
        private class LexemeStatistics
        {
            /// <summary>
            /// The dictionary lexeme.
            /// </summary>
            public ILexeme StatLexeme;
            /// <summary>
            /// Count of lexeme entries.
            /// </summary>
            public int Count;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="lexeme">A new word in dictionary</param>
            public LexemeStatistics(ILexeme lexeme)
            {
                this.StatLexeme = lexeme;
                // A new stem starts at 1. This Count holds the highest count of any single surface
                // form of the stem, not their sum, and decides which form represents the stem.
                this.Count = 1;
            }
        }
        /// <summary>
        /// Occurrence count of one surface form, and the stem index it maps to. Entries are keyed
        /// by that form in _indices.
        /// </summary>
        [Serializable]
        private class IndexStatistics
        {
            public int StemIndex;
            public int Count = 0;
            public IndexStatistics(int stemIndex)
            {
                this.StemIndex = stemIndex;
                this.Count = 1;
            }
        }

        #endregion
        #region Fields

        // Index of last word added to dictionary
        private int _indexLast;
        // Language of LexemeCollection object
        private CultureInfo _language;
        // The MorphoEngine object
        [NonSerialized]
        private AbstractMorphoEngine _morphoEngine;
        // BaseForm, IndexOfWord
        private Dictionary<string, int> _mainForm = new Dictionary<string, int>();
        // IndexOfWord, Lexeme
        private Dictionary<int, LexemeStatistics> _words = new Dictionary<int, LexemeStatistics>();
        // Word, IndexOfWord
        [NonSerialized]
        private Dictionary<string, IndexStatistics> _indices = new Dictionary<string, IndexStatistics>();
        // indices of stop words
        private List<int> _stopWords = new List<int>();

        #endregion

        #region Properties
        /// <summary>
        /// Returns last index of word in dictionary.
        /// </summary>
        protected virtual int NextStemIndex
        {
            // The index a new stem receives. _indexLast goes up by one exactly when _words gains
            // an entry, so it also serves as Count. An override changes the indices both Add
            // methods hand out, but not that counter.
            get { return this._indexLast; }
        }
        /// <summary>
        /// Returns language of LexemeCollection object.
        /// </summary>
        public CultureInfo Language
        {
            get { return this._language; }
        }
        /// <summary>
        /// Returns the MorphoEngine object
        /// </summary>
        public AbstractMorphoEngine MorphoEngine
        {
            get
            {
                // Loaded on first use for the collection's language. Every new word and every
                // lookup miss goes through GetBaseForm.
                if (this._morphoEngine == null)
                {
                    this._morphoEngine = MorphoLoader.Instance.GetBetterFor(this._language);
                }
                return this._morphoEngine;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The new LexemeCollection object with an empty list of stop words.
        /// </summary>
        /// <param name="language">Word language.</param>
        public LexemeCollection(CultureInfo language)
        {
            this._language = language;
        }
        /// <summary>
        /// The new LexemeCollection object with stop word list.
        /// </summary>
        /// <param name="language">Word language.</param>
        /// <param name="stopWords">Collection of stop words.</param>
        public LexemeCollection(CultureInfo language, IEnumerable<string> stopWords)
        {
            this._language = language;
            if (stopWords != null)
            {
                // Stop words go through Add, so they take the lowest stem indices and each counts
                // as one occurrence.
                this.AddStopWords(stopWords);
            }
        }
        /// <summary>
        /// The new LexemeCollection object with stop word list.
        /// </summary>
        /// <param name="language">Word language.</param>
        /// <param name="stopWords">Collection of stop words.</param>
        public LexemeCollection(CultureInfo language, IEnumerable<ILexeme> stopWords)
        {
            this._language = language;
            this.AddStopWords(stopWords);
        }

        #endregion
        /// <summary>
        /// A collection of the lexemes.
        /// </summary>
        public IEnumerable<ILexeme> Lexemes
        {
            get
            {
                // A snapshot of each stem's representative, in no defined order. Later additions
                // do not change it.
                List<ILexeme> result = new List<ILexeme>();
                foreach (LexemeStatistics lx in this._words.Values)
                {
                    result.Add(lx.StatLexeme);
                }
                return result;
            }
        }
        /// <summary>
        /// Число элементов в коллекции лексем
        /// Count of lexemes in collection
        /// </summary>
        public int Count
        {
            // This is the number of stems, not of added words: forms with the same base form share
            // one stem.
            get { return this._indexLast; }
        }

        /// <summary>
        /// Lexeme from the collection
        /// </summary>
        public ILexeme this[int stemIndex]
        {
            get
            {
                LexemeStatistics lx = null;
                this._words.TryGetValue(stemIndex, out lx);
                if (lx != null)
                {
                    return lx.StatLexeme;
                }
                return null;
            }
        }

        /// <summary>
        /// Add word to dictionary and returns its index
        /// </summary>
        /// <param name="word">Word to add into dictionary</param>
        /// <returns>Index of word in dictionary.</returns>
        public int Add(string word)
        {
            if (string.IsNullOrEmpty(word) == true) { return -1; };
            int result = this.NextStemIndex;
            // A known surface form reuses its stem and counts one more occurrence. Once that form
            // outnumbers the stem's representative, it becomes the representative. Example, if
            // "cats" and "cat" share a base form: "cats" creates stem 0 with count 1. One "cat"
            // leaves "cats" in place, and a second "cat" (count 2) replaces it.
            if (_indices != null && this._indices.ContainsKey(word))
            {
                result = this._indices[word].StemIndex;
                this._indices[word].Count = this._indices[word].Count + 1;
                if (this._words.ContainsKey(result))
                {
                    if (this._words[result].Count < this._indices[word].Count)
                    {
                        this._words[result].Count = this._indices[word].Count;
                        this._words[result].StatLexeme = new Lexeme(word, result);
                    }
                }
            }
            else
            {
                // A form seen for the first time starts at 1, which never exceeds the stem's
                // count, so the representative stays.
                string baseForm = this.MorphoEngine.GetBaseForm(word);
                if (this._mainForm.ContainsKey(baseForm) == true)
                {
                    result = this._mainForm[baseForm];
                }
                else
                {
                    this._mainForm.Add(baseForm, result);
                    this._words.Add(result, new LexemeStatistics(new Lexeme(word, result)));
                    this._indexLast++;
                }
                // Without _indices no occurrences are counted, and every call goes through
                // GetBaseForm.
                if (_indices != null)
                {
                    this._indices.Add(word, new IndexStatistics(result));
                }
            }
            return result;
        }
        /// <summary>
        /// The method search stem index of lexeme in LexemeCollection.
        /// </summary>
        /// <param name="searchedLexeme">Lexeme object.</param>
        /// <returns>Stem index of lexeme in LexemeCollection.</returns>
        private int SearchForLexeme(ILexeme searchedLexeme)
        {
            // Single words are found by surface form, then by base form. Chains need a linear scan
            // over all stems that compares parts by reference, in order. So only a stored chain
            // built from the same part objects matches.
            if (searchedLexeme == null)
            {
                return -1;
            }
            if (searchedLexeme.CountParts == 1)
            {
                return this.GetStemIndex(searchedLexeme.Word);
            }
            else
            {
                foreach (int indexWord in this._words.Keys)
                {
                    ILexeme lx = this._words[indexWord].StatLexeme;
                    bool isEqual = false;
                    if (searchedLexeme.CountParts == lx.CountParts)
                    {
                        isEqual = true;
                        LexemeChain a = lx as LexemeChain == null ? new LexemeChain(lx.Parts) : lx as LexemeChain;
                        LexemeChain b = searchedLexeme as LexemeChain == null ? new LexemeChain(searchedLexeme.Parts) : searchedLexeme as LexemeChain;
                        for (int indexLexeme = 0; indexLexeme < lx.CountParts; indexLexeme++)
                            if (a.AsList[indexLexeme] != b.AsList[indexLexeme])
                            {
                                isEqual = false;
                                break;
                            }
                    }
                    if (isEqual == true) { return indexWord; };
                }
            }
            return -1;
        }
        /// <summary>
        /// Add ILexeme object to LexemeCollection
        /// </summary>
        /// <param name="lexeme">Lexeme object.</param>
        public void Add(ILexeme lexeme)
        {
            if (lexeme == null) { throw new ArgumentNullException("lexeme"); }
            if (lexeme.StemIndex < 0)
            {
                if (lexeme.CountParts > 1)
                {
                    // Each part must be a Lexeme, or the cast throws InvalidCastException. Parts
                    // are added as single words and take their stems.
                    foreach (Lexeme lx in lexeme.Parts)
                    {
                        lx.StemIndex = this.Add(lx.Word);
                    }
                }
                lexeme.StemIndex = this.SearchForLexeme(lexeme);
                // Not found, so a new stem is created. For a single word its base form is
                // registered too. The lookup above already missed that base form, so this Add does
                // not hit a duplicate key.
                if (lexeme.StemIndex < 0)
                {
                    lexeme.StemIndex = this.NextStemIndex;
                    this._words.Add(lexeme.StemIndex, new LexemeStatistics(lexeme));
                    if (lexeme.CountParts == 1)
                    {
                        this._mainForm.Add(this.MorphoEngine.GetBaseForm(lexeme.Word), lexeme.StemIndex);
                    }
                    this._indexLast++;
                }
            }
            // The stem must exist, and every part's StemIndex must equal what GetStemIndex gives
            // for its word, or ArgumentException is thrown. The lexeme's Word is then counted like
            // a surface form in Add(string); for chains the key is the space-joined text.
            if (lexeme.StemIndex >= 0 && _indices != null)
            {
                int index = lexeme.StemIndex;
                if (this._words.ContainsKey(index))
                {
                    int lexIndex;
                    foreach (Lexeme lx in lexeme.Parts)
                    {
                        lexIndex = GetStemIndex(lx.Word);
                        if (lexIndex != lx.StemIndex)
                        {
                            throw new ArgumentException(
                                "Stem index does not belong to lexeme collection.");
                        }
                    }
                    if (this._indices.ContainsKey(lexeme.Word))
                    {
                        this._indices[lexeme.Word].Count = this._indices[lexeme.Word].Count + 1;
                    }
                    else
                    {
                        this._indices.Add(lexeme.Word, new IndexStatistics(index));
                    }
                    if (this._words[index].Count < this._indices[lexeme.Word].Count)
                    {
                        this._words[index].Count = this._indices[lexeme.Word].Count;
                        if (lexeme.CountParts > 1)
                        {
                            // The representative becomes a new chain over the same part objects,
                            // not the caller's instance.
                            this._words[index].StatLexeme = new LexemeChain(lexeme.Parts, index);
                        }
                        else
                        {
                            this._words[index].StatLexeme = new Lexeme(lexeme.Word, index);
                        }
                    }
                }
                else
                { throw new ArgumentException("Stem index does not belong to lexeme collection."); }
            }
        }
        public void AddRange(IEnumerable<ILexeme> lexemes)
        {
            if (lexemes != null)
            {
                foreach (ILexeme lx in lexemes)
                {
                    this.Add(lx);
                }
            }
        }


        /// <summary>
        /// Returns word by its index in dictionary.
        /// </summary>
        /// <param name="stemIndex">Word index in dictionary.</param>
        /// <returns>Dictionary Word.</returns>
        public ILexeme GetWord(int stemIndex)
        {
            if (this._words.ContainsKey(stemIndex))
            {
                return this._words[stemIndex].StatLexeme;
            }
            return null;
        }

        /// <summary>
        /// Returns index of word in dictionary.
        /// </summary>
        /// <param name="word">Searched word.</param>
        /// <returns>Index of word = stemIndex for lexeme</returns>
        public int GetStemIndex(string word)
        {
            // A surface form already seen answers from _indices. Otherwise the base form decides,
            // so an unseen inflection of a known word finds its stem without being added.
            if (string.IsNullOrEmpty(word))
            {
                return -1;
            }
            if (this._indices != null && this._indices.ContainsKey(word))
            {
                return this._indices[word].StemIndex;
            }
            else
            {
                string baseForm = this.MorphoEngine.GetBaseForm(word);
                if (!this._mainForm.ContainsKey(baseForm)) { return -1; }
                return this._mainForm[baseForm];
            }
        }

        /// <summary>
        /// The method return stem index of lexeme in LexemeCollection.
        /// </summary>
        /// <param name="word">Lexeme object.</param>
        /// <returns>Stem index of lexeme in LexemeCollection.</returns>
        public int GetStemIndex(ILexeme word)
        {
            return this.SearchForLexeme(word);
        }
        /// <summary>
        /// Returns list of stop words.
        /// </summary>
        public IEnumerable<ILexeme> StopWords
        {
            get
            {
                // Each stop word's representative must be a Lexeme: a chain makes the cast throw
                // InvalidCastException, and an unknown index adds null.
                List<ILexeme> stopWords = new List<ILexeme>();
                foreach (int index in this._stopWords)
                {
                    stopWords.Add((Lexeme)this.GetWord(index));
                }
                return stopWords;
            }
        }
        /// <summary>
        /// Adds new stop word to StopWord collection.
        /// </summary>
        /// <param name="word">New stop word.</param>
        public int AddStopWord(string word)
        {
            // Adding a stop word counts as an occurrence. The whole stem becomes a stop word, so
            // every form sharing its base form matches in IsInStopWords.
            int result = this.Add(word);
            if (result >= 0) { this.AddStopWord(result); };
            return result;
        }
        /// <summary>
        /// Adds new stop word to StopWord collection.
        /// </summary>
        /// <param name="stemIndex">Index of the word in the dictionary.</param>
        public void AddStopWord(int stemIndex)
        {
            // Negative indices are never stored, so IsInStopWords gives false for unknown words
            // (-1). The index is not checked against the collection.
            if (stemIndex >= 0 && !this._stopWords.Contains(stemIndex))
            {
                this._stopWords.Add(stemIndex);
            }
        }
        /// <summary>
        /// Add collection of stop words.
        /// </summary>
        public void AddStopWords(IEnumerable<string> words)
        {
            if (words != null)
            {
                foreach (string item in words)
                {
                    this.AddStopWord(item);
                }
            }
        }
        /// <summary>
        /// The method adds lexeme object to the list of stop words.
        /// </summary>
        public void AddStopWord(ILexeme lexeme)
        {
            // Add throws for a null lexeme and for a stem index that does not belong here.
            // Otherwise it sets StemIndex before it is read below.
            this.Add(lexeme);
            this.AddStopWord(lexeme.StemIndex);
        }
        /// <summary>
        /// The method adds collection of the lexeme objects to the list of stop words.
        /// </summary>
        public void AddStopWords(IEnumerable<ILexeme> lexemes)
        {
            if (lexemes != null)
            {
                foreach (ILexeme item in lexemes)
                {
                    this.AddStopWord(item);
                }
            }
        }
        /// <summary>
        /// Check if indexed word is StopWord.
        /// </summary>
        /// <param name="stemIndex">Word index.</param>
        /// <returns>True if word is StopWord.</returns>
        public bool IsInStopWords(int stemIndex)
        {
            return this._stopWords.Contains(stemIndex);
        }
        /// <summary>
        /// Check if word is StopWord.
        /// </summary>
        /// <param name="word">Checked word.</param>
        /// <returns>True if word is StopWord.</returns>
        public bool IsInStopWords(string word)
        {
            return IsInStopWords(GetStemIndex(word));
        }
        /// <summary>
        /// Check if lexeme is StopWord.
        /// </summary>
        /// <param name="lexeme">Checked lexeme.</param>
        /// <returns>True if word is StopWord.</returns>
        public bool IsInStopWords(ILexeme lexeme)
        {
            return IsInStopWords(GetStemIndex(lexeme));
        }
        public void Save(System.IO.Stream stream)
        {
        }
    }
}
