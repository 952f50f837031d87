using System;

namespace Ralrilor.Digest
{
    /// <summary>
    /// Base class of morphological engines (stemmers and lemmatizers)
    /// </summary>
    public abstract class AbstractMorphoEngine
    {
        /// <summary>
        /// Language and kind of engine
        /// </summary>
        public abstract MorphoEngineOptions Options { get; }

        /// <summary>
        /// Returns base form of word
        /// </summary>
        public abstract string GetBaseForm(string word);

        /// <summary>
        /// Returns all base forms of word; engine with one form per word returns it alone
        /// </summary>
        public virtual string[] GetBaseForms(string word)
        {
            // Callers can always iterate GetBaseForms; an engine with one form per word need not
            // override it.
            return new string[] { GetBaseForm(word) };
        }
    }
}
