using System;
using System.Collections.Generic;

namespace Ralrilor.Classifier
{
	/// <summary>
	/// Source for a document.
	/// </summary>
	public class TextSource : ITextSource
	{
		/// <summary>
		/// Name of a document
		/// </summary>
		protected string _name;
		/// <summary>
		/// Categories of a document.
		/// </summary>
		protected List<ICategory> _categories = new List<ICategory>();
		/// <summary>
		/// Main language of a document text.
		/// </summary>
		protected System.Globalization.CultureInfo _mainLanguage;
		/// <summary>
		/// Callback to load a document text.
		/// </summary>
		protected LoadTextSource _loadText;
		/// <summary>
		/// Constructor with 3 parameters.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="mainLanguage">Main language.</param>
		/// <param name="delegateLoadText">Callback to load document text.</param>
		public TextSource(string name, System.Globalization.CultureInfo mainLanguage, LoadTextSource delegateLoadText)
		{
			// Name is the identity used by Equals and GetHashCode. A null name makes both throw.
			this._name = name;
			this._mainLanguage = mainLanguage;
			this._loadText = delegateLoadText;
		}
		/// <summary>
		/// Constructor with 2 parameters.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="delegateLoadText">Callback to load document text.</param>
		public TextSource(string name, LoadTextSource delegateLoadText) : this(name, null, delegateLoadText){}
		#region ITextSource Members
		/// <summary>
		/// Gets category list of a document.
		/// </summary>
		public IList<ICategory> Categories { get { return _categories; } }
		/// <summary>
		/// Gets name of a document.
		/// </summary>
		public string Name { get { return _name; } }
		/// <summary>
		/// Gets text of a document.
		/// </summary>
		public virtual string Text 
		{ 
			get 
			{ 
				// Not cached: each read invokes the callback again.
				return LoadText();
			} 
		}
		/// <summary>
		/// Gets or sets main language of a document.
		/// </summary>
		public System.Globalization.CultureInfo MainLanguage { 
			get { return _mainLanguage; }
			set {
				_mainLanguage = value;
			}
		}
		#endregion // TextSource Members

		/// <summary>
		/// System method override.
		/// </summary>
		/// <param name="obj">Another object.</param>
		/// <returns>True if is equal.</returns>
		public override bool Equals(object obj)
		{
			// Requires an exact type match, so a TextSource and a TextSourceLoadOnCreate with the
			// same name are unequal.
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}
			// Identity is the name only; categories, language and text are ignored. The string
			// comparison is ordinal and case-sensitive.
			return this.Name.Equals((obj as TextSource).Name);
		}
		/// <summary>
		/// System method override.
		/// </summary>
		/// <returns>hash code.</returns>
		public override int GetHashCode()
		{
			// Must stay consistent with Equals, which uses only Name.
			return this.Name.GetHashCode();
		}

		/// <summary>
		/// Invokes callback to load document text.
		/// </summary>
		/// <returns>text of a document or null if a callback is not set.</returns>
		public virtual string LoadText()
		{
            // Without a callback the text is null.
            if (_loadText != null)
            {
                return _loadText(this);
            }
            else
            {
                return null;
            }
		}
	}
	/// <summary>
	/// Document source which caching its text on creating.
	/// </summary>
	public class TextSourceLoadOnCreate : TextSource 
	{
		/// <summary>
		/// Document text.
		/// </summary>
		protected string _text;
		/// <summary>
		/// Constructor with 3 parameters.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="mainLanguage">Main language.</param>
		/// <param name="delegateLoadText">Callback to load document text.</param>
		public TextSourceLoadOnCreate(string name, System.Globalization.CultureInfo mainLanguage, LoadTextSource delegateLoadText)
			: base(name, mainLanguage, delegateLoadText)
		{
			// Loads eagerly. The callback receives this object before the constructor finishes,
			// and an exception from it fails construction.
			_text = LoadText();
		}
		/// <summary>
		/// Constructor with 2 parameter
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="delegateLoadText">Callback to load document text.</param>
		public TextSourceLoadOnCreate(string name, LoadTextSource delegateLoadText): base(name, delegateLoadText)
		{
			_text = LoadText();
		}
		/// <summary>
		/// Constructor with 3 parameters.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="text">Document text.</param>
		/// <param name="mainLanguage">Main language.</param>
		/// <param name="delegateLoadText">Callback to load document text.</param>
		public TextSourceLoadOnCreate(string name, string text, System.Globalization.CultureInfo mainLanguage, LoadTextSource delegateLoadText)
			: base(name, mainLanguage, delegateLoadText)
		{
			// The given text is used as is. The callback is consulted later only if this text is
			// null.
			_text = text;
		}
		/// <summary>
		/// Constructor with 3 parameters without callback.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="text">Document text.</param>
		/// <param name="mainLanguage">Main language.</param>
		public TextSourceLoadOnCreate(string name, string text, System.Globalization.CultureInfo mainLanguage)
			: this(name, text, mainLanguage, null) {}
		/// <summary>
		/// Constructor with 2 parameters without callback and main language.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="text">Document text.</param>
		public TextSourceLoadOnCreate(string name, string text) : this(name, text, null, null){}

		/// <summary>
		/// Gets document text.
		/// </summary>
		public override string Text {
			get { 
				// A null text triggers a load that is cached. If the callback returns null, the
				// load repeats on the next read.
				if (_text == null)
				{
					_text = LoadText();
				}
				return _text;
			} 
		}
	}
}
