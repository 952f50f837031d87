using System.Collections.Generic;
using System.Globalization;
using Ralrilor.Digest;


namespace Iveonik.Hubble
{
    /// <summary>
    /// Read-only view whose state subclasses fill through the protected fields.
    /// </summary>
    public abstract class AbstractDocumentAgregator
    {
        /// <summary>
        /// The getter returns this live list, so callers that change it change the document's
        /// categories.
        /// </summary>
        protected List<string> _categories = new List<string>();

        protected string _sourceText;

        protected TextProcessingResult _document;

        protected MetaInformation _metaInformation;

        protected float _score;

        /// <summary>
        /// Defaults to the invariant culture. Culture is abstract, so each subclass decides whether
        /// to expose this field.
        /// </summary>
        protected CultureInfo _culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Categories of document.
        /// </summary>
        public List<string> Categories
        {
            get { return _categories; }
        }

        /// <summary>
        /// Source text of the document
        /// </summary>
        public string SourceText
        {
            get { return _sourceText; }
        }

        /// <summary>
        /// Lowlevel document.
        /// </summary>
        public TextProcessingResult Document
        {
            get { return _document; }
        }

        /// <summary>
        /// Meta. Used as TLDR.
        /// </summary>
        public MetaInformation MetaInformation
        {
            get { return _metaInformation; }
        }

        /// <summary>
        /// Score. From [0..1].
        /// </summary>
        public float Score
        {
            get { return _score; }
        }


        /// <summary>
        /// Culture of document.
        /// </summary>
        public abstract CultureInfo Culture { get; }
    }
}
