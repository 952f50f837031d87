/*
 * Counts recurring runs of consecutive words in text and returns them as phrases ordered by count.
 * AddToStatistics splits each sentence at punctuation, maps words to indices through a
 * MorphoCollection, and hands each fragment to BuildSuffixTree. BuildSuffixTree slides a window of
 * up to the combination size over the fragment and records every run of two or more words in a
 * tree under the root node of the run's first word. The maps and trees persist across calls, so
 * successive texts accumulate. GetWordsCombinations prunes those trees in place and reads phrases
 * from root-to-leaf paths.
 */
using System;
using System.Collections.Generic;
 
using System.Globalization;
 
using Ralrilor.NaturalTextParsing;
 
 
namespace Ralrilor.Common
{
	public class SuffixTreePlanter
	{
		MorphoCollection _languageStatistics;
		int _combinationSize;
		/// <summary>
		/// Maps a word index from the MorphoCollection to a compact root index numbered in
		/// first-seen order; _reverseRoot holds the inverse and is how node indices are turned back
		/// into words.
		/// </summary>
		Dictionary<int, int> _root = new Dictionary<int, int>();
		Dictionary<int, int> _reverseRoot = new Dictionary<int, int>();
		List<SuffixTreeNode> _nodes = new List<SuffixTreeNode>();
		/// <summary>
		/// One root node per distinct word; the tree below a root holds the word runs that start
		/// with that word.
		/// </summary>
		List<SuffixTreeNode> _rootNodes = new List<SuffixTreeNode>();
		public SuffixTreePlanter(CultureInfo language, List<string> stopWords)
		{
			_languageStatistics = new MorphoCollection(language, stopWords);
		}

