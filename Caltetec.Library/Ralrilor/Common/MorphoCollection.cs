using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Ralrilor.Digest;
using Ralrilor.NaturalTextParsing;

namespace Ralrilor.Common
{
	/// <summary>
	/// Assigns integer indices to words grouped by their base form from the morpho engine, so word
	/// forms that share a base form share one index.
	/// </summary>
	[Serializable]
	public class MorphoCollection
	{

		#region WordItemStatistics class
		/// <summary>
		/// Per surface word: the index it resolved to and how many times it was added.
		/// </summary>
		class WordItemStatistics
		{
			public int Index;
			public int Count;
			public WordItemStatistics(int index)
			{
				Index = index;
				Count = 1;
			}
		}
		#endregion

		#region IndexStatistics class
		/// <summary>
		/// Per index: the representative word and the highest add count any of its forms has
		/// reached.
		/// </summary>
		[Serializable]
		class IndexStatistics
		{
			public WordItem Word;

			public int Count;

			public IndexStatistics(WordItem word)
			{
				Word = word;
				Count = 1;
			}
		}
		#endregion

		/// <summary>
		/// Last word index
		/// </summary>
		private int _indexLast;

		private CultureInfo _language;
		public CultureInfo Language { get { return _language; } }

		/// <summary>
		/// Morphological engine for stemming and lemmatization
		/// </summary>
		[NonSerialized]
		private AbstractMorphoEngine _morphoEngine;

		/// <summary>
		/// Morphological engine property
		/// </summary>
		public AbstractMorphoEngine MorphoEngine
		{
			get
			{
				// The engine field is not serialized, so after binary deserialization it is null
				// and is resolved again here from the language.
				if (_morphoEngine == null)
					_morphoEngine = MorphoLoader.Instance.GetBetterFor(_language);
				return _morphoEngine;
			}
		}
	
		/// <summary>
		/// Normal form and word index collection.
		/// Maps normal form before stemming or lemmatization to its index
		/// </summary>
		private Dictionary<string, int> _mainForm = new Dictionary<string, int>();

		/// <summary>
		/// Word index and its properties.
		/// Maps word index to its main word
		/// </summary>
		private Dictionary<int, IndexStatistics> _words = new Dictionary<int, IndexStatistics>();

		/// <summary>
		/// Word and its properties.
		/// Maps each word to its index
		/// </summary>
		[NonSerialized]
		private Dictionary<WordItem, WordItemStatistics> _indices = new Dictionary<WordItem, WordItemStatistics>();

		/// <summary>
		/// Indeces of stop words
		/// </summary>
		private List<int> _stopWords = new List<int>();
		
        /// <summary>
        /// Creates new instanc of WordsCollection
        /// </summary>
		public MorphoCollection(CultureInfo language)
		{
		    // _indexLast starts at 0, so the first new base form gets index 0.
		    _language = language;
		}
		
		/// <summary>
		/// Creates new instanc of WordsCollection
		/// with specified stop words
		/// </summary>
		public MorphoCollection(CultureInfo language, IEnumerable<string> stopWords)
		{
		    _language = language;
		    if (stopWords != null)
		        foreach (string wordText in stopWords)
		            AddStopWord(new WordItem(wordText));
		}
		public MorphoCollection(CultureInfo language, IEnumerable<WordItem> stopWords)
		{
		    _language = language;
		    if (stopWords != null)
		        foreach (WordItem word in stopWords)
		            AddStopWord(word);
		}
		
		/// <summary>
		/// Add new word to collection
		/// </summary>
		/// <param name="word">Word to add</param>
		/// <returns>Index of added word</returns>
		public int AddWord(WordItem word)
		{
			// Empty words get -1, which AddStopWord ignores.
			if (WordItem.IsEmpty(word)) return -1;
			int index = _indexLast;
			// _indices is null for a collection loaded from a stream, so every word there goes
			// through the engine.
			if (_indices != null && _indices.ContainsKey(word))
			{
				index = _indices[word].Index;
				_indices[word].Count++;
				// The representative word becomes the form added most often, and ties keep the
				// earlier one. For example, "run" added once (count 1), then "runs" added twice:
				// at count 2 > 1, "runs" becomes the representative.
				if (_words.ContainsKey(index) && _words[index].Count < _indices[word].Count)
				{
					_words[index].Count = _indices[word].Count;
					_words[index].Word = word;
				}
			}
			else
			{
				// Only words not seen before are reduced to their base form; seen words reuse
				// their cached index.
				string mainForm = MorphoEngine.GetBaseForm(word.Word);
				if (_mainForm.ContainsKey(mainForm))
					index = _mainForm[mainForm];
				else
				{
					_mainForm.Add(mainForm, index);
					_words.Add(index, new IndexStatistics(word));
					// Indices are handed out sequentially and never reused.
					_indexLast++;
				}
				if (_indices != null)
					_indices.Add(word, new WordItemStatistics(index));
			}

			return index;
		}
		public WordItem GetWord(int indexWord)
		{
			if (_words.ContainsKey(indexWord)) return _words[indexWord].Word;
			return WordItem.Empty;
		}
		public int GetWordIndex(WordItem word)
		{
			if (_indices != null && _indices.ContainsKey(word))
			{
				return _indices[word].Index;
			}
			else
			{
				string mainForm = MorphoEngine.GetBaseForm(word.Word);
				if (!_mainForm.ContainsKey(mainForm))
					return -1;
				else
					return _mainForm[mainForm];
			}
		}
		
