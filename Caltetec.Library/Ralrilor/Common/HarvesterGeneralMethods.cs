/*
 * Computes the natural-log inverse document frequency for each word index of a harvester: ln(total
 * documents / documents containing the word). Words with a document count of zero are left out,
 * and a harvester with no documents gives an empty result. The first overload also appends to the
 * caller's list every index whose value is zero or below.
 */
using System;
using System.Collections.Generic;

namespace Ralrilor.Common
{
    public static class HarvesterGeneralMethods
    {
        public static Dictionary<int, double> CalculateLogIdf(IHarvester harvester, IList<int> listZeroIndeces)
        {
            if (harvester == null)
                throw new ArgumentNullException("harvester");
            if (listZeroIndeces == null)
                throw new ArgumentNullException("listZeroIndeces");
            Dictionary<int, double> result = new Dictionary<int, double>();

            if (harvester != null && harvester.CountDocuments > 0)
            {
                double value;
                foreach (int key in harvester.Keys)
                {
                    if (harvester.GetCountDocuments(key) > 0)
                    {
                        // The cast to double prevents integer division. Example: 100 documents and
                        // a word found in 10 gives ln(10) ≈ 2.303.
                        value = Math.Log((double)harvester.CountDocuments / harvester.GetCountDocuments(key));
                        result.Add(key, value);

                        // A value of zero or below happens when the word's document count reaches
                        // the total: a word in every document gives ln(1) = 0. The caller's list
                        // is appended to, not cleared first.
                        if (value <= 0) listZeroIndeces.Add(key);
                    }
                }
            }
            return result;
        }

        public static Dictionary<int, double> CalculateLogIdf(IHarvester harvester)
        {
            if (harvester == null)
                throw new ArgumentNullException("harvester");

            // The capacity is presized to the number of word entries.
            Dictionary<int, double> result = new Dictionary<int, double>(harvester.Keys.Count);

            if (harvester != null && harvester.CountDocuments > 0)
            {
                double value;
                foreach (int key in harvester.Keys)
                {
                    if (harvester.GetCountDocuments(key) > 0)
                    {
                        value = Math.Log((double)harvester.CountDocuments / harvester.GetCountDocuments(key));
                        result.Add(key, value);
                    }
                }
            }
            return result;
        }
    }
}
