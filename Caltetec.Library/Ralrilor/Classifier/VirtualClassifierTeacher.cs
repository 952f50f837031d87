/*
 * A teacher that gives each inner category holding its own texts a new NamedNode child, and learns
 * those texts under that child instead. CloneCategories keeps a separate native copy of the source
 * tree and its lookup. It adds the new children to the learning categories and records a map from
 * each native node to its child. ParseAndLearn then rewrites every text source's categories
 * through that map before the base class learns it, and Clear drops all of this state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ralrilor.Classifier
{
    public abstract class VirtualClassifierTeacher : ClassifierTeacher
    {
        #region Constructor
        protected VirtualClassifierTeacher(CultureInfo learnLanguage, string classifierName)
            : base(learnLanguage, classifierName)
        { }
        #endregion

        #region Clear

        protected override void Clear()
        {
            base.Clear();
            _nativeCategories = null;
            _nativeRoot = null;
            _nativeHierarchy = null;
            _virtualLeaf = null;
        }
        #endregion

        #region Create Categories
        protected override void CloneCategories(ITextsBase textBase)
        {
            base.CloneCategories(textBase);
            // The native tree wraps the text base's root, so it stays apart from the learning
            // categories that receive the added children.
            _nativeRoot = new NamedNode(textBase.Categories.Root);
            _nativeCategories = new NamedTree(_nativeRoot);
            _nativeHierarchy = CategoryGeneral.Hierarchy(_nativeRoot);
            _virtualLeaf = new Dictionary<ICategory, ICategory>(_nativeHierarchy.Count);
            // This runs last because it fills _virtualLeaf and reads _nativeHierarchy.
            VirtualizeCategories(textBase);
        }
        #endregion

        #region Parse And Learn
        protected override bool ParseAndLearn(ProcessingResult processingResult, ITextSource textSource)
        {
            return base.ParseAndLearn(processingResult, Virtualize(textSource));
        }
        #endregion

        #region Virtualize Categories
        protected virtual void VirtualizeCategories(ITextsBase textBase)
        {
            foreach (ICategory sc in _nativeHierarchy)
            {
                // Only nodes that have children and at least one text of their own get a child.
                // Leaves and empty inner nodes are left as they are.
                if (sc.Subcategories.Count > 0 && textBase.GetSources(sc).Count > 0)
                {
                    NamedNode virtualLeaf = new NamedNode();
                    _categories.AddCategory(sc, virtualLeaf);
                    _virtualLeaf.Add(sc, virtualLeaf);
                }
            }
        }
        /// <summary>
        /// Переносим тексты из категорий, лежащих в произвольных вершинах дерева
        /// в виртуальные листья
        /// </summary>
        /// <param name="textSource"></param>
        /// <returns></returns>
        protected virtual ITextSource Virtualize(ITextSource textSource)
        {
            // A fresh source copies the name, text and language, so the caller's source and its
            // categories stay unchanged.
            TextSource nativeTS = new TextSourceLoadOnCreate(textSource.Name, textSource.Text, textSource.MainLanguage);
            // Each end-point category is swapped for its added child if it has one. For example, a
            // text filed under an inner node that has texts of its own is learned under that
            // node's new child, while a text filed under a leaf keeps the leaf.
            foreach (ICategory sc in CategoryGeneral.GetEndPoints(_nativeHierarchy, textSource.Categories))
            {
                nativeTS.Categories.Add(_virtualLeaf.ContainsKey(sc) ? _virtualLeaf[sc] : sc);
            }
            return nativeTS;
        }
        #endregion

        #region Properties
        protected ICategories _nativeCategories;
        protected NamedNode _nativeRoot;
        private CategoryDictionary _nativeHierarchy = null;
        /// <summary>
        /// Maps native inner nodes to the child added for them and is sized to the native node
        /// count.
        /// </summary>
        private Dictionary<ICategory, ICategory> _virtualLeaf;
        #endregion
    }
}