		#region Private methods
		/// <summary>
		/// True only when the linear chain built by AddToSequence (each node's first branch)
		/// matches a path from rootNode node by node, compared by RootIndex.
		/// </summary>
		private bool IsTestedSequence(SuffixTreeNode rootNode, SuffixTreeNode sequenceNode)
		{
			bool result = false;
			SuffixTreeNode treeNode = rootNode;
			SuffixTreeNode seqNode = sequenceNode;
			if (rootNode.RootIndex == sequenceNode.RootIndex) result = true;
			while (result && seqNode.Branches.Count > 0)
			{
				bool found = false;
				SuffixTreeNode match=null;
				seqNode = seqNode.Branches[0];
				if (treeNode != null)
				{
				foreach (SuffixTreeNode branch in treeNode.Branches)
					if (branch.RootIndex == seqNode.RootIndex) { found = true; match = branch; break; }
				}
				result = found;
				treeNode = match;
			}
			return result;
		}
		/// <summary>
		/// Appends a node with nextRoot's index at the tail of the chain, reaching the tail by
		/// following first branches recursively.
		/// </summary>
		private void AddToSequence(SuffixTreeNode sequenceRoot, SuffixTreeNode nextRoot)
		{
			if (sequenceRoot.Branches.Count == 0) 
				sequenceRoot.AddBranch(new SuffixTreeNode(nextRoot.RootIndex));
			else AddToSequence(sequenceRoot.Branches[0], nextRoot);
		}
		/// <summary>
		/// Adds one to rootNode and to every node on the matched path, so each time a longer run is
		/// counted its prefix nodes are counted again.
		/// </summary>
		void IncOccurrence(SuffixTreeNode rootNode, SuffixTreeNode sequenceNode)
		{
			SuffixTreeNode treeNode = rootNode;
			SuffixTreeNode seqNode = sequenceNode;
			if (rootNode.RootIndex == sequenceNode.RootIndex)
			{
				rootNode.Counter++;
				while(seqNode.Branches.Count > 0)
				{
					SuffixTreeNode match = null;
					seqNode = seqNode.Branches[0];
					if (treeNode != null)
					{
					foreach (SuffixTreeNode branch in treeNode.Branches)
						if (branch.RootIndex == seqNode.RootIndex) { branch.Counter++; match = branch; break; }
					}
					treeNode = match;
				}
			}
		}
		/// <summary>
		/// Walks the part of the chain already in the tree, adds only the first missing node and
		/// stops; a chain one word longer than a stored path therefore grows the tree by one node.
		/// </summary>
		void AddToTree(SuffixTreeNode treeRoot, SuffixTreeNode sequence)
		{
			SuffixTreeNode treeNode = treeRoot;
			SuffixTreeNode seqNode = sequence;
			if (treeRoot.RootIndex == sequence.RootIndex)
			{
				while(seqNode.Branches.Count > 0)
				{
					SuffixTreeNode match = null;
					bool found = false;
					seqNode = seqNode.Branches[0];
					if (treeNode != null)
					foreach (SuffixTreeNode branch in treeNode.Branches)
						if (branch.RootIndex == seqNode.RootIndex) { found = true; match = branch; break; }
					if (!found) { treeNode.AddBranch(new SuffixTreeNode(seqNode.RootIndex)); break; }
					treeNode = match;
				}
			}
		}
		/// <summary>
		/// With combination size 3 and words a b c d, the loop records ab and abc, slides to record
		/// bc and bcd, then records cd; pos counts the words in currSequence and start is where the
		/// window begins.
		/// </summary>
		void BuildSuffixTree(IList<int> wordsIndexes)
		{
			int start = 0;
			int pos = 0;
			int lastPos = 0;
			SuffixTreeNode currSequence = null;
			SuffixTreeNode wordRootNode = null;
			while (start < wordsIndexes.Count)
			{
				bool found = false;
			    if (currSequence != null)
			    {
			        foreach (SuffixTreeNode node in _rootNodes)
			            if (IsTestedSequence(node, currSequence))
			            {
			                wordRootNode = node;
			                found = true;
			                break;
			            }
			        // Single-word chains only locate the root. When the chain is not found,
			        // wordRootNode still holds the root matched on the previous pass for the same
			        // first word, one word shorter, and AddToTree extends it.
			        if (pos > 1)
			        {
			            if (found)
			                IncOccurrence(wordRootNode, currSequence);
			            else
			                AddToTree(wordRootNode, currSequence);
			        }
			    }
			    // The window is full or the fragment is used up: the chain's first word is dropped
			    // by restarting from its second node, with pos back to 1.
			    if (pos == _combinationSize || pos + start >= wordsIndexes.Count)
				{
					start++;
					if (start < wordsIndexes.Count)
						currSequence = new SuffixTreeNode(currSequence.Branches[0].RootIndex);
					pos = 1;
				}
                else
                {
                    SuffixTreeNode sequenceRoot = null;
                    // A word seen for the first time gets the next root index and a new root node.
                    if (!_root.ContainsKey(wordsIndexes[start + pos]))
                    {
                        lastPos = _root.Count;
                        _root.Add(wordsIndexes[start + pos], lastPos);
                        _reverseRoot.Add(lastPos, wordsIndexes[start + pos]);
                        sequenceRoot = new SuffixTreeNode(lastPos);
                        _nodes.Add(sequenceRoot);
                        _rootNodes.Add(sequenceRoot);
                    }
                    else
                    {
                        lastPos = _root[wordsIndexes[start + pos]];
                        sequenceRoot = new SuffixTreeNode(lastPos);
                    }
                    if (currSequence == null)
                        currSequence = new SuffixTreeNode(sequenceRoot.RootIndex);
                    else
                        AddToSequence(currSequence, sequenceRoot);
                    pos++;
                }
			}
		}
		#endregion
		/// <summary>
		/// Pruning changes the stored trees, so later calls to this method or to AddToStatistics
		/// work on what is left.
		/// </summary>
		public string[] GetWordsCombinations()
		{
			List<string> result = new List<string>();
			foreach (SuffixTreeNode node in _rootNodes)
			{
				RemoveUnstable(node);
			}
			
			// Roots seen once, stop-word roots and roots left with no branches yield no phrase.
			List<SuffixTreeNode> removed = new List<SuffixTreeNode>();
			foreach(SuffixTreeNode node in _rootNodes)
			{
				if (node.Counter == 1 || _languageStatistics.IsInStopWords(_reverseRoot[node.RootIndex]) || node.Branches.Count == 0)
					removed.Add(node);
			}
			foreach(SuffixTreeNode node in removed)
				_rootNodes.Remove(node);
			
			List<WordsCombination> tempresult = TreeToList();
			tempresult.Sort(new WordsCombination.CountDescComparer());
			foreach(WordsCombination wc in tempresult)
				result.Add(wc.Text);
			return result.ToArray();
		}

