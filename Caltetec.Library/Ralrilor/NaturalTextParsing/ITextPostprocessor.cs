namespace Ralrilor.NaturalTextParsing {
	/// <summary>
	/// Implements interface for text postprocessors, which
	/// modify parsing results.
	/// </summary>
	public interface ITextPostprocessor {
		/// <summary>
		/// Postprocesses results of parsing. New parsing results
		/// must be created dynamically by calling 
		/// AddDivider and AddComment methods of TextDivider class.
		/// </summary>
		/// <param name="textDivider">Result of natural language text parsing.</param>
		void PostprocessText(TextDivider textDivider);
	}
}
