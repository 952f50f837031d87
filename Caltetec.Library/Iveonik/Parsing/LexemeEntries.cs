using System;
using System.Collections.Generic;

namespace Iveonik.Parsing
{
    #region LexemeEntries

    /// <summary>
    /// The class of entries of a lexeme in text.
    /// </summary>
    public class LexemeEntries
    {
        #region Entry
        public class Entry
        {
            public int Start;
            public int Length;
            /// <summary>
            /// Конечная позиция - Начальная позиция + Дбл.
            /// </summary>
            public int End
            {
                get
                {
                    return this.Start + this.Length;
                }
                // Setting End keeps Start and recomputes Length, so Start 5 with End 9 gives
                // Length 4.
                set { this.Length = value - this.Start; }
            }
            /// <summary>
            /// Constructor of Entry object.
            /// </summary>
            public Entry():this(0,0) { }
            /// <summary>
            /// Constructor of Entry object.
            /// </summary>
            public Entry(int start, int length)
            {
                this.Start = start;
                this.Length = length;
            }
            /// <summary>
            /// Constructor of Entry object.
            /// </summary>
            /// <param name="source">Source Entry object.</param>
            public Entry(Entry source)
            {
                this.Start = source.Start;
                this.Length = source.Length;
            }
            public override bool Equals(object obj)
            {
                if ((obj is Entry)
                    && ((Entry)obj).Start == Start
                    && ((Entry)obj).Length == Length)
                {
                    return true;
                }
                return false;
            }
            public override int GetHashCode()
            {
                // Equal entries give equal hashes, because Equals compares only Start and Length.
                // Example: Start 5 and Length 2 give 5 ^ 131072 = 131077.
                return Start ^ (Length << 16);
            }
        }

        #endregion
        #region DocEntry
        public class DocEntry : Entry
        {
            public int DocIndex = -1;
            /// <summary>
            /// Constructor of new DocEntry object.
            /// </summary>
            public DocEntry() : base() { }
            /// <summary>
            /// Constructor of new DocEntry object.
            /// </summary>
            /// <param name="start">Entry Start position.</param>
            /// <param name="length">Entry Length.</param>
            /// <param name="docIndex">Document Index in collection.</param>
            public DocEntry(int start, int length, int docIndex) : base(start, length)
            {
                DocIndex = docIndex;
            }
            /// <summary>
            /// Constructor of new DocEntry object.
            /// </summary>
            /// <param name="source">Source DocEntry object.</param>
            public DocEntry(DocEntry source) : base(source)
            {
                DocIndex = source.DocIndex;
            }
            public override bool Equals(object obj)
            {
                if ((obj is DocEntry)
                    && ((DocEntry)obj).Start == Start
                    && ((DocEntry)obj).Length == Length
                    && ((DocEntry)obj).DocIndex == DocIndex)
                {
                    return true;
                }
                return false;
            }
            public override int GetHashCode()
            {
                // DocIndex is left out of the hash, so equal spans in different documents share a
                // hash code while Equals still tells them apart.
                return base.GetHashCode();
            }
            public static DocEntry ConcatEntries(DocEntry e1, DocEntry e2)
            {
                if (e1 == null || e2 == null)
                {
                    // A missing side yields null. Entries from different documents yield a default
                    // entry with Start 0, Length 0 and DocIndex -1.
                    return null;
                }
                DocEntry e = new DocEntry();
                if (e1.DocIndex == e2.DocIndex)
                {
                    e.Start = Math.Min(e1.Start, e2.Start);
                    // The result runs from the earlier start to the later end and covers any gap
                    // between the two. Example: (2,3) and (10,4) give Start 2 and Length 14 - 2 =
                    // 12.
                    e.Length = Math.Max(e1.Start + e1.Length, e2.Start + e2.Length) - e.Start;
                    e.DocIndex = e1.DocIndex;
                    return e;
                }
                return e;
            }
        }

        #endregion
        /// <summary>
        /// Lexeme stem index
        /// </summary>
        public int StemIndex = -1;
        /// <summary>
        /// Entries of lexeme
        /// </summary>
        public List<Entry> Entries = new List<Entry>();
        /// <summary>
        /// Constructor of new LexemeEntries.
        /// </summary>
        /// <param name="stemIndex">Entry stem index.</param>
        public LexemeEntries(int stemIndex)
        {
            this.StemIndex = stemIndex;
        }
        /// <summary>
        /// Constructor of new LexemeEntries.
        /// </summary>
        /// <param name="stemIndex">Entry stem index.</param>
        /// <param name="entries">Entry positions.</param>
        public LexemeEntries(int stemIndex, List<Entry> entries)
            : this(stemIndex)
        {
            foreach (Entry entry in entries)
            {
                // Each entry is copied, so later changes to the caller's entries do not reach this
                // object. A null list throws.
                this.Entries.Add(new Entry(entry));
            }
        }
        /// <summary>
        /// Constructor of new LexemeEntries.
        /// </summary>
        /// <param name="stemIndex">Entry stem index.</param>
        /// <param name="entry">Entry position.</param>
        public LexemeEntries(int stemIndex, Entry entry)
            : this(stemIndex)
        {
            this.Entries.Add(new Entry(entry));
        }
        /// <summary>
        /// The method is union all entries into one.
        /// </summary>
        /// <param name="entries">List of object Entries.</param>
        /// <returns>Single entry object.</returns>
        public static Entry ConcatEntries(List<Entry> entries)
        {
            if (entries == null || entries.Count == 0) { return null; }
            int length = 0;
            foreach (Entry e in entries) { length += e.Length; }
            // The combined length adds one character for each gap between consecutive entries, so
            // the result is exact only when entries are in text order and each is separated from
            // the next by exactly one character. Example: (0,3) and (4,5) give 3 + 5 + 1 = 9, so
            // the result is (0,9).
            length += (entries.Count - 1);
            return new Entry(entries[0].Start, length);
        }
        /// <summary>
        /// The method is union all DocEntrys into one.
        /// </summary>
        /// <param name="entries">List of object DocEntries.</param>
        /// <returns>Single entry object.</returns>
        public static DocEntry ConcatEntries(List<DocEntry> entries)
        {
            if (entries == null || entries.Count == 0) { return null; }
            int length = 0;
            // DocIndex is taken from the first entry only; the other entries are assumed to belong
            // to the same document.
            int docIndex = entries[0].DocIndex;
            foreach (DocEntry e in entries) { length += e.Length; }
            length += (entries.Count - 1);
            return new DocEntry(entries[0].Start, length, docIndex);
        }
   }
    #endregion
}
