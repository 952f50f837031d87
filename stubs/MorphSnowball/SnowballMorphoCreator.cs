// Stand-in for the morphology plug-ins of the product (morph*.dll loaded by Ralrilor.Digest.MorphoLoader):
// stemmers (CanLemmatize = false) for English, German and Russian that hand on to the Snowball
// stemmers of Lucene.Net.Analysis.Common. Base forms are upper case, as NeutralMorph gives them.
using System;
using System.Collections.Generic;
using System.Globalization;
using Lucene.Net.Tartarus.Snowball;
using Lucene.Net.Tartarus.Snowball.Ext;
using Ralrilor.Digest;

namespace Caltetec.MorphSnowball
{
    /// <summary>
    /// Creates the Snowball engines of the plug-in
    /// </summary>
    public class SnowballMorphoCreator : MorphoEngineCreator
    {
        public override IEnumerable<AbstractMorphoEngine> CreateAllEngines()
        {
            return new AbstractMorphoEngine[]
            {
                new SnowballMorphoEngine("en", new EnglishStemmer()),
                new SnowballMorphoEngine("de", new GermanStemmer()),
                new SnowballMorphoEngine("ru", new RussianStemmer())
            };
        }
    }

    /// <summary>
    /// Stemmer of one language
    /// </summary>
    public class SnowballMorphoEngine : AbstractMorphoEngine
    {
        private readonly MorphoEngineOptions _options;
        private readonly SnowballProgram _stemmer;

        public SnowballMorphoEngine(string language, SnowballProgram stemmer)
        {
            _options = new MorphoEngineOptions(new AdvancedCultureInfo(language), false);
            _stemmer = stemmer;
        }

        public override MorphoEngineOptions Options { get { return _options; } }

        public override string GetBaseForm(string word)
        {
            if (String.IsNullOrEmpty(word))
                return "";

            lock (_stemmer)
            {
                _stemmer.SetCurrent(word.ToLower(_options.CultureInfo));
                _stemmer.Stem();
                return _stemmer.Current.ToUpper(_options.CultureInfo);
            }
        }
    }
}
