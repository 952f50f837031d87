using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ralrilor.Digest
{
    /// <summary>
    /// Represents information about language
    /// </summary>
    public class LanguageInfo
    {
        /// <summary>
        /// Language of this instance
        /// </summary>
        public readonly CultureInfo Language;
        
        /// <summary>
        /// Stop words for language
        /// </summary>
        public StopWordsTable StopWordsTable 
        { 
            get { return _StopWordsTable; }
            internal set { _StopWordsTable = value; }
        }

        /// <summary>
        /// Frequency table for language
        /// </summary>
        public FrequencyTable FrequencyTable
        {
            get { return _FrequencyTable; }
            internal set { _FrequencyTable = value; }
        }

        /// <summary>
        /// Morphological engines for language
        /// </summary>
        public readonly List<AbstractMorphoEngine> MorphoEngines = new List<AbstractMorphoEngine>();

        /// <summary>
        /// Both tables start empty, so the properties return an object unless internal code assigns
        /// null.
        /// </summary>
        private StopWordsTable _StopWordsTable = new StopWordsTable();
        private FrequencyTable _FrequencyTable = new FrequencyTable();

        /// <summary>
        /// Initialize instance of language info
        /// </summary>
        /// <param name="language">Language ID</param>
        public LanguageInfo(CultureInfo language)
        {
            Language = language;
            // Only these initial empty tables get the language. Tables assigned later through the
            // internal setters keep their own Language.
            FrequencyTable.Language = StopWordsTable.Language = language;
        }

        /// <summary>
        /// Initialize instance of language info
        /// </summary>
        /// <param name="language">Language ID</param>
        /// <param name="ame">List of morphological engines</param>
        public LanguageInfo(CultureInfo language, IEnumerable<AbstractMorphoEngine> ame)
            : this(language)
        {
            // The == operator compares CultureInfo references, so an equal culture held in another
            // instance is rejected. Engines that were already added stay added when a later one
            // throws.
            foreach (var aMorphoEngine in ame)
                if (aMorphoEngine.Options.CultureInfo == language)
                    MorphoEngines.Add(aMorphoEngine);
                else 
                    throw new ArgumentException("Can not add morphological engine to list with different language ID");
        }

        /// <summary>
        /// Initialize instance of language info
        /// </summary>
        /// <param name="ame">Morphological engine</param>
        public LanguageInfo(AbstractMorphoEngine ame)
        {
            // This constructor does not chain to the first one, so both tables keep the invariant
            // culture rather than the engine's.
            Language = ame.Options.CultureInfo;
            MorphoEngines.Add(ame);
        }
    }
}
