using System;
using System.Collections.Generic;

namespace Iveonik.Parsing
{
    public class LexemeTrimmer
    {
        /// <summary>
        /// Stems listed here are never trimmed at the ends and are not rejected as whole stop-word
        /// lexemes. A lexeme whose Word is a stop word is still rejected.
        /// </summary>
        public List<int> ConstStems = new List<int>();
        /// <summary>
        /// The method adds the lexeme object to the document object. If the lexeme is not null.
        /// </summary>
        /// <param name="document">Document object.</param>
        /// <param name="lexeme">Lexeme object added to the document object.</param>
        /// <param name="lexemeCount">Number of lexeme entries.</param>
        void AddToDocument(FinderResults document, ILexeme lexeme, int lexemeCount)
        {
            if (lexeme != null)
            {
                FinderResults.LexemeResult docEntry;
                if (document.Lexemes.TryGetValue(lexeme.StemIndex, out docEntry))
                {
                    // A stem reached from several phrases keeps its largest count, not the sum.
                    if (docEntry.Count < lexemeCount) { docEntry.Count = lexemeCount; }
                }
                else
                {
                    document.Lexemes.Add(lexeme.StemIndex, new FinderResults.LexemeResult(lexeme, lexemeCount));
                }
            }
        }
        public FinderResults Divide(FinderResults document
            , ILexemeCollection lexemeCollection
            , IList<ILexeme> dividers)
        {
            FinderResults result = new FinderResults();
            foreach (int idOfPhrase in document.Lexemes.Keys)
            {
                if (document.Lexemes[idOfPhrase].Word.CountParts == 1)
                {
                    ILexeme trimLexeme = this.Trim(document.Lexemes[idOfPhrase].Word, lexemeCollection);
                    if (trimLexeme != null)
                    {
                        this.AddToDocument(result, document.Lexemes[idOfPhrase].Word, document.Lexemes[idOfPhrase].Count);
                    }
                }
                else
                {
                    // AddToDocument skips any null pieces that DefineLexeme returns.
                    List<ILexeme> lexemeListResult = this.Divide(document.Lexemes[idOfPhrase].Word, lexemeCollection, dividers);
                    foreach (ILexeme lexeme in lexemeListResult)
                    {
                        this.AddToDocument(result, lexeme, document.Lexemes[idOfPhrase].Count);
                    }

                }
            }
            return result;
        }
        /// <summary>
        /// The method defines the lexeme object for divided phrase
        /// </summary>
        /// <param name="lexeme">Lexeme for analysis.</param>
        /// <param name="lexemeCollection">LexemeCollection</param>
        /// <returns>Lexeme object</returns>
        private ILexeme DefineLexeme(ILexeme lexeme, ILexemeCollection lexemeCollection)
        {
            if (lexeme != null)
            {
                if (lexeme.CountParts == 1)
                {
                    ILexeme trimmedLexeme = this.Trim(lexeme, lexemeCollection);
                    if (trimmedLexeme != null)
                    {
                        // A single part is returned as a plain Lexeme with the chain's word and
                        // that part's stem index. The cast holds because Divide passes only
                        // LexemeChain pieces.
                        return new Lexeme(lexeme.Word, ((LexemeChain)lexeme).AsList[0].StemIndex);
                    }
                }
                else if (lexeme.CountParts > 1)
                {
                    ILexeme trimmedLexeme = this.Trim(lexeme, lexemeCollection);
                    if (trimmedLexeme != null)
                    {
                        // The trimmed chain is added to the collection before its stem index is
                        // read for the copy.
                        lexemeCollection.Add(trimmedLexeme);
                        return new LexemeChain(trimmedLexeme.Parts, trimmedLexeme.StemIndex);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Method of dividing a lexeme at the list of dividers.
        /// </summary>
        /// <param name="source">Lexeme for analysis.</param>
        /// <param name="lexemeCollection">Lexeme collection for add new lexeme object.</param>
        /// <param name="dividers">List of dividing lexemes.</param>
        /// <returns>List of ILexeme objects</returns>
        public List<ILexeme> Divide(ILexeme source, ILexemeCollection lexemeCollection, IList<ILexeme> dividers)
        {
            List<ILexeme> result = new List<ILexeme>();
            // A source with fewer than two parts is returned unchanged and untrimmed.
            if (source.CountParts < 2)
            {
                result.Add(source);
                return result;
            }
            List<int> dividerIndexes = new List<int>();
            foreach (ILexeme lx in dividers)
                if (!dividerIndexes.Contains(lx.StemIndex)) { dividerIndexes.Add(lx.StemIndex); };
            ILexeme subLexeme = new LexemeChain();
            // Every divider becomes a piece of its own: the parts before it are flushed first,
            // then the divider alone. Example: A x B with divider x gives A, x and B, each passed
            // through DefineLexeme.
            foreach (Lexeme lx in source.Parts)
            {
                if (dividerIndexes.Contains(lx.StemIndex) && subLexeme.CountParts > 0)
                {
                    result.Add(this.DefineLexeme(subLexeme, lexemeCollection));
                    subLexeme = new LexemeChain();
                }
                ((LexemeChain)subLexeme).AddPart(lx);
                if (dividerIndexes.Contains(lx.StemIndex) && subLexeme.CountParts > 0)
                {
                    result.Add(this.DefineLexeme(subLexeme, lexemeCollection));
                    subLexeme = new LexemeChain();
                }
            }
            if (subLexeme.CountParts > 0)
            {
                result.Add(this.DefineLexeme(subLexeme, lexemeCollection));
            }
            if (result.Count > 0)
            {
                return result;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Trimming stop words from the ends of a ILexeme collection.
        /// </summary>
        /// <param name="source">Source collection of the ILexeme objects.</param>
        /// <param name="lexemeCollection">Lexeme collection of stop words.</param>
        /// <returns>Collection of the FinderResult objects.</returns>
        public ICollection<FinderResults> Trim(ICollection<FinderResults> source, ILexemeCollection lexemeCollection)
        {
            var result = new List<FinderResults>();
            foreach (FinderResults collocationResult in source)
            {
                result.Add(this.Trim(collocationResult, lexemeCollection));
            }
            return result;
        }
        /// <summary>
        /// Trimming stop words from the ends of a ILexeme collection.
        /// </summary>
        /// <param name="source">Source collection of the ILexeme objects.</param>
        /// <param name="lexemeCollection">Lexeme collection of stop words.</param>
        /// <returns>Collection of the FinderResult objects.</returns>
        public FinderResults Trim(FinderResults source, ILexemeCollection lexemeCollection)
        {
            FinderResults result = new FinderResults();
            result.Lexemes = new Dictionary<int, FinderResults.LexemeResult>();
            foreach (FinderResults.LexemeResult entry in source.Lexemes.Values)
            {
                ILexeme trimResult = this.Trim(entry.Word, lexemeCollection);
                if (trimResult != null)
                {
                    FinderResults.LexemeResult resultEntry = new FinderResults.LexemeResult(trimResult, entry.Count, entry.Weight);
                    // Results stay keyed by the untrimmed stem index, and count and weight are
                    // carried over.
                    result.Lexemes.Add(entry.Word.StemIndex, resultEntry);
                }
            }
            return result;
        }



        /// <summary>
        /// Trimming stop words from the ends of a ILexeme collection.
        /// </summary>
        /// <param name="source">Source collection of the ILexeme objects.</param>
        /// <param name="lexemeCollection">Lexeme collection of stop words.</param>
        /// <returns>Trimmed collection of the ILexeme object.</returns>
        public List<ILexeme> Trim(List<ILexeme> source, ILexemeCollection lexemeCollection)
        {
            var result = new List<ILexeme>();
            foreach (ILexeme lexeme in source)
            {
                ILexeme trimResult = this.Trim(lexeme, lexemeCollection);
                if (trimResult != null)
                {
                    result.Add(trimResult);
                }
            }
            return result;
        }
        /// <summary>
        /// Auxiliary function of trim of the lexeme at the left or right
        /// </summary>
        /// <param name="source">Cleaned lexeme</param>
        /// <param name="lexemeCollection">Dictionary of the stop words ILexemeCollection</param>
        /// <param name="borderIndex">The index of the first cleaned word</param>
        /// <param name="step">1 for left side and -1 for right</param>
        private void TrimSide(ILexeme source, ILexemeCollection lexemeCollection, int borderIndex, int step)
        {
            int position = borderIndex;
            List<Lexeme> trimmedParts = new List<Lexeme>();
            while (position < source.CountParts && position >= 0)
            {
                Lexeme lx = (Lexeme)((LexemeChain)source).AsList[position];
                // The scan stops at the first word that is not a stop word, and a constant stem
                // stops it at once.
                if (!lexemeCollection.IsInStopWords(lx) || this.ConstStems.Contains(source.StemIndex))
                {
                    break;
                }
                trimmedParts.Add(lx);
                position += step;
            }
            // Parts are removed only after the scan, so positions stay valid while it runs.
            // RemovePart is called on the source chain itself, so the caller's lexeme is changed.
            foreach (Lexeme stopWord in trimmedParts)
            {
                ((LexemeChain)source).RemovePart(stopWord);
            }
        }

        /// <summary>
        /// The method removes stop words from the ends of a collocation.
        /// </summary>
        /// <param name="source">ILexeme object for analysis.</param>
        /// <param name="lexemeCollection">Lexeme collection of stop words.</param>
        /// <returns>Processed ILexeme object</returns>
        public ILexeme Trim(ILexeme source, ILexemeCollection lexemeCollection)
        {
            if ((source == null) || (source.CountParts <= 0))
            {
                return null;
            }
            // A phrase whose text or lexeme is a stop word is dropped whole; only the lexeme test
            // honours ConstStems.
            if (lexemeCollection.IsInStopWords(source.Word)
                || (lexemeCollection.IsInStopWords(source) && !this.ConstStems.Contains(source.StemIndex)))
            {
                return null;
            }

            // Single-part lexemes are never trimmed, only accepted or rejected above.
            if (source.CountParts > 1)
            {
                this.TrimSide(source, lexemeCollection, 0, 1);
                // The right side uses the count left after the left trim. If every part was a stop
                // word, the left trim empties the chain, the right scan starts at -1 and does
                // nothing, and null is returned below.
                this.TrimSide(source, lexemeCollection, source.CountParts - 1, -1);
                if (source.CountParts == 0)
                {
                    return null;
                }
            }
            return source;
        }


    }
}
