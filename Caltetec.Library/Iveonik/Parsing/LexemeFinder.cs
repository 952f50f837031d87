/*
 * Collects words and repeated word collocations from one or more documents. AddToStatistics splits
 * each text into sentences and punctuation-free runs of words, gives every word a stem index from
 * the lexeme collection, and feeds each run to BuildSuffixTree. BuildSuffixTree grows a
 * bounded-depth trie of word sequences shared by all documents of one Parse call. GetCollocations
 * then reads every root as a single-word result, prunes rare or stop-word branches, and turns each
 * remaining root-to-leaf path into a collocation lexeme; Parse copies the occurrences into each
 * document's Statistics. Parse resets the trie first, so separate calls never mix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ralrilor.NaturalTextParsing;

namespace Iveonik.Parsing
{
	public class LexemeFinder : ILexemeFinder
	{
		#region Parse methods

		/// <summary>
		/// Maps a stem index to its root number, which is also that root's position in _nodes;
		/// _reverseRoot maps back. Only root nodes are stored in _nodes, while _rootNodes starts
		/// with the same roots and is pruned by GetCollocations.
		/// </summary>
		Dictionary<int, int> _root = new Dictionary<int, int>();
		Dictionary<int, int> _reverseRoot = new Dictionary<int, int>();
		List<SuffixTreeNode> _nodes = new List<SuffixTreeNode>();
		List<SuffixTreeNode> _rootNodes = new List<SuffixTreeNode>();

		private const int DefaultCollocationLength = 3;

		private int _collocationLength = DefaultCollocationLength;

		public int CollocationLength
		{
			get { return _collocationLength; }
			// Values below 1 are stored as 1.
			set 
			{
				_collocationLength = value;
				if (_collocationLength < 1)
					_collocationLength = 1;
			}
		}

		/// <summary>
		/// Works like the multi-document overload with document index 0, but fills FinderResults
		/// with Dictionary.Add, so two collocations sharing a stem index would throw.
		/// Statistics.Length stays zero here.
		/// </summary>
		public FinderResults Parse(ParsedDocument document)
		{
			_root = new Dictionary<int, int>();
			_reverseRoot = new Dictionary<int, int>();
			_nodes = new List<SuffixTreeNode>();
			_rootNodes = new List<SuffixTreeNode>();

			AddToStatistics(document.Text, 0);

			List<ParsedDocument> documents = new List<ParsedDocument>();
			documents.Add(document);

			List<Collocation> collocations = GetCollocations(documents);

			FinderResults results = new FinderResults();
			Dictionary<int, LexemeEntries> lexemes = new Dictionary<int, LexemeEntries>();

			foreach (Collocation lexeme in collocations)
			{
				results.Lexemes.Add(lexeme.Lexeme.StemIndex, 
					new FinderResults.LexemeResult(lexeme.Lexeme, lexeme.Entries.Count));

				LexemeEntries lexEntries = new LexemeEntries(lexeme.Lexeme.StemIndex);
				// LexemeEntries.ConcatEntries reduces each occurrence list to the single entry
				// stored for it.
				foreach (List<LexemeEntries.DocEntry> entryList in lexeme.Entries.Entries)
					lexEntries.Entries.Add(LexemeEntries.ConcatEntries(entryList));

				lexemes.Add(lexeme.Lexeme.StemIndex, lexEntries);
			}

			document.Statistics = new ParsedDocument.StatisticsType();
			document.Statistics.Lexemes = lexemes;

			return results;
		}

		/// <summary>
		/// The collection is enumerated twice, and document indexes follow enumeration order. Both
		/// passes, and the list handed to GetCollocations, must therefore see the documents in the
		/// same order.
		/// </summary>
		public FinderResults Parse(
			ICollection<ParsedDocument> documents)
		{
			_root = new Dictionary<int, int>();
			_reverseRoot = new Dictionary<int, int>();
			_nodes = new List<SuffixTreeNode>();
			_rootNodes = new List<SuffixTreeNode>();

			int docIndex = 0;
			foreach (ParsedDocument document in documents)
			{
				AddToStatistics(document.Text, docIndex);
				docIndex++;
			}

			List<Collocation> collocations = GetCollocations(new List<ParsedDocument>(documents));

			FinderResults result = new FinderResults();

			Dictionary<int, LexemeEntries> lexemes = new Dictionary<int, LexemeEntries>();
			docIndex = 0;
			foreach (ParsedDocument document in documents)
			{
				int length = 0;
				document.Statistics = new ParsedDocument.StatisticsType();
				lexemes = new Dictionary<int, LexemeEntries>();

				foreach (Collocation lexeme in collocations)
				{
					FinderResults.LexemeResult lexRes;
					if (docIndex == 0) // entries of collocation are totals over all documents
					if (result.Lexemes.TryGetValue(lexeme.Lexeme.StemIndex, out lexRes))
						lexRes.Count += lexeme.Entries.Count;
					else
						result.Lexemes.Add(lexeme.Lexeme.StemIndex,
						new FinderResults.LexemeResult(lexeme.Lexeme, lexeme.Entries.Count));

					LexemeEntries lexEntries = new LexemeEntries(lexeme.Lexeme.StemIndex);

					foreach (List<LexemeEntries.DocEntry> entryList in
						lexeme.Entries.Entries)
					{
						// An occurrence belongs to the document of its first word. Runs never
						// cross documents, because each text is fed to the trie separately.
						if (entryList[0].DocIndex == docIndex)
						{
							lexEntries.Entries.Add(LexemeEntries.ConcatEntries(entryList));
							// Only one-word occurrence lists are counted, so Length is the number
							// of single-word occurrences kept for this document; collocation
							// occurrences add nothing.
							if (entryList.Count == 1)
								length ++;
						}
					}

					if(lexEntries.Entries.Count > 0)
						lexemes.Add(lexeme.Lexeme.StemIndex, lexEntries);
				}

				document.Statistics.Lexemes = lexemes;
				document.Statistics.Length = length;
				docIndex ++;
			}

			return result;
		}
		#endregion

		public LexemeFinder(CultureInfo language, List<string> stopWords, 
			FinderOptions options, int collocationLength)
			: this(new LexemeCollection(language, stopWords), options,
			collocationLength)
		{
		}
		
		public LexemeFinder(CultureInfo language, List<string> stopWords, 
			FinderOptions options) : 
			this (language, stopWords, options, DefaultCollocationLength)
		{ }

		public LexemeFinder(ILexemeCollection lexemeCollection, FinderOptions options) :
			this(lexemeCollection, options, DefaultCollocationLength)
		{ }

		public LexemeFinder(ILexemeCollection lexemeCollection, FinderOptions options,
			int collocationLength)
		{
			_language = lexemeCollection.Language;
			_languageStatistics =lexemeCollection;
			_options = options;
			CollocationLength = collocationLength;
		}

		#region Propeties

		private FinderOptions _options;

		public FinderOptions Options
		{
			get { return _options; }
		}

		private CultureInfo _language;

		public CultureInfo Language
		{
			get	{ return _language; }
		}

		private ILexemeCollection _languageStatistics;

		public ILexemeCollection LexemeCollection
		{
			get { return _languageStatistics; }
		}
		#endregion

		#region Statistics
		/// <summary>
		/// Words are added to the lexeme collection even when excluded, and exclusion only cuts the
		/// current run. With UseCollocations off, the trie depth is 1, so only single words are
		/// tracked.
		/// </summary>
		public void AddToStatistics(string text, int documentIndex)
		{
			bool shouldExcludeNumbers = true;
			bool shouldExcludeHyperlinks = true;

			if ((FinderOptions.ExcludeNumbers & _options) == 0)
				shouldExcludeNumbers = false;
			if ((FinderOptions.ExcludeHyperlinks & _options) == 0)
				shouldExcludeHyperlinks = false;

			// Минимальная длина коллокации
			int shortest = this._collocationLength;

			if ((FinderOptions.UseCollocations & _options) == 0)
				shortest = 1;

			TextDivider divider = new TextDivider();
			divider.Parse(text);

			for (int sentenceCounter = 0; sentenceCounter < divider.Sentences.Count; sentenceCounter++)
			{

				int shift = 0; // смещение от начала слов предложения
				List<IndexEntry> wordsIndexes = new List<IndexEntry>();
				Sentence sentence = (Sentence)divider.Sentences[sentenceCounter];

				for (int wordCounter = 0; wordCounter < sentence.Words.Count; wordCounter++)
				{

					Word currentWord = (Word)sentence.Words[wordCounter];

					// Если между текущим словом и предыдущим есть знаки препинания, то разбиваем дерево
					bool hasPunctuation = false;
					// Scans the characters between the previous word and this one. For the first
					// word, Math.Max picks the word itself, which gives an empty range, so no
					// break is made before it.
					for (int ch = sentence.Words[Math.Max(shift, wordCounter - 1)].TextEnd + 1; ch < (currentWord).TextStart; ch++)
						if (divider.Text[ch].ToString().IndexOfAny(WordItem.Punctuation) > -1)
						{
							hasPunctuation = true; break;
						}

					// Flushing here keeps collocations from spanning punctuation; the new run
					// starts at the current word.
					if (hasPunctuation)
					{
						// составляем дерево
						BuildSuffixTree(wordsIndexes, shortest);
						wordsIndexes = new List<IndexEntry>();
						shift = wordCounter;
					}

					// если состоит только из цифр или url
					if (currentWord.IsURL || WordItem.ContainsNumbers(currentWord.Text))
					{
						int start = currentWord.TextStart;
						int length = currentWord.TextLength;
						// URLs keep their punctuation, while number-bearing words lose leading and
						// trailing punctuation, so "(42)." is stored as "42".
						if (!currentWord.IsURL)
							CrutchParser.TrimPunctuation(text, ref start, ref length);
						string str = text.Substring(start, length);

						int stemIndex = _languageStatistics.Add(str);

						// An excluded number (one with no letters at all) or URL ends the current
						// run as punctuation does, and it never enters the trie.
						if ((shouldExcludeNumbers && !WordItem.ContainsLetters(str)) ||
							(shouldExcludeHyperlinks && (currentWord.IsURL)))
						{
							// составляем дерево
							BuildSuffixTree(wordsIndexes, shortest);
							wordsIndexes = new List<IndexEntry>();
						}
						else
							wordsIndexes.Add(new IndexEntry(stemIndex,
								new LexemeEntries.DocEntry(
								start, length, documentIndex)));
						continue;
					}

					// Разделяем на слова по знакам препинания
					List<LexemeEntries.Entry> entries =
						CrutchParser.ParseByPunctuation(currentWord.Text);

					// Entries from ParseByPunctuation are relative to the word, so TextStart is
					// added to get document offsets.
					foreach (LexemeEntries.Entry entry in entries)
					{
						string str = currentWord.Text.Substring(entry.Start, entry.Length);

						int stemIndex = _languageStatistics.Add(str);

						wordsIndexes.Add(new IndexEntry(stemIndex,
							new LexemeEntries.DocEntry(
							currentWord.TextStart + entry.Start, entry.Length,
								documentIndex)));
					}
				}
				BuildSuffixTree(wordsIndexes, shortest);
			}
		}
		#endregion

		#region Collocations

		/// <summary>
		/// Inserts every sequence of up to collocationLength consecutive words of the run into the
		/// trie. Each slot of lastNodes is a cursor on one chain, and lastNodesIndexes counts the
		/// words the chain has added after its start. Every word extends each active chain by one
		/// branch. It then restarts one slot at the word's own root: an unused slot if there is
		/// one, otherwise the chain with the most words. For A B C D with length 3, this yields the
		/// paths A-B-C, B-C-D and C-D.
		/// </summary>
		private void BuildSuffixTree(List<IndexEntry> wordsIndexes, 
			int collocationLength)
		{
			int rootCounter = 0;
			// lastNodesIndexes[]
			// индексы последних добавленных слов последних доступных
			// узлов в дереве
			List<int> lastNodesIndexes = new List<int>();
			// последние добавленные узлы
			List<SuffixTreeNode> lastNodes = new List<SuffixTreeNode>();

			for (int j = 0; j < collocationLength; j++)
			{
				lastNodesIndexes.Add(-1);
				lastNodes.Add(null);
			}

			foreach (IndexEntry wordIndex in wordsIndexes)
			{
				SuffixTreeNode node = null;

				// Roots persist across runs and documents until Parse resets them, so a repeated
				// word reuses its root. AddEntry drops an occurrence that is already stored.
				if (!_root.ContainsKey(wordIndex.StemIndex))
				{
					// если такого корня еще нет, то создаем его
					rootCounter = _root.Count;
					_root.Add(wordIndex.StemIndex, rootCounter);
					_reverseRoot.Add(rootCounter, wordIndex.StemIndex);
					node = new SuffixTreeNode(rootCounter);
					_nodes.Add(node);
					_rootNodes.Add(node);
				}
				else
				{
					// если такой корень уже существует, то берем его
					node = _nodes[_root[wordIndex.StemIndex]];
					// и добавляем к нему вхождение
					node.Entries.AddEntry(wordIndex.Entry);
				}

				// ищем "самую правую" ветку
				int maxIndex = 0;
				int lastAddedIndex = -1;
				for (int j = 0; j < collocationLength; j++)
				{
					if (lastNodesIndexes[j] < 0)
					{
						// ветки, что не использовались, ищем в первую очередь
						maxIndex = j;
						break;
					}
					if (lastNodesIndexes[j] > lastAddedIndex)
					{
						lastAddedIndex = lastNodesIndexes[j];
						maxIndex = j;
					}
				}

				lastNodes[maxIndex] = node;
				lastNodesIndexes[maxIndex] = 0;

				for (int j = 0; j < collocationLength; j++)
				{
					if (lastNodes[j] == null)
						continue;

					// A slot resting on the current word's root only records the one-word
					// occurrence; this is also how a newly created root receives its first entry.
					List<LexemeEntries.DocEntry> path = null;

					// обновляем последние доступные вершины
					if (lastNodes[j].Parent == null &&
						lastNodes[j].RootIndex == node.RootIndex)
					{
						path = new List<LexemeEntries.DocEntry>();
						path.Add(wordIndex.Entry);

						lastNodes[j].Entries.AddEntry(path);
					}
					else
					{
						bool isNodeFound = false;
						SuffixTreeNode nextNode = null;

						// если такая ветка уже есть, то расширяем ее
						foreach (SuffixTreeNode branch in lastNodes[j].Branches)
							if (branch.RootIndex == node.RootIndex)
							{
								isNodeFound = true;
								nextNode = branch;
								break;
							}

						// The new path is the cursor node's most recent occurrence extended by the
						// current word, so a branch at depth d stores lists of d+1 entries.
						path = new List<LexemeEntries.DocEntry>(
							lastNodes[j].Entries[lastNodes[j].Entries.Count - 1]);
						path.Add(wordIndex.Entry);

						if (isNodeFound)
						{
							nextNode.Entries.AddEntry(path);
							lastNodes[j] = nextNode;
						}
						else
						{
							// если такой ветки нет, создаем её
							SuffixTreeNode newNode = new SuffixTreeNode(node.RootIndex, path);
							lastNodes[j].AddBranch(newNode);
							lastNodes[j] = newNode;
						}

						lastNodesIndexes[j]++;
					}
				}
			}
		}

		/// <summary>
		/// Single-word results are taken from every root before pruning, so each word appears even
		/// if none of its collocations survive. Next, roots whose Counter is 1, stop-word roots and
		/// roots left without branches are dropped. Each remaining root-to-leaf path then becomes a
		/// collocation.
		/// </summary>
		private List<Collocation>
			GetCollocations(List<ParsedDocument> documents)
		{
			List<Collocation> result = new List<Collocation>();
			
			foreach (SuffixTreeNode node in _rootNodes)
				result.Add(new Collocation(
					_languageStatistics.GetWord(_reverseRoot[node.RootIndex]),
					node.Entries));

			foreach (SuffixTreeNode node in _rootNodes)
				RemoveUnstable(node);

			// Удаляем стабильные и слова-стоп, которые не могут быть в словосочетаниях
			List<SuffixTreeNode> rootToRemove = new List<SuffixTreeNode>();
			foreach (SuffixTreeNode node in _rootNodes)
				if (node.Counter == 1 || _languageStatistics.IsInStopWords(_reverseRoot[node.RootIndex]) ||
					node.Branches.Count == 0)
					rootToRemove.Add(node);

			foreach (SuffixTreeNode node in rootToRemove)
				_rootNodes.Remove(node);

			// Формируем результат
			List<Collocation> lexemes = TreeToList();
			int stemIndex = -1;
			foreach (Collocation lexeme in lexemes)
			{
				// Формируем новую лексему с множеством флексий
				int docIndex = 0;
				stemIndex = -1;
				// Every occurrence is rebuilt as a chain of its actual word forms cut from the
				// document text, so DocIndex must equal the document's position in the list. Each
				// chain after the first is created with the stem index read back from the previous
				// chain once it was added, so later forms are filed under that index.
				foreach (List<LexemeEntries.DocEntry> item in lexeme.Entries.Entries)
				{
					int counter = 0;
					docIndex = item[0].DocIndex;
					LexemeChain chain = new LexemeChain(stemIndex);
					// формируем новую цепь
					foreach (Lexeme part in lexeme.Lexeme.Parts)
					{
						string flexi = documents[docIndex].Text.Substring(
							item[counter].Start, item[counter].Length);
						Lexeme newLexeme = new Lexeme(flexi, part.StemIndex);
						chain.AddPart(newLexeme);
						++counter;
					}

					_languageStatistics.Add(chain);
					stemIndex = chain.StemIndex;
				}

				result.Add(new Collocation(_languageStatistics.GetWord(stemIndex), lexeme.Entries));
			}

			return result;
		}

		/// <summary>
		/// Children are pruned first, so a branch that loses its children can then be dropped as a
		/// stop-word leaf. A branch is removed when its Counter is under 2 or under half its
		/// parent's: with a parent at 10, a child at 4 is removed and a child at 5 is kept.
		/// </summary>
		private void RemoveUnstable(SuffixTreeNode parentNode)
		{
			List<SuffixTreeNode> nodesToRemove = new List<SuffixTreeNode>();

			foreach (SuffixTreeNode node in parentNode.Branches)
			{
				RemoveUnstable(node);
				if (node.Counter < 2
					|| 2 * node.Counter < parentNode.Counter
					|| (_languageStatistics.IsInStopWords(_reverseRoot[node.RootIndex]) && node.Branches.Count == 0)
					|| (_languageStatistics.IsInStopWords(_reverseRoot[node.RootIndex]) && node.Parent == null))
					nodesToRemove.Add(node);
			}

			foreach (SuffixTreeNode node in nodesToRemove)
				parentNode.RemoveBranch(node);
		}

		/// <summary>
		/// Each surviving root starts a chain with its own word, and FormCollocation extends it
		/// along every branch.
		/// </summary>
		private List<Collocation> TreeToList()
		{
			List<Collocation> result = new List<Collocation>();

			foreach (SuffixTreeNode node in _rootNodes)
			{
				LexemeChain collocation = new LexemeChain();
				Lexeme part = (Lexeme)_languageStatistics.GetWord(_reverseRoot[node.RootIndex]);
				collocation.AddPart(part);

				FormCollocation(node, collocation, result);
			}

			return result;
		}

		/// <summary>
		/// Each branch gets its own copy of the chain so siblings don't share parts. Only leaves
		/// emit a collocation, carrying the leaf's occurrences.
		/// </summary>
		private void FormCollocation(SuffixTreeNode parentNode, LexemeChain collocation, List<Collocation> result)
		{
			foreach (SuffixTreeNode node in parentNode.Branches)
			{
				LexemeChain newCollocation = new LexemeChain(collocation);
				Lexeme part = (Lexeme)_languageStatistics.GetWord(_reverseRoot[node.RootIndex]);
				newCollocation.AddPart(part);

				FormCollocation(node, newCollocation, result);
			}

			if (parentNode.Branches.Count == 0)
			{

				Collocation lexeme = new Collocation(collocation, parentNode.Entries);

				result.Add(lexeme);
			}
		}
		#endregion
	}
}
