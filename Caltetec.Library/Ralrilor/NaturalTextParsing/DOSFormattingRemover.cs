/*
 * Text preprocessor that hands the whole input to TextUtilites.RemoveDOSFormatting.
 */
using Torvovio.Text;

namespace Ralrilor.NaturalTextParsing
{
	public sealed class DOSFormattingRemover : ITextPreprocessor
	{
		public string PreprocessText(string text)
		{
			return TextUtilites.RemoveDOSFormatting(text);
		}

	}
}
