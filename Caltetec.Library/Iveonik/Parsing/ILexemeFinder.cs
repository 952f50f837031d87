using System.Collections.Generic;
using System.Globalization;

namespace Iveonik.Parsing
{
    /// <summary>
    /// Represent a lexeme finder.
    /// </summary>
    public interface ILexemeFinder
    {
        /// <summary>
        /// Gets finder options.
        /// </summary>
        FinderOptions Options { get; }
        /// <summary>
        /// Gets finder language.
        /// </summary>
        CultureInfo Language { get; }
        /// <summary>
        /// Gets words collection.
        /// </summary>
        ILexemeCollection LexemeCollection { get; }
        /// <summary>
        /// Parses and analyzes the given document.
        /// </summary>
        /// <param name="document">Document to be analyzed.</param>
        /// <returns>Analysis results.</returns>
        FinderResults Parse(ParsedDocument document);
        /// <summary>
        /// Parses and analyzes the given documents.
        /// </summary>
        /// <param name="documents">Documents to be analyzed.</param>
        /// <returns>Analysis results.</returns>
        FinderResults Parse(ICollection<ParsedDocument> documents);
    }
}
