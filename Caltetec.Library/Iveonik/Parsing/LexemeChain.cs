using System.Collections.Generic;
using System.Text;

namespace Iveonik.Parsing
{
    /// <summary>
    /// The class of lexeme chains with phrases containing two and more words.
    /// </summary>
    public class LexemeChain : ILexeme
    {
        #region Fields
        /// <summary>
        /// The lexeme word stem index.
        /// </summary>
        private int _stemIndex;
        /// <summary>
        /// List of lexeme parts.
        /// </summary>
        private List<ILexeme> _parts;
        #endregion
        #region Properties
        /// <summary>
        /// Stem index of lexeme.
        /// </summary>
        public int StemIndex
        {
            get
            {
                return this._stemIndex;
            }
            set
            {
                this._stemIndex = value;
            }
        }
        /// <summary>
        /// List of lexeme parts.
        /// </summary>
        public IEnumerable<ILexeme> Parts
        {
            // Both Parts and AsList return the internal list itself, so any change made through it
            // alters this chain.
            get { return this._parts; }
        }
        /// <summary>
        /// List of lexeme parts as List of ILexeme.
        /// </summary>
        public List<ILexeme> AsList
        {
            get { return this._parts; }
        }
        /// <summary>
        /// Check if LexemeChain contains ILexeme with stemindex
        /// </summary>
        /// <param name="stemIndex">StemIndex of ILexeme</param>
        /// <returns></returns>
        public bool Contains(int stemIndex)
        {
            if (this._parts != null)
            {
                // Parts are matched by StemIndex alone, not by word.
                foreach (ILexeme lexeme in this._parts)
                    if (lexeme.StemIndex == stemIndex) return true;
            }
            return false;
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor of Lexeme Chain.
        /// </summary>
        /// <param name="stemIndex"></param>
        public LexemeChain(int stemIndex)
        {
            // -1 marks a chain with no stem index yet. LexemeCollection.Add(ILexeme) assigns one
            // to any lexeme whose StemIndex is below 0.
            this._stemIndex = stemIndex;
            this._parts = new List<ILexeme>();
        }
        /// <summary>
        /// Constructor of Lexeme Chain.
        /// </summary>
        public LexemeChain()
            : this(-1) 
        {
        }
        /// <summary>
        /// Constructor of Lexeme Chain.
        /// </summary>
        /// <param name="parts"></param>
        public LexemeChain(IEnumerable<ILexeme> parts)
            : this(parts, -1) 
        { 
        }
        /// <summary>
        /// Constructor of Lexeme Chain.
        /// </summary>
        /// <param name="parts"></param>
        public LexemeChain(IEnumerable<ILexeme> parts, int stemIndex)
        {
            // The sequence is copied into a new list, so later changes to the source collection do
            // not reach the chain. The part objects themselves are shared. A null sequence throws
            // ArgumentNullException.
            this._parts = new List<ILexeme>(parts);
            this._stemIndex = stemIndex;
        }
        /// <summary>
        /// Constructor of Lexeme Chain.
        /// </summary>
        /// <param name="source"></param>
        public LexemeChain(LexemeChain source)
        {
            // Shallow copy: a new list holding the same part objects, so setting a part's
            // StemIndex shows in both chains.
            this._parts = new List<ILexeme>();
            foreach (ILexeme lx in source.Parts)
            {
                this._parts.Add(lx);
            }
            this._stemIndex = source._stemIndex;
        }
        /// <summary>
        /// Constructor of Lexeme Chain.
        /// </summary>
        /// <param name="parts"></param>
        public LexemeChain(IEnumerable<string> parts)
            : this(-1)
        {
            foreach (string word in parts)
            {
                this._parts.Add(new Lexeme(word));
            }
        }
        #endregion


        /// <summary>
        /// Part words are joined by single spaces: "new" and "york" give "new york". No parts give
        /// an empty string. LexemeCollection counts chains under this text.
        /// </summary>
        public string Word
        {
            get
            {
                StringBuilder result = new StringBuilder();
                foreach (ILexeme lx in this._parts)
                {
                    if (result.Length > 0) { result.Append(' '); }
                    result.Append(lx.Word);
                }
                return result.ToString();
            }
        }
        /// <summary>
        /// Count of phrase part's.
        /// </summary>
        public int CountParts
        {
            get {
                if (this._parts != null) { return this._parts.Count; }
                return 0;
            }
        }
        /// <summary>
        /// The method add phrase part.
        /// </summary>
        /// <param name="word">Added word.</param>
        public void AddPart(string word)
        {
            this._parts.Add(new Lexeme(word));
        }
        /// <summary>
        /// The method add phrase part.
        /// </summary>
        /// <param name="part">Added word.</param>
        public void AddPart(Lexeme part)
        {
            // The part is not checked, and neither its StemIndex nor the chain's is changed.
            this._parts.Add(part);
        }
        /// <summary>
        /// The method remove phrase part.
        /// </summary>
        /// <param name="part">Removed word.</param>
        public void RemovePart(Lexeme part)
        {
            // Removes only the first matching part. Nothing happens when none matches.
            this._parts.Remove(part);
        }
        public override string ToString()
        {
            return this.Word;
        }
    }
}
