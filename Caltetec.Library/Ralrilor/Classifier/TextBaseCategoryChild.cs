/*
 * A non-root category node whose document-list operations also notify the root of its tree. Each
 * add, insert or removal first changes this node's own documents through TextBaseCategory helpers,
 * then passes the item to AddToRoot or RemoveFromRoot together with the root that
 * CategoryGeneral.Root finds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Ralrilor.Classifier;

namespace Ralrilor.Classifier
{
    public class TextBaseCategoryChild : TextBaseCategory, IList<ITextSource>
    {
        public TextBaseCategoryChild()
        {
        }

        public TextBaseCategoryChild(CultureInfo language, string caption)
            : base(language, caption)
        {
        }

        public TextBaseCategoryChild(ICategory category)
            : base(category)
        {
        }

        public TextBaseCategoryChild(CultureInfo language, string caption, string name)
            : base(language, caption, name)
        {
        }

        /// <summary>
        /// copy child category to root category
        /// </summary>
        /// <param name="child"></param>
        protected override void AddChildAsCopy(ICategory child)
        {
            // Copied children are wrapped as TextBaseCategoryChild so that they keep this
            // behaviour.
            Add(new TextBaseCategoryChild(child));
        }

        protected TextBaseCategoryRoot RootTextBase
        {
            get
            {
                // The cast requires the tree's root to be a TextBaseCategoryRoot; any other root
                // type throws InvalidCastException.
                return (TextBaseCategoryRoot)CategoryGeneral.Root(this);
            }
        }

        void IList<ITextSource>.Insert(int index, ITextSource item)
        {
            InsertDocument(index, item);
            AddToRoot(RootTextBase, item);
        }

        void IList<ITextSource>.RemoveAt(int index)
        {
            // The item is read before removal, because the index no longer points to it afterwards
            // and the root still needs it.
            ITextSource textSource = TextSources[index];
            DocumentRemoveAt(index);
            RemoveFromRoot(RootTextBase, textSource);
        }

        void ICollection<ITextSource>.Add(ITextSource item)
        {
            AddDocument(item);
            AddToRoot(RootTextBase, item);
        }

        bool ICollection<ITextSource>.Remove(ITextSource item)
        {
            // Only the result of the local removal is returned; whatever RemoveFromRoot does is
            // not reflected in it.
            bool removed = RemoveDocument(item);
            RemoveFromRoot(RootTextBase, item);
            return removed;
        }
    }
}
