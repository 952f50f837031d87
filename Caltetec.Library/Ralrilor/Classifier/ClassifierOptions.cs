using System;
using System.Collections.Generic;

namespace Ralrilor.Classifier {
	/// <summary>
	/// Options of a Classifier.
	/// </summary>
	[Serializable]
	public class ClassifierOptions : IClassifierOptions, IStreamSerializable
	{
		/// <summary>
		/// Supported languages.
		/// </summary>
		private List<System.Globalization.CultureInfo> _supportedLanguages = 
			new List<System.Globalization.CultureInfo>();
		/// <summary>
		/// Name of a classifier.
		/// </summary>
		private string _name = "";

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ClassifierOptions(){
		}
		/// <summary>
		/// Constructor with parameter.
		/// </summary>
		/// <param name="name">Name of a classifier.</param>
		public ClassifierOptions(string name)
		{
			this._name = name;
		}
		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="supportedLanguages">Supported languages.</param>
		/// <param name="name">Name.</param>
		public ClassifierOptions(string name, IEnumerable<System.Globalization.CultureInfo> supportedLanguages)
		{
			// The caller's sequence is copied, so later changes to it do not affect these options.
			// A null sequence throws ArgumentNullException.
			this._supportedLanguages = new List<System.Globalization.CultureInfo>(supportedLanguages);
			this._name = name;
		}
		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="supportedLanguage">Supported language.</param>
		/// <param name="name">Name.</param>
		public ClassifierOptions(string name, System.Globalization.CultureInfo supportedLanguage)
		{
			this._supportedLanguages = new List<System.Globalization.CultureInfo>(1);
			this._supportedLanguages.Add(supportedLanguage);
			this._name = name;
		}

		#region IClassifierOptions Members
		/// <summary>
		/// Gets supported languages.
		/// </summary>
		public IList<System.Globalization.CultureInfo> SupportedLanguages { get { return _supportedLanguages; } }
		/// <summary>
		/// Gets name of a classifier.
		/// </summary>
		public string Name { get { return _name; } }
		#endregion // IClassifierOptions Members
		/// <summary>
		/// Determines if a language is supported by a classifier.
		/// </summary>
		/// <param name="language">Language to check.</param>
		/// <returns>True if the language is supported.</returns>
		public bool IsLanguageSupported(System.Globalization.CultureInfo language)
		{
			// A null language counts as unsupported and does not throw.
			if (language == null)
			{
				return false;
			}
			foreach (System.Globalization.CultureInfo item in _supportedLanguages)
			{
				// Cultures match by their Name string with exact, case-sensitive equality. Two
				// separate CultureInfo instances for "en-US" match, but "en" does not match
				// "en-US".
				if (item.Name == language.Name)
				{
					return true;
				}
			}
			return false;
		}
		#region IStreamSerializable Members

		/// <summary>
		/// Restores data of classifier options from a stream.
		/// </summary>
		/// <param name="stream">Stream to restore from.</param>
		public ClassifierOptions(System.IO.Stream stream)
		{
			System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
			// The read order must match Save: the name, then the count, then one culture name per
			// entry.
			_name = reader.ReadString();
			// A count of zero or less leaves the language list empty.
			int size = reader.ReadInt32();
			for (int i = 0; i < size; i++)
			{
				string strLanguage = reader.ReadString();
				// An unknown culture name makes the CultureInfo constructor throw, so the options
				// are never built.
				_supportedLanguages.Add(new System.Globalization.CultureInfo(strLanguage));
			}
		}
		/// <summary>
		/// Saves data of classifier options to the stream.
		/// </summary>
		/// <param name="stream">Stream to save to.</param>
		public void Save(System.IO.Stream stream)
		{
			// The writer is not disposed, because that would close the caller's stream.
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
			writer.Write(_name);
			// The count is written before the names so the stream constructor knows how many
			// strings to read.
			writer.Write(_supportedLanguages.Count);
			foreach (System.Globalization.CultureInfo language in _supportedLanguages)
			{
				writer.Write(language.Name);
			}
		}

		#endregion // IStreamSerializable Members
	}
}
