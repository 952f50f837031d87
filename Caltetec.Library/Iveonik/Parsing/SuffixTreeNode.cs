using System;
using System.Collections.Generic;

namespace Iveonik.Parsing
{
    /// <summary>
    /// Суффиксное дерево для поиска устойчивых колокаций
    /// </summary>
    internal class SuffixTreeNode
    {
        #region Properties

        /// <summary>
        /// Index of Word for this branch
        /// </summary>
        private int _rootIndex = -1;
        /// <summary>
        /// Parent Node
        /// </summary>
        protected SuffixTreeNode _parent;
        /// <summary>
        /// Поддеревья
        /// </summary>
        private List<SuffixTreeNode> _branches = new List<SuffixTreeNode>();
        /// <summary>
        /// Mirrors the RootIndex of each branch in _branches, so AddBranch can refuse a second
        /// branch with the same root. Only AddBranch and RemoveBranch keep the two lists in step.
        /// </summary>
        private List<int> _rootIndexes = new List<int>();
        /// <summary>
        /// Флаг независимости поддеревьев.
        /// Если поддеревья независимы, Parent-Node сохраняется.
        /// Если поддеревья уже не независимы (через branches из других деревьев), Parent-Node можно стереть.
        /// </summary>
        public bool IsIndependent = true;
        /// <summary>
        /// Предок дерева.
        /// </summary>
        public SuffixTreeNode Parent
        {
            get { return this._parent; }
        }
        /// <summary>
        /// Добавление предка.
        /// </summary>
        /// <param name="parent">Узел предка.</param>
        private void SetParent(SuffixTreeNode parent)
        {
            this._parent = parent;
        }
        /// <summary>
        /// Индекс корневого слова для данной ветви
        /// </summary>
        public int RootIndex
        {
            get { return this._rootIndex; }
        }
        /// <summary>
        /// Number of entries of the lexemes sequences.
        /// </summary>
        public int Counter
        {
            get { return this._entries.Count; }
        }
        /// <summary>
        /// Поддеревья
        /// </summary>
        public List<SuffixTreeNode> Branches
        {
            get { return this._branches; }
        }
        /// <summary>
        /// Добавление поддерева
        /// </summary>
        /// <param name="branch">Добавляемое поддерево</param>
        public void AddBranch(SuffixTreeNode branch)
        {
            // A branch whose root index is already present is ignored silently. It keeps its old
            // parent, and the existing branch stays.
            if (!this._rootIndexes.Contains(branch._rootIndex))
            {
                branch.SetParent(this);
                this._branches.Add(branch);
                this._rootIndexes.Add(branch._rootIndex);
            }
        }

        /// <summary>
        /// Entries of the lexemes sequences.
        /// </summary>
        public CollocationEntries Entries
        {
            get { return this._entries; }
        }
        /// <summary>
        /// Removes a branch from the node.
        /// </summary>
        /// <param name="branch">Removed branch.</param>
        public void RemoveBranch(SuffixTreeNode branch)
        {
            // The root index is dropped only when this exact instance was in the list. Another
            // node with the same root does not count.
            if (this._branches.Remove(branch))
                this._rootIndexes.Remove(branch._rootIndex);
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor of new tree node.
        /// </summary>
        /// <param name="rootIndex">Stem index.</param>
        public SuffixTreeNode(int rootIndex)
        {
            this._rootIndex = rootIndex;
        }
        /// <summary>
        /// Constructor of new tree node.
        /// </summary>
        /// <param name="rootIndex">Stem index.</param>
        /// <param name="entries">Entry positions for RootIndex.</param>
        public SuffixTreeNode(int rootIndex, List<LexemeEntries.DocEntry> entries)
            : this(rootIndex) {
            this._entries.AddEntry(entries); 
        }
        /// <summary>
        /// Constructor of new tree node.
        /// </summary>
        /// <param name="rootIndex">Stem index.</param>
        /// <param name="entries">Entry positions for RootIndex.</param>
        public SuffixTreeNode(int rootIndex, CollocationEntries entries)
            : this(rootIndex)
        {
            // Each sequence is added separately, so the new node holds as many sequences as the
            // source.
            foreach (List<LexemeEntries.DocEntry> entry in entries.Entries)
            {
                this._entries.AddEntry(entry); 
            }
        }
        /// <summary>
        /// Constructor of new tree node.
        /// </summary>
        /// <param name="source">Source tree node object.</param>
        public SuffixTreeNode(SuffixTreeNode source)
        {
            this._rootIndex = source._rootIndex;
            this._parent = source._parent;
            this._branches = new List<SuffixTreeNode>();
            this._entries = new CollocationEntries(source._entries);
            foreach (SuffixTreeNode branch in source._branches)
            {
                this.AddBranch(new SuffixTreeNode(branch));
            }
        }
        #endregion
        /// <summary>
        /// Entries of the lexemes sequences.
        /// </summary>
        private CollocationEntries _entries = new CollocationEntries();
    }
}
