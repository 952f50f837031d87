/*
 * A tree node with a root index, a counter that starts at 1, an independence flag, and child
 * branches that link back to their parent. AddBranch ignores a branch whose root index is already
 * among this node's children, which keeps child root indexes unique, and it sets the child's
 * parent. RemoveBranch drops both the child and its index.
 */
using System;
using System.Collections.Generic;

namespace Ralrilor.Common
{
    public class SuffixTreeNode
    {
        private int _rootIndex = -1;
        public bool IsIndependent = true;

        protected SuffixTreeNode _parent;
        public int Counter;

        public SuffixTreeNode Parent { get { return _parent; } }
        private void SetParent(SuffixTreeNode parent)
        {
            this._parent = parent;
        }

        public int RootIndex { get { return this._rootIndex; } }
        private List<SuffixTreeNode> _branches = new List<SuffixTreeNode>();
        /// <summary>
        /// Mirrors the root indexes of _branches so that AddBranch can detect duplicates.
        /// </summary>
        private List<int> _rootIndexes = new List<int>();

        public SuffixTreeNode(int rootIndex)
        {
            this._rootIndex = rootIndex;
            this.Counter = 1;
        }

        /// <summary>
        /// This exposes the live list. Adding to it directly skips both the parent link and the
        /// duplicate bookkeeping in _rootIndexes.
        /// </summary>
        public List<SuffixTreeNode> Branches { get { return this._branches; } }
        public void AddBranch(SuffixTreeNode branch)
        {
            // Contains does a linear scan of the children's root indexes.
            if (!this._rootIndexes.Contains(branch._rootIndex))
            {
                branch.SetParent(this);
                this._branches.Add(branch);
                this._rootIndexes.Add(branch._rootIndex);
            }
        }

        public void RemoveBranch(SuffixTreeNode branch)
        {
            // Removal is by reference. The removed child's Parent still points to this node.
            if (this._branches.Remove(branch))
                this._rootIndexes.Remove(branch._rootIndex);
        }
    }
}
