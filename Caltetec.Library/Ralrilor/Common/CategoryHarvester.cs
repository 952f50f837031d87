/*
 * Sums per-word-index counts across harvesters: for each index it keeps the number of occurrences
 * and the number of documents, and it also keeps running totals of tokens and documents.
 * Add(IHarvester) folds another harvester's totals and all its entries into this one, summing
 * entries that share an index. Remove and Clear keep the token total in step with the dictionary.
 * Save writes the totals and then every entry in a fixed Int32 layout, and the Stream constructor
 * reads that layout back in the same order, so the two must change together.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Ralrilor.Common
{
    [Serializable]
    public class CategoryHarvester : IHarvester
    {
        #region Implementing IHarvester

        /// <summary>
        /// This is the sum of CountDocuments over every merged harvester, not the number of word
        /// entries; Count gives that.
        /// </summary>
        public int CountDocuments { get { return this._countDocuments; } }
        public int Count { get { return this._statistics.Count; } }
        public int CountTokens { get { return _countTokens; } }
        public int GetCountOccur(int indexWord)
        {
            // An unknown index gives 0 instead of throwing, so callers can query any index.
            if (this.ContainsKey(indexWord)) return this._statistics[indexWord].CountOccur;
            else return 0;
        }
        public int GetCountDocuments(int indexWord)
        {
            if (this.ContainsKey(indexWord)) return this._statistics[indexWord].CountDocuments;
            else return 0;
        }
        public bool Remove(int indexWord)
        {
            // The occurrence count is read before removal because afterwards the lookup returns 0.
            // Example: a word with 5 occurrences and a token total of 20 leaves 15; an absent
            // index returns false and the total is unchanged.
            int prevCount = this.GetCountOccur(indexWord);
            bool result = this._statistics.Remove(indexWord);
            if (result) this._countTokens -= prevCount;
            return result;
        }
        public bool ContainsKey(int indexWord) { return this._statistics.ContainsKey(indexWord); }
        public ICollection<int> Keys { get { return this._statistics.Keys; } }
        public void Clear()
        {
            // The entries and both totals are reset together so the totals never describe entries
            // that are gone.
            this._statistics.Clear();
            this._countTokens = 0;
            this._countDocuments = 0;
        }

        #endregion

        #region Содержит статистичискую информацию по словам

        private int _countTokens = 0, _countDocuments = 0;
        private Dictionary<int, StatisticsData> _statistics = new Dictionary<int, StatisticsData>();

        /// <summary>
        /// Merges one entry: an existing index gets both counts added in place, and a new index
        /// gets a fresh StatisticsData. The totals are not touched here; the public Add updates
        /// them itself.
        /// </summary>
        protected void Add(int indexWord, int countOccur, int countDocuments)
        {
            if (this.ContainsKey(indexWord))
            {
                this._statistics[indexWord].CountOccur += countOccur;
                this._statistics[indexWord].CountDocuments += countDocuments;
            }
            else this._statistics.Add(indexWord, new StatisticsData(countOccur, countDocuments));
        }
        /// <summary>
        /// Добавление информации из другого Harvester'a
        /// </summary>
        /// <param name="harvester"></param>
        public void Add(IHarvester harvester)
        {
            if (harvester == null) throw new ArgumentNullException("document");
            // Example: merging a harvester with 3 documents and 40 tokens into one with 10 and 200
            // gives 13 and 240, and a word with 4 occurrences in 2 documents that already stood at
            // 7 and 5 becomes 11 and 7.
            this._countDocuments += harvester.CountDocuments;
            this._countTokens += harvester.CountTokens;
            foreach (int indexWord in harvester.Keys)
                this.Add(indexWord, harvester.GetCountOccur(indexWord), harvester.GetCountDocuments(indexWord));
        }
        #endregion

        #region Конструкторы и методы сериализации и десериализации
        /// <summary>
        /// Создание harvester'a на основе потока с данными.
        /// </summary>
        /// <param name="stream">Входной поток, откуда считываем данные.</param>
        public CategoryHarvester(Stream stream)
        {
            // The layout is token total, document total, entry count, then key, document count and
            // occurrence count for each entry, all Int32. The document count comes before the
            // occurrence count, which is the reverse of the StatisticsData constructor's argument
            // order.
            BinaryReader reader = new BinaryReader(stream);
            this._countTokens = reader.ReadInt32();
            this._countDocuments = reader.ReadInt32();
			
            int count = reader.ReadInt32();
            // The capacity is presized from the stored entry count.
            this._statistics = new Dictionary<int, StatisticsData>(count);

            int key; StatisticsData data;
            for (int i = 0; i < count; i++)
            {
                key = reader.ReadInt32();
                int countDocuments = reader.ReadInt32();
                int countOccur = reader.ReadInt32();

                data = new StatisticsData(countOccur, countDocuments);
                // A key repeated in the stream makes Dictionary.Add throw ArgumentException.
                this._statistics.Add(key, data);
            }
        }
        /// <summary>
        /// Сохранение harvester'a в потоке.
        /// </summary>
        /// <param name="stream">Выходной поток, куда записываем данные harvester'a.</param>
        public void Save(Stream stream)
        {
            // The write order must match the Stream constructor field for field.
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(this._countTokens);
            writer.Write(this._countDocuments);

            writer.Write(this._statistics.Count);
            // Entries are written in dictionary enumeration order. That order carries no meaning,
            // because the reader rebuilds the dictionary by key.
            foreach (KeyValuePair<int, StatisticsData> pair in this._statistics)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value.CountDocuments);
                writer.Write(pair.Value.CountOccur);
            }
        }
        /// <summary>
        /// Starts with an empty dictionary and zero totals from the field initializers.
        /// </summary>
        public CategoryHarvester()
        {
        }
        #endregion

        [Serializable]
        protected class StatisticsData
        {
            /// <summary>
            /// These are public mutable fields on a class, so the protected Add can increment them
            /// in place through the dictionary lookup.
            /// </summary>
            public int CountOccur, CountDocuments;
            public StatisticsData() { }
            public StatisticsData(int countOccur, int countDocuments)
            {
                this.CountOccur = countOccur;
                this.CountDocuments = countDocuments;
            }
        }
    }
}
