/*
 * Holds a category structure and a list of text sources, and can list the sources tagged with a
 * given category. Categories stays null until one is supplied and again after Clear.
 */
using System;
using System.Collections.Generic;
using Ralrilor.Classifier;

namespace Ralrilor.Classifier
{
    /// <summary>
    /// Basic text base object
    /// </summary>
    public class TextBase
    {

        public TextBase()
        { }

        public TextBase(ICategories categories)
            : this()
        {
            _categories = categories;
        }


        public virtual void Clear()
        {
            // Clear drops the category reference and empties the source list; subclasses may
            // override it to reset more.
            _categories = null;
            _documents.Clear();
        }

        protected ICategories _categories;
        /// <summary>
        /// categories tree object
        /// </summary>
        /// 
        public virtual ICategories Categories
        {
            get
            {
                return _categories;
            }
        }

        protected List<ITextSource> _documents = new List<ITextSource>();
        /// <summary>
        /// document collection object
        /// </summary>
        public virtual IList<ITextSource> TextSources
        {
            get { return _documents; }
        }

        /// <summary>
        /// Returns a new list, so changing the result does not affect TextSources.
        /// </summary>
        public virtual IList<ITextSource> GetSources(ICategory category)
        {
            IList < ITextSource> result = new List<ITextSource>();
            foreach (ITextSource s in _documents)
            {
                // Null entries are skipped, and a source listed twice is returned once. A match
                // uses the Contains of the source's own Categories list, so whatever equality that
                // list applies decides the result.
                if (s != null && s.Categories.Contains(category) && !result.Contains(s))
                {
                    result.Add(s);
                }
            }
            return result;
        }
    }
}