		/// <summary>
		/// Add word to collection of stop words
		/// </summary>
		/// <param name="word">Word to add</param>
		public void AddStopWord(WordItem word)
		{
			AddStopWord(AddWord(word));
		}
		public void AddStopWord(int indexWord)
		{
			if (indexWord >= 0 && !_stopWords.Contains(indexWord))
				_stopWords.Add(indexWord);
		}
		
		/// <summary>
		/// Returns count of words in collection
		/// </summary>
		public int Count
		{
		    // Counts base forms, i.e. distinct indices, not surface words.
		    get { return _mainForm.Count; }
		}
		
		/// <summary>
		/// Checks weather collection of words has some word
		/// </summary>
		/// <param name="indexWord">Index of word</param>
		/// <returns></returns>
		public bool Contains(int indexWord)
		{
			// ContainsValue scans every entry.
			return _mainForm.ContainsValue(indexWord);
		}
		
		public bool Contains(WordItem word)
		{
			return GetWordIndex(word) >= 0;
		}

		/// <summary>
		/// Determines weather collection of stop words has some word
		/// </summary>
		/// <param name="indexWord">Index of word</param>
		/// <returns></returns>
		public bool IsInStopWords(int indexWord)
		{
			return _stopWords.Contains(indexWord);
		}

		public bool IsInStopWords(WordItem word)
		{
			return IsInStopWords(GetWordIndex(word));
		}
		
		/// <summary>
		/// Returns subset of word collection
		/// </summary>
		/// <param name="wordIndeces"></param>
		public MorphoCollection GetSubset(ICollection<int> wordIndeces)
		{
			MorphoCollection newCollection = new MorphoCollection(_language);
			// All stop words are kept, and so are their base forms, even when not requested. The
			// IndexStatistics objects are shared with this collection, not copied.
			newCollection._stopWords.AddRange(_stopWords);
			foreach (KeyValuePair<string, int> pair in _mainForm)
			{
				if (wordIndeces.Contains(pair.Value) || _stopWords.Contains(pair.Value))
				{
					newCollection._mainForm.Add(pair.Key, pair.Value);
					if (_words.ContainsKey(pair.Value)) newCollection._words.Add(pair.Value, _words[pair.Value]);
				}
			}
			
			return newCollection;
		}
		
		/// <summary>
		/// Returns collection of stop words
		/// </summary>
		public IList<WordItem> GetStopWords()
		{
			List<WordItem> result = new List<WordItem>();
			foreach (int windex in _stopWords)
				result.Add(GetWord(windex));
			return result;
		}

		/// <summary>
		/// Clears collection of stop words
		/// </summary>
		public void ClearStopWords()
		{
			_stopWords.Clear();
		}
		
		/// <summary>
		/// Creates new instance of WordStatisticCollection
		/// loading data from stream
		/// </summary>
		/// <param name="stream">Stream to load</param>
		public MorphoCollection(Stream stream)
		{
			// Layout: culture name, entry count, then per entry the base form, the index and the
			// word (empty when it equals the base form), then the stop word count and indices. The
			// layout must match Save.
			BinaryReader br = new BinaryReader(stream);
			// The surface word cache is not stored, so lookups fall back to the engine.
			_indices = null;
			_indexLast = 0;
			_language = new CultureInfo(br.ReadString());
			int count = br.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string normalform = br.ReadString();
				int index = br.ReadInt32();
				string word = br.ReadString();
				_mainForm.Add(normalform, index);
				// One past the largest loaded index, so new words never reuse a loaded index.
				_indexLast = Math.Max(_indexLast, index + 1);
				// An empty stored word means the representative is the base form itself.
				_words.Add(index, new IndexStatistics(new WordItem(String.IsNullOrEmpty(word)? normalform : word)));
			}
			int stopCount = br.ReadInt32();
			for (int i = 0; i < stopCount; i++)
				_stopWords.Add(br.ReadInt32());
		}
		
		/// <summary>
		/// Saves object to stream
		/// </summary>
		/// <param name="stream">Stream to save into</param>
		public void Save(Stream stream)
		{
			BinaryWriter bw = new BinaryWriter(stream);
			bw.Write(_language.Name);
			bw.Write(_mainForm.Count);
			foreach (KeyValuePair<string, int> pair in _mainForm)
			{
				bw.Write(pair.Key);
				bw.Write(pair.Value);
				string word = _words.ContainsKey(pair.Value)? _words[pair.Value].Word.Word: "";
				// The word is stored empty when it equals the base form ignoring case. On reload
				// it becomes the base form, so a case-only difference is lost.
				bw.Write(String.Equals(word, pair.Key, StringComparison.InvariantCultureIgnoreCase)? "" : word);
				
			}
			bw.Write(_stopWords.Count);
			foreach (int index in _stopWords)
				bw.Write(index);

		}
	}
}
