namespace Ralrilor.NaturalTextParsing {
	/// <summary>
	/// Interface for text preprocessors, which transform
	/// text before parsing.
	/// </summary>
	public interface ITextPreprocessor {
		/// <summary>
		/// Preprocesses text before parsing.
		/// </summary>
		/// <param name="text">Text to process.</param>
		/// <returns>Processed text.</returns>
		string PreprocessText(string text);
	}
}
