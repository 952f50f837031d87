using System.Collections.Generic;
using Ralrilor;
namespace Ralrilor.Common
{
    /// <summary>
    /// Interface of harvester - dictionary that maps
    /// each word index to its frequency statistics
    /// </summary>
    public interface IHarvester
    {
        /// <summary>
        /// Returns count of documents
        /// </summary>
        int CountDocuments { get; }

        /// <summary>
        /// Return the count of keywords
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Return the count of tokens
        /// </summary>
        int CountTokens { get; }

        /// <summary>
        /// Returns keyword occurrence in documents
        /// </summary>
        /// <param name="indexWord">Word to test index</param>
        /// <returns>Keyword occurrence in documents</returns>
        int GetCountOccur(int indexWord);

        /// <summary>
        /// Returns count of documents with specified keyword
        /// </summary>
        /// <param name="indexWord">Word to test index</param>
        /// <returns>Document count with keyword</returns>
        int GetCountDocuments(int indexWord);

        /// <summary>
        /// Removes keyword from list
        /// </summary>
        /// <param name="indexWord">Word to remove index</param>
        /// <returns></returns>
        bool Remove(int indexWord);

        /// <summary>
        /// Determines whether the list contains specific keyword
        /// </summary>
        /// <param name="indexWord">Word to locate index</param>
        /// <returns></returns>
        bool ContainsKey(int indexWord);

        /// <summary>
        /// Returns collection of keyword indeces
        /// </summary>
        ICollection<int> Keys { get; }
        
        /// <summary>
        /// Clears collection
        /// </summary>
		void Clear();

    }
}
