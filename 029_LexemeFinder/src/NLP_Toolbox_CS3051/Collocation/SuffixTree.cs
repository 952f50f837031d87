using System.Collections.Generic;

namespace Iveonik.Parsing
{
	class SuffixTreeNode
	{
		int _rootIndex;
		int _counter;

		SuffixTreeNode _parent;

		/// <summary>окончание цепочки вхождений до данного узла</summary>
		CollocationEntries _entries; 

		/// <summary>дочерние узлы</summary>
		List<SuffixTreeNode> _branches;

		public CollocationEntries Entries
		{
			get { return _entries; }
		}

		#region Properties

		public int RootIndex
		{
			get	{ return _rootIndex; }
		}

		public int Counter
		{
			get { return _counter; }
		}

		public SuffixTreeNode Parent
		{
			get { return _parent; }
		}

		public List<SuffixTreeNode> Branches
		{
			get { return _branches; }
		}
		#endregion

		#region Methods

		/// <summary>Создание корневого узла</summary>
		/// <param Name="rootIndex">индекс корневого слова</param>
		public SuffixTreeNode(int rootIndex)
		{
			_parent = null;
			_rootIndex = rootIndex;
			_branches = new List<SuffixTreeNode>();
			_counter = 0;
			_entries = new CollocationEntries();
		}
		
		/// <summary>Создание обычного узла</summary>
        /// <param Name="rootIndex">индекс корневого слова</param>
		public SuffixTreeNode(int rootIndex, SuffixTreeNode parent)
		{
			_parent = parent;
			_rootIndex = rootIndex;
			_branches = new List<SuffixTreeNode>();
			_counter = 1;
			_entries = new CollocationEntries();
		}

		/// <summary>Создание листа</summary>
		/// <param Name="rootIndex">индекс сочетания слов от корня (включительно) до данного узла</param>
		public SuffixTreeNode(int rootIndex, List<LexemeEntries.DocEntry> entry)
		{
			_parent = null;
			_rootIndex = rootIndex;
			_branches = new List<SuffixTreeNode>();
			_counter = 1;
			_entries = new CollocationEntries();
			_entries.AddEntry(entry);
		}

		/// <summary>Добавление к узлу дочернего узла</summary>
		/// <param Name="node">дочерний узел</param>
		public void AddBranch(SuffixTreeNode node)
		{
			_branches.Add(node);
			node._parent = this;
		}

        /// <summary>Удаление у узла дочернего узла</summary>
        /// <param name="node">дочерний узел</param>
        public void RemoveBranch(SuffixTreeNode node)
        {
            _branches.Remove(node);
        }


		#endregion
	}
}