		public void AddToStatistics(string text, int combinationSize)
		{
			char[] punctuations = new char[] {',', '+', '-', '.', ';', '?', ':', '@', '&', '|', '=', '+', '\'', '"', '%', '/', '\\', '(', ')', '$', '_', '!', '<', '>', '[', ']' };
			
			// The longest run counted; each call replaces the value set by earlier calls.
			_combinationSize = combinationSize;
			TextDivider divider = new TextDivider();
			
			divider.Parse(text);
			for(int snt = 0; snt < divider.Sentences.Count; snt++)
			{
				List<int> sntParts = new List<int>();
				// Split points are the sentence start, the position of each punctuation character
				// and the sentence end; a word belongs to the current fragment while it ends at or
				// before the current split point.
				sntParts.Add(divider.Sentences[snt].TextStart);
				for (int i = 0; i < divider.Sentences[snt].Chars.Length; i++)
				{
					if (divider.Sentences[snt].Chars[i].ToString().IndexOfAny(punctuations) > -1)
						sntParts.Add(divider.Sentences[snt].TextStart + i);
				}
				sntParts.Add(divider.Sentences[snt].TextEnd);
				int currPunct = 1;
				Sentence s = (Sentence)divider.Sentences[snt];
				IList<int> sntWords = new List<int>();
				for(int i = 0; i < s.Words.Count; )
				{
					WordItem word = new WordItem(s.Words[i].Text);
					if (s.Words[i].TextEnd <= sntParts[currPunct])
					{
						_languageStatistics.AddWord(word);
						int wordIndex = _languageStatistics.GetWordIndex(word);
						// Numbers are still added to the MorphoCollection but left out of the
						// fragment, so the words around them become adjacent.
						if (!word.IsNumber)
							sntWords.Add(wordIndex);
						i++;
					}
					else
					{
						// The word passes the split point: the fragment so far is recorded, and
						// the same word is tested against the next split point.
						currPunct++;
						BuildSuffixTree(sntWords);
						sntWords = new List<int>();
					}
				}
				
				BuildSuffixTree(sntWords);
			}
		}

		#region Private methods
		/// <summary>
		/// Prunes bottom-up, so a node's own branches are settled before the node is judged. A
		/// child goes when it was seen fewer than twice, when its count is under half its parent's
		/// (parent 10: child 4 goes, 5 stays), or when it is a stop word that is now a leaf or
		/// whose Parent is null. Removals are collected first because Branches is being enumerated.
		/// </summary>
		void RemoveUnstable(SuffixTreeNode parentNode)
		{
			List<SuffixTreeNode> removed = new List<SuffixTreeNode>();
			foreach(SuffixTreeNode node in parentNode.Branches)
			{
				RemoveUnstable(node);
				
				if ( (node.Counter < 2 
				    || 2*node.Counter < parentNode.Counter
					|| (_languageStatistics.IsInStopWords(_reverseRoot[node.RootIndex])
				        && node.Branches.Count == 0)
					|| (_languageStatistics.IsInStopWords(_reverseRoot[node.RootIndex])
				        && node.Parent == null))
				   )
					removed.Add(node);
			}
			foreach(SuffixTreeNode node in removed)
				parentNode.RemoveBranch(node);
		}
		
		/// <summary>
		/// Each branch gets its own copy of the combination so siblings share no words; at a leaf
		/// the combination takes the leaf's Counter as its count and is added to the result.
		/// </summary>
		void FormCombination(SuffixTreeNode parentNode, WordsCombination combination, List<WordsCombination> result)
		{
			WordsCombination wc;
			foreach (SuffixTreeNode node in parentNode.Branches)
			{
				wc = new WordsCombination(combination);
				wc.AddWord(_languageStatistics.GetWord(_reverseRoot[node.RootIndex]));
				FormCombination(node, wc, result);
			}
			if (parentNode.Branches.Count == 0)
			{
				combination.Count = parentNode.Counter;
				result.Add(combination);
			}
		}
		List<WordsCombination> TreeToList()
		{
			List<WordsCombination> result = new List<WordsCombination>();
			WordsCombination wc;
			foreach (SuffixTreeNode node in _rootNodes)
			{
				wc = new WordsCombination();
				wc.AddWord(new WordItem(_languageStatistics.GetWord(_reverseRoot[node.RootIndex]).Word));
				FormCombination(node, wc, result);
			}
			return result;
		}
		#endregion
	}
}
