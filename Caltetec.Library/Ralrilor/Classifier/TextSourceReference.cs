/*
 * A delegating ITextSource that forwards every member to a source object required at construction;
 * subclasses reach that object through the protected field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ralrilor.Classifier;

namespace Ralrilor.Classifier
{
    /// <summary>
    /// Contains ITextSource member
    /// </summary>
    public class TextSourceReference: ITextSource
    {
        public TextSourceReference(ITextSource textSource)
        {
            // Null is rejected here, so the forwarding members assume a source is present.
            if (textSource == null)
            {
                throw new ArgumentNullException("textSource");
            }
            _textSource = textSource;
        }

        #region ITextSource Members

        public IList<ICategory> Categories
        {
            get
            {
                return _textSource.Categories;
            }
        }

        public string Name
        {
            get
            {
                return _textSource.Name;
            }
        }

        public string Text
        {
            get
            {
                return _textSource.Text;
            }
        }

        public CultureInfo MainLanguage
        {
            get { return _textSource.MainLanguage; }
        }

        #endregion

        /// <summary>
        /// Referenced text document's object
        /// </summary>
       protected  ITextSource _textSource;
       /// <summary>
       /// Source TextSource object
       /// </summary>
       public ITextSource TextSource
       {
           // Equals is not overridden here, so two references to the same source compare by
           // reference and are not equal.
           get { return _textSource; }
       }
    }
}
