using System;
using System.Globalization;

namespace Ralrilor.Digest
{
    /// <summary>
    /// Options of morphological engine: its language and its kind
    /// </summary>
    public class MorphoEngineOptions
    {
        private readonly CultureInfo _CultureInfo;
        private readonly bool _CanLemmatize;

        /// <summary>
        /// Language of engine
        /// </summary>
        public CultureInfo CultureInfo { get { return _CultureInfo; } }

        /// <summary>
        /// True for lemmatizer (dictionary base forms), false for stemmer
        /// </summary>
        public bool CanLemmatize { get { return _CanLemmatize; } }

        /// <summary>
        /// MorphoLoader files the engine under this culture and, per language, prefers an engine
        /// with canLemmatize true over a stemmer.
        /// </summary>
        public MorphoEngineOptions(CultureInfo cultureInfo, bool canLemmatize)
        {
            _CultureInfo = cultureInfo;
            _CanLemmatize = canLemmatize;
        }
    }
}
