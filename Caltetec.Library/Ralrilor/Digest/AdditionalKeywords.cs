/*
 * Collects additional keyword matches in one dictionary per loaded morphology, then merges them by
 * lemma and adds each lemma that has matches to a document as a keyword entity. The constructor
 * takes the number of dictionaries from MorphoLoader.Instance.Count, so morphologies must be
 * loaded before construction. AddFoundEntries reads whatever Entries the dictionaries hold when it
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrilor.Digest
{
    internal class AdditionalKeywords
    {
        /// <summary>
        /// Holds one dictionary for each morphology; keys are compared ignoring case under the
        /// invariant culture.
        /// </summary>
        internal List<Dictionary<String, AdditionalKeyword>> Words = new List<Dictionary<string, AdditionalKeyword>>();

        internal AdditionalKeywords()
        {
                //здесь будем хранить словари по списком с каждой морфологии
            for (int i = MorphoLoader.Instance.Count, j = 0; j < i; j++)
                Words.Add(new Dictionary<string, AdditionalKeyword>(StringComparer.InvariantCultureIgnoreCase));
        }


        internal void AddFoundEntries(Document doc)
        {
            // Uses the default case-sensitive comparer, so lemmas from different morphologies that
            // differ only by case become separate entities.
            Dictionary<String, AdditionalKeyword> words = new Dictionary<string, AdditionalKeyword>();
            AdditionalKeyword word;
            foreach (Dictionary<String, AdditionalKeyword> dict in Words)
                foreach (AdditionalKeyword foundWord in dict.Values)
                    if (foundWord.Entries.Count > 0)
                    {
                        if (!words.TryGetValue(foundWord.Lemma, out word))
                        {
                            // The first dictionary that has entries for a lemma sets its weight;
                            // later dictionaries only add their entries.
                            word = new AdditionalKeyword(foundWord.Lemma, foundWord.Weight);
                            words.Add(word.Lemma, word);
                        }

                        word.Entries.AddRange(foundWord.Entries);
                    }

            int counter = 0;
            Entity entity;
            foreach (AdditionalKeyword keyword in words.Values)
            {
                // Keys are numbered addkw_0, addkw_1 and so on, counting only the lemmas that had
                // entries.
                entity = new Entity(EntityType.Keyword, doc, "addkw_" + counter, keyword.Lemma);

                entity.Entries.AddRange(keyword.Entries);

                doc.Entities.Add(entity.Key, entity);

                counter++;
            }
        }


        internal class AdditionalKeyword
        {
            internal String Lemma;
            internal float Weight = 1;
            internal List<Fragment> Entries = new List<Fragment>();

            internal AdditionalKeyword(String lemma, float weight)
            {
                Lemma = lemma;
                Weight = weight;
            }
        }
    }
}
