using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Iveonik.Parsing
{
    /// <summary>
    /// Represent a collection of the found words and stopwords.
    /// </summary>
    public interface ILexemeCollection
    {
        /// <summary>
        /// Gets words language.
        /// </summary>
        CultureInfo Language { get; }
        /// <summary>
        /// Gets all words and word parts in the collection.
        /// </summary>
        IEnumerable<ILexeme> Lexemes { get; }
        /// <summary>
        /// Gets count of all word and word parts in the collection.
        /// </summary>
        int Count { get; }
        /// <summary>
        /// Gets a word by its stem index.
        /// </summary>
        ILexeme this[int stemIndex] { get; }

        /// <summary>
        /// Adds a new word to collection.
        /// </summary>
        /// <param name="word">Word to be added.</param>
        /// <returns>Stem index.</returns>
        int Add(string word);
        /// <summary>
        /// Adds a new word to collection.
        /// </summary>
        /// <param name="lexeme">Lexeme to be added.</param>
        void Add(ILexeme lexeme);
        /// <summary>
        /// Adds a new words to collection.
        /// </summary>
        /// <param name="lexemes">Words to be added.</param>
        void AddRange(IEnumerable<ILexeme> lexemes);
        /// <summary>
        /// Gets stem index of a given word in collection.
        /// </summary>
        /// <param name="word">Word to be found.</param>
        /// <returns>Stem index or -1 if the given word was not found.</returns>
        int GetStemIndex(string word);
        /// <summary>
        /// Gets a lexeme by its stem index.
        /// </summary>
        /// <param name="stemIndex">Stem index.</param>
        /// <returns>Found lexeme or null.</returns>
        ILexeme GetWord(int stemIndex);


        /// <summary>
        /// Gets or sets words not needed for indexing (i.e. office, numbers).
        /// </summary>
        IEnumerable<ILexeme> StopWords { get; }
        /// <summary>
        /// Adds new stopword to collection.
        /// </summary>
        /// <param name="word">Stop-word that shouldn't be indexed.</param>
        /// <returns>Stem index.</returns>
        int AddStopWord(string word);
        /// <summary>
        /// Adds new stopword to collection.
        /// </summary>
        /// <param name="stemIndex">Word stem index that shouldn't be indexed.</param>
        void AddStopWord(int stemIndex);
        /// <summary>
        /// Adds new stopwords to collection.
        /// </summary>
        /// <param name="words">Stop-words that shouldn't be indexed.</param>
        void AddStopWords(IEnumerable<string> words);
        /// <summary>
        /// Adds new stopword to collection.
        /// </summary>
        /// <param name="lexeme">Stop-word that shouldn't be indexed.</param>
        void AddStopWord(ILexeme lexeme);
        /// <summary>
        /// Adds new stopwords to collection.
        /// </summary>
        /// <param name="lexemes">Stop-words that shouldn't be indexed.</param>
        void AddStopWords(IEnumerable<ILexeme> lexemes);
        /// <summary>
        /// Checks whether the given word contains in collection.
        /// </summary>
        /// <param name="stemIndex">Word stem index.</param>
        /// <returns>True if the word is in collection.</returns>
        bool IsInStopWords(int stemIndex);
        /// <summary>
        /// Checks whether the given word is in collection.
        /// </summary>
        /// <param name="word">Word to be found.</param>
        /// <returns>True if the word is in collection.</returns>
        bool IsInStopWords(string word);
        /// <summary>
        /// Checks whether the given word is in collection.
        /// </summary>
        /// <param name="lexeme">Word to be found.</param>
        /// <returns>True if the word is in collection.</returns>
        bool IsInStopWords(ILexeme lexeme);

        /// <summary>
        /// Writes the collection to the given stream.
        /// </summary>
        void Save(Stream stream);
    }
}
