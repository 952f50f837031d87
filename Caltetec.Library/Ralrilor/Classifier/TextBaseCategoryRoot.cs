/*
 * A root category that owns the main document list and keeps it in step with the category
 * hierarchy below it. Adding or inserting puts a document into the root's list once and then calls
 * AddToHierarchy. Removal takes the document out of every category that CategoryGeneral.Hierarchy
 * returns and out of the root list, and Clear empties all of them. Replacing an item by index is a
 * removal followed by an insert at the same position.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Ralrilor.Classifier;

namespace Ralrilor.Classifier
{
    /// <summary>
    /// Category with documents
    /// </summary>
    public class TextBaseCategoryRoot : TextBaseCategory, IList<ITextSource>
    {
        #region ITextCategory Members

        public TextBaseCategoryRoot()
        {
        }

        public TextBaseCategoryRoot(CultureInfo language, string caption)
            : base(language, caption)
        {
        }

        public TextBaseCategoryRoot(ICategory category)
            : base(category)
        {
        }

        public TextBaseCategoryRoot(CultureInfo language, string caption, string name)
            : base(language, caption, name)
        {
        }

        public TextBaseCategoryRoot(ICategory category, ICollection<ITextSource> textSources): base(category)
        {
            // The documents are added once the category has been copied by the base constructor.
            AddRange(textSources);
        }

        /// <summary>
        /// copty child category to root category
        /// </summary>
        /// <param name="child"></param>
        protected override void AddChildAsCopy(ICategory child)
        {
            Add(new TextBaseCategoryChild(child));
        }


        #endregion
      

        #region IList<ITextSource> Members

        void IList<ITextSource>.Insert(int index, ITextSource item)
        {
            if (item == null)
            {
                throw new System.ArgumentNullException("item");
            }
            // A document already in the list is not inserted again, but it is still passed to
            // AddToHierarchy.
            if (!_documents.Contains(item))
            {
                _documents.Insert(index, item);
            }
            AddToHierarchy(this, item);
        }

        void IList<ITextSource>.RemoveAt(int index)
        {
            ((ICollection<ITextSource>)this).Remove(_documents[index]);
        }

        ITextSource IList<ITextSource>.this[int index]
        {
            get
            {
                return _documents[index];
            }
            set
            {
                ((IList<ITextSource>)this).RemoveAt(index);
                ((IList<ITextSource>)this).Insert(index, value);
            }
        }
        

        #endregion

        #region ICollection<ITextSource> Members

        void ICollection<ITextSource>.Add(ITextSource item)
        {
            if (item == null)
            {
                throw new System.ArgumentNullException("item");
            }
            if (!_documents.Contains(item))
            {
                _documents.Add(item);
            }
            AddToHierarchy(this, item);
        }

        void ICollection<ITextSource>.Clear()
        {
            _documents.Clear();
            // Each node in the hierarchy is cast to TextBaseCategory, so any other category type
            // there throws InvalidCastException.
            foreach (TextBaseCategory documentCategory in CategoryGeneral.Hierarchy(this))
            {
                documentCategory.TextSources.Clear();
            }
        }

        bool ICollection<ITextSource>.Remove(ITextSource item)
        {
            if (item == null)
            {
                return false;
            }
            bool removed = false;
            foreach (TextBaseCategory category in CategoryGeneral.Hierarchy(this))
            {
                // Remove is evaluated before the || so every category is visited; with the
                // operands reversed, short-circuiting would skip the remaining categories after
                // the first success.
                removed = category.TextSources.Remove(item) || removed;
            }

            // For the same reason the root list is cleared of the item first; the result is true
            // if the item was removed anywhere.
            return _documents.Remove(item) || removed;
        }

        #endregion
    }
}
