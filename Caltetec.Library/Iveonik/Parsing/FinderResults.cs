using System.Collections.Generic;

namespace Iveonik.Parsing
{
    /// <summary>
    /// Class contains results of search.
    /// </summary>
    public class FinderResults
    {
        /// <summary>
        /// One search hit: the lexeme, its number of occurrences, and a weight that is 0 unless
        /// given.
        /// </summary>
        public class LexemeResult
        {
            /// <summary>
            /// Lexeme index as result of analysis.
            /// </summary>
            public ILexeme Word;
            /// <summary>
            /// Number of occurrences of the lexeme index.
            /// </summary>
            public int Count;
            /// <summary>
            /// Lexeme weight, default is 0.
            /// </summary>
            public double Weight;

            /// <summary>
            /// ресультат для слова с количеством вхождений
            /// </summary>
            /// <param name="word"></param>
            /// <param name="count"></param>
            public LexemeResult(ILexeme word, int count)
                : this(word, count, 0f)
            { 
            }
            /// <summary>
            /// ресультат для слова с количеством вхождений и весом
            /// </summary>
            /// <param name="word"></param>
            /// <param name="count"></param>
            /// <param name="weight"></param>
            public LexemeResult(ILexeme word, int count, double weight)
            {
                this.Word = word;
                this.Count = count;
                this.Weight = weight;
            }

            public class WeightDescComparer : IComparer<LexemeResult>
            {
                #region IComparer<LexemeResult> Members

                /// <summary>
                /// Orders by Weight, largest first. For x at 0.2 and y at 0.5 the difference is 0.3
                /// and the result is 1, so x sorts after y. Because the test is "!(difference &gt;=
                /// 0)", a NaN difference also returns -1. Null arguments throw
                /// NullReferenceException.
                /// </summary>
                public int Compare(LexemeResult x, LexemeResult y)
                {
                    double difference = y.Weight - x.Weight;
                    if (!(difference >= 0)) { return -1; }
                    return difference==0?0:1;
                }
                #endregion
            }
        }
        /// <summary>
        /// Collection of the word entries: "word" - "word count".
        /// </summary>
        public Dictionary<int, LexemeResult> Lexemes = new Dictionary<int, LexemeResult>();
    }
}
