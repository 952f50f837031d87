/*
 * Wraps one optional root category and answers collection queries over the hierarchy under it.
 * Each query builds that hierarchy again through CategoryGeneral.Hierarchy, so results follow the
 * current tree but every access walks it. With no root, queries return an empty list, zero, false
 * or null. Clear only drops the root reference and leaves the categories themselves untouched.
 */
using System;
using System.Collections.Generic;
using Ralrilor.Classifier;

namespace Ralrilor.Classifier
{
    [Serializable]
    public class NamedTree : ICategories
    {
        public NamedTree()
        {
        }

        public NamedTree(ICategory root)
        {
            // The root may be null, and the tree then behaves as empty.
            _root = root;
        }

        private ICategory _root;

        public ICategory Root
        {
            get { return _root; }
        }

        public IList<ICategory> ToList()
        {
            if (_root == null)
            {
                return new List<ICategory>();
            }
            return CategoryGeneral.Hierarchy(_root).ToList();
        }

        public void Clear()
        {
            _root = null;
        }

        public bool Contains(ICategory item)
        {
            return _root != null && item != null && CategoryGeneral.Hierarchy(_root).Contains(item);
        }

        public int Count
        {
            get
            {
                if (_root != null)
                {
                    return CategoryGeneral.Hierarchy(_root).Count;
                }
                return 0;
            }
        }

        public ICategory this[string name]
        {
            get
            { 
                if (_root != null)
                {
                    // How a missing name is answered is decided by the indexer of the hierarchy
                    // object.
                    return CategoryGeneral.Hierarchy(_root)[name];
                }
                return null;
            }
        }

        public ICategory this[ICategory category]
        {
            get
            {
                if (_root != null)
                {
                    return CategoryGeneral.Hierarchy(_root)[category];
                }
                return null;
            }
        }
    }

}
