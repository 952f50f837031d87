/*
 * Sorts lexemes by ascending StemIndex, so lower dictionary indices come first.
 */
using System.Collections.Generic;

namespace Iveonik.Parsing
{
    public class LexemeAscComparer :IComparer<ILexeme>
    {
        public int Compare(ILexeme x, ILexeme y)
        {
            return x.StemIndex - y.StemIndex;
        }
    }
}
