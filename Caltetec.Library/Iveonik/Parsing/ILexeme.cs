using System.Collections.Generic;

namespace Iveonik.Parsing
{
    /// <summary>
    /// Represent a single word.
    /// </summary>
    public interface ILexeme
    {
        /// <summary>
        /// Word stem index or -1 if it does not exist.
        /// </summary>
        int StemIndex { get; set; }
        /// <summary>
        /// String value of the word.
        /// </summary>
        string Word { get; }
        
        /// <summary>
        /// Gets count of word parts.
        /// </summary>
        int CountParts { get; }

        /// <summary>
        /// Word parts (empty if word has only one part).
        /// </summary>
        IEnumerable<ILexeme> Parts { get; }
    }
}
