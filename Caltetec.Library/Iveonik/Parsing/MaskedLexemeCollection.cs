/*
 * Same as LexemeCollection, but new stem indices pass through MultilingualStemIndexer.Convert with
 * the collection's language.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Iveonik.Parsing
{
    public class MaskedLexemeCollection :LexemeCollection
    {
        protected override int NextStemIndex
        {
            get
            {
                // Both Add overloads store new lexemes under this converted value, while Count
                // still returns the unconverted count.
                return MultilingualStemIndexer.Convert(base.NextStemIndex, this.Language);
            }
        }

        public MaskedLexemeCollection(CultureInfo language):base(language) { }
        public MaskedLexemeCollection(CultureInfo language, IEnumerable<string> stopWords)
            : base(language, stopWords) { }
        public MaskedLexemeCollection(CultureInfo language, IEnumerable<ILexeme> stopWords)
            : base(language, stopWords) { }

    }
}
