/*
 * Keeps one process-wide list of LanguageInfo entries, with a neutral entry at index 0, plus
 * lookups that map a culture or a two-letter name to its entry and to a preferred engine.
 * AppendFrom finds plugin assemblies in a folder, creates their creator classes and adds the
 * engines each one produces. Engines of one culture are merged into one entry. After each batch,
 * frequency and stop-word tables are loaded from the same folder and the lookups are rebuilt.
 * Unknown cultures or names resolve to the neutral entry or the neutral engine.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Globalization;

namespace Ralrilor.Digest
{
    /// <summary>
    /// Class for morphological engines management
    /// </summary>
    public class MorphoLoader
    {
        /// <summary>
        /// The constructor adds the neutral entry first, so it always sits at this index and serves
        /// as the fallback for lookups.
        /// </summary>
        public const int NeutralIndex = 0;

        public int Count { get { return _Infos.Count; } }
        public LanguageInfo this[int index] { get { return _Infos[index]; } }
        public LanguageInfo this[CultureInfo lang] { get { return this[IndexOfLang(lang)]; } }
        /// <summary>
        /// Returns the culture's preferred engine as chosen in UpdateHashs, or the neutral engine
        /// when the culture has none.
        /// </summary>
        public AbstractMorphoEngine GetBetterFor(CultureInfo lang)
        {
            AbstractMorphoEngine result;
            if (_EnginesHash.TryGetValue(lang, out result))
                return result;
            return _NeutralMorph;
        }
        /// <summary>
        /// Returns the first engine for the culture that cannot lemmatize, or the neutral engine
        /// when there is none.
        /// </summary>
        public AbstractMorphoEngine GetBetterStemmerFor(CultureInfo lang)
        {
            AbstractMorphoEngine result;
            if (_StemEnginesHash.TryGetValue(lang, out result))
                return result;
            return _NeutralMorph;
        }

        /// <summary>
        /// Unknown cultures map to the neutral index, so this[CultureInfo] returns the neutral
        /// entry instead of throwing.
        /// </summary>
        public int IndexOfLang(CultureInfo lang)
        {
            int result;
            if (_IndexesHash.TryGetValue(lang, out result))
                return result;
            return NeutralIndex;
        }

        /// <summary>
        /// Rebuilds every lookup from _Infos in list order. Among the engines of one culture, the
        /// first one that can lemmatize wins in _EnginesHash; if none can, the first one seen wins.
        /// The first non-lemmatizing engine goes into _StemEnginesHash. Example: engines [A stems,
        /// B lemmatizes, C lemmatizes] make A the stemmer and B the preferred engine.
        /// </summary>
        private void UpdateHashs()
        {
            _EnginesHash.Clear();
            _StemEnginesHash.Clear();
            _IndexesHash.Clear();
            _ShortNamesHash.Clear();

            for (int i = 0; i < this.Count; i++)
            {
                foreach (var morpho in _Infos[i].MorphoEngines)
                {
                    if (!morpho.Options.CanLemmatize && !_StemEnginesHash.ContainsKey(morpho.Options.CultureInfo))
                        _StemEnginesHash.Add(morpho.Options.CultureInfo, morpho);

                    AbstractMorphoEngine old;
                    if (!_EnginesHash.TryGetValue(morpho.Options.CultureInfo, out old))
                    {
                        old = morpho;
                        _EnginesHash.Add(old.Options.CultureInfo, old);
                    }

                    // Here old is the current entry, so a lemmatizer replaces only a
                    // non-lemmatizing engine, and any later lemmatizers are passed over.
                    if (morpho.Options.CanLemmatize && !old.Options.CanLemmatize)
                        _EnginesHash[old.Options.CultureInfo] = morpho;
                }
                _IndexesHash.Add(_Infos[i].Language, i);
                // Add throws if two entries share a two-letter name after uppercasing, such as two
                // regional cultures of one language.
                _ShortNamesHash.Add(NormalizeName(_Infos[i].Language.TwoLetterISOLanguageName), _Infos[i]);
            }
        }

        private static string NormalizeName(string shortName)
        {
            return shortName.ToUpper(InvariantCultureInfo.Instance); // make uppercase, for example, 'rU'
        }

        /// <summary>
        /// Lookup by two-letter name ignores case because of NormalizeName, and an unknown name
        /// returns the neutral entry.
        /// </summary>
        public LanguageInfo this[string shortName]
        {
            get
            {
                LanguageInfo result;
                if (!_ShortNamesHash.TryGetValue(NormalizeName(shortName), out result))
                    result = _Infos[NeutralIndex];//normally it shouldn't happen
                return result;
            }
        }

        private List<LanguageInfo> _Infos = new List<LanguageInfo>();
        private Dictionary<CultureInfo, AbstractMorphoEngine> _EnginesHash = new Dictionary<CultureInfo, AbstractMorphoEngine>();
        private Dictionary<CultureInfo, AbstractMorphoEngine> _StemEnginesHash = new Dictionary<CultureInfo, AbstractMorphoEngine>();
        private Dictionary<CultureInfo, int> _IndexesHash = new Dictionary<CultureInfo, int>();
        private Dictionary<string, LanguageInfo> _ShortNamesHash = new Dictionary<string, LanguageInfo>();
        private AbstractMorphoEngine _NeutralMorph = new NeutralMorph(new MorphoEngineOptions(InvariantCultureInfo.Instance, false));
        
		/// <summary>
		/// The constructor is private, so Instance is the only source of an object, and the list
		/// starts with just the neutral entry.
		/// </summary>
		private MorphoLoader()
		{
            _Infos.Add(new LanguageInfo(_NeutralMorph));
        }

        private static MorphoLoader _Instance = null;
        public static MorphoLoader Instance
        {
            get
            {
                if (_Instance == null)
                    _Instance = new MorphoLoader();

                return _Instance;
            }
        }

        /// <summary>
        /// Keeps one entry per culture: an engine joins the entry whose Language equals its
        /// culture, or starts a new one. This keeps the Add calls in UpdateHashs from meeting a
        /// duplicate culture.
        /// </summary>
        private void AppendEngine(AbstractMorphoEngine ame)
        {
            CultureInfo language = ame.Options.CultureInfo;

            foreach (LanguageInfo li in _Infos)
                if (li.Language.Equals(language))
                {
                    li.MorphoEngines.Add(ame);
                    return;
                }

            _Infos.Add(new LanguageInfo(ame));
        }

        /// <summary>
        /// Runs over every entry, not only new ones, so a later batch can replace tables loaded
        /// earlier if its folder holds files for that language. Files named only by their extension
        /// load into the neutral entry last, overriding anything the loop gave it.
        /// </summary>
        private void TryLoadTables(string path)
        {
            string file;
            foreach (var li in _Infos)
            {
                file = Path.Combine(path, LanguagesUtilites.LanguageToXmlString(li.Language) + ".wft");
                if (File.Exists(file))
                    li.FrequencyTable = new FrequencyTable(file);

                file = Path.Combine(path, LanguagesUtilites.LanguageToXmlString(li.Language) + ".swt");
                if (File.Exists(file))
                    li.StopWordsTable = StopWordsTable.FromFile(file);
            }

            file = Path.Combine(path, ".wft");
            if (File.Exists(file))
                _Infos[NeutralIndex].FrequencyTable = new FrequencyTable(file);

            file = Path.Combine(path, ".swt");
            if (File.Exists(file))
                _Infos[NeutralIndex].StopWordsTable = StopWordsTable.FromFile(file);

        }

        /// <summary>
        /// Engines are added first so that new languages get their tables, and the hashes are
        /// rebuilt last so they include the new entries.
        /// </summary>
        private void AppendEngines(IEnumerable<AbstractMorphoEngine> ames, string path)
        {
            foreach (AbstractMorphoEngine ame in ames)
                AppendEngine(ame);

            TryLoadTables(path);

            UpdateHashs();
        }

        /// <summary>
        /// Load plugins from folder
        /// </summary>
        /// <param name="path">Path to folder with plugins</param>
        public void AppendFrom(string path)
        {
            // plugin's own dependencies lie beside it
            AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
            {
                // Resolves a requested assembly by its simple name plus .dll in the plugin folder;
                // returning null leaves it unresolved by this handler.
                string file = Path.Combine(path, new AssemblyName(args.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFile(file) : null;
            };
            // The finder returns file paths boxed as objects, and the foreach casts each one back
            // to string.
            List<object> plugins = PluginFinder.GetPlugins(path);
            foreach (string plugin in plugins)
            {
                LoadPlugin(plugin, path);
            }
        }

        private void LoadPlugin(string filename, string path)
        {
            try
            {
                Assembly assembly = Assembly.LoadFile(filename);
                MorphoEngineCreator mec;
                foreach (Type type in assembly.GetTypes())
                {
                    // Only classes whose direct base type has the full name in
                    // PluginFinder.BaseType are created, and each needs a public parameterless
                    // constructor. Every such class adds its engines as a separate batch.
                    if (type.IsClass && PluginFinder.BaseType.Equals(type.BaseType.FullName))
                    {
                        mec = (MorphoEngineCreator)Activator.CreateInstance(type);
                        FillEngines(mec, path);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception that carries only the original
                // message.
                throw new Exception(ex.Message);
            }
        }

        private void FillEngines(MorphoEngineCreator mec, string path)
        {
            AppendEngines(mec.CreateAllEngines(), path);
        }
    }
}
