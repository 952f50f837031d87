/*
 * Fallback engine that cannot lemmatize and reduces each word to its invariant uppercase form.
 */
using System;

namespace Ralrilor.Digest
{
    /// <summary>
    /// Neutral morphological engine
    /// </summary>
    public class NeutralMorph : AbstractMorphoEngine
    {
        static MorphoEngineOptions options = new MorphoEngineOptions(InvariantCultureInfo.Instance, false);
        static string emptyResult = "";

        public override MorphoEngineOptions Options { get { return options; } }

        /// <summary>
        /// Options is static, so each new instance replaces the options that every instance
        /// reports.
        /// </summary>
        public NeutralMorph(MorphoEngineOptions opt)
        {
            options = opt;
        }

        public override string GetBaseForm(string word)
        {
            // Null or empty input gives an empty string.
            if (String.IsNullOrEmpty(word))
                return emptyResult;

            return word.ToUpperInvariant();
        }
    }
}
