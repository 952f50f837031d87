/*
 * Adds a negative side to PositiveHarvester. AddNegative adds each word's relative frequency
 * (occurrences over that harvester's token count) into a dictionary of its own and adds to a
 * separate document count. It leaves the positive entries and the token total untouched. Only sums
 * and a document count are kept for the negative side. Save, inherited from the base class, writes
 * only the positive data.
 */
using System;
using System.Collections.Generic;

namespace Ralrilor.Common
{
    [Serializable]
    public class PositiveNegativeHarvester : PositiveHarvester
    {
        #region Содержит статистичискую информацию по словам

        private int _countDocumentsNegative;
        public int CountDocumentsNegative { get { return this._countDocumentsNegative; } }

        private Dictionary<int, double> _statisticsNegative = new Dictionary<int, double>();

        public void AddNegative(IHarvester harvester)
        {
            if (harvester == null) throw new ArgumentNullException("document");

            double countTokens = harvester.CountTokens;
            // A harvester with no tokens is skipped, document count included.
            if (countTokens > 0)
            {
                this._countDocumentsNegative += harvester.CountDocuments;
                
                double normed;
                foreach (int indexWord in harvester.Keys)
                {
                    // Example: 3 occurrences in a 60-token harvester add 0.05 to the word's
                    // negative sum.
                    normed = harvester.GetCountOccur(indexWord) / countTokens;
                    if (this._statisticsNegative.ContainsKey(indexWord)) this._statisticsNegative[indexWord] += normed;
                    else this._statisticsNegative.Add(indexWord, normed);
                }
            }
        }

        public double GetNegative(int indexWord)
        {
            if (!this._statisticsNegative.ContainsKey(indexWord)) return 0;
            else return this._statisticsNegative[indexWord];
        }

        #endregion
    }
}
