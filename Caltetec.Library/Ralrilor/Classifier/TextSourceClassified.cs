/*
 * Wraps a text source together with classifier-specific ProcessedData. The ITextSource members
 * pass through to the wrapped source and return null when none was given. Equality and hashing
 * depend only on the wrapped source, so two wrappers around the same source are equal whatever
 * their ProcessedData holds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ralrilor.Classifier;

namespace Ralrilor.Classifier
{
    /// <summary>
    /// Text document with classification data
    /// </summary>
    public class TextSourceClassified : ITextSource
    {
        public TextSourceClassified(ITextSource textSource)
        {
            _textSource = textSource;
        }

        #region ITextSource Members

        public IList<ICategory> Categories
        {
            get { return _textSource == null ? null : _textSource.Categories; }
        }

        public string Name
        {
            get { return _textSource == null ? null : _textSource.Name; }
        }

        public string Text
        {
            get { return _textSource == null ? null : _textSource.Text; }
        }

        public CultureInfo MainLanguage
        {
            get { return _textSource == null ? null : _textSource.MainLanguage; }
        }

        #endregion

        ITextSource _textSource;

        /// <summary>
        /// Source ITextSource member
        /// </summary>
        public ITextSource Source
        {
            get
            {
                return _textSource;
            }
        }

        /// <summary>
        /// Collection of data depends from classifier algorithme
        /// </summary>
        public ISingleProcessedData ProcessedData;


        public override bool Equals(object obj)
        {
            // The exact runtime type must match, so an instance of a subclass never equals a plain
            // TextSourceClassified.
            if ((obj == null) || (this.GetType() != obj.GetType()))
                return false;

            // A wrapper with a null source equals nothing, not even itself.
            if ((Source == null) || ((obj as TextSourceClassified).Source == null))
                return false;

            return Source.Equals((obj as TextSourceClassified).Source);
        }

        public override int GetHashCode()
        {
            // A null source hashes to 0; otherwise the source's own hash is used, which keeps
            // hashing consistent with Equals.
            return Source == null ? 0 : Source.GetHashCode();
        }
    }
}
