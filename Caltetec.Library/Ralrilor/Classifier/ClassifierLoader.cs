/*
 * Loads the text classifier once, on first access to Instance, and exposes it through static
 * properties. Load appends morphology data, creates the PrTF-IDF classifier and loads language
 * detection data, and it reads the three path fields only then. The static constructor points all
 * paths to a "Morph" folder beside the entry assembly, and SetRoot can redirect them. Call SetRoot
 * before the first access, because later changes are never read.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Ralrilor.Common;
using Ralrilor.Digest;

namespace Ralrilor.Classifier
{
    /// <summary>
    /// Inits Probabilistic TF-IDF classifiers 
    /// </summary>
    public class ClassifierLoader
    {
        #region Properties

        /// <summary>
        /// Common IClassifier interface of classifier 
        /// </summary>
        public static IClassifier Classifier
        {
            // Reading this property forces the one-time load, so it can throw whatever Load
            // throws.
            get { return Instance._classifier; }
        }

        /// <summary>
        /// Languages, which are supported by classifier
        /// </summary>
        public static ICollection<CultureInfo> Languages
        {
            // Gives null, instead of throwing, when the classifier field is null.
            get { return Instance._classifier != null ? Instance._classifier.Options.SupportedLanguages : null; }
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Instance has already stored the new object before it calls this method, so the Instance
        /// reads here get that object instead of constructing it again.
        /// </summary>
        private static void Load()
        {
            if (Instance._isLoaded)
                return;

            // _isLoaded is set only after all three loads return, so a failure part way leaves it
            // false.
            MorphoLoader.Instance.AppendFrom(PathToMorphology);
                       
            Instance._classifier = PrTFIDFClassifierCreator.Instance.Create(PathToClassifiers);
            TextLanguageDetector.LoadHolders(PathToLangdetectionData);
            Instance._isLoaded = true;
        }
        #endregion
        //----------------------------------------------

        #region Fields

        private bool _isLoaded = false;

        private static ClassifierLoader _instance = null;

        private IClassifier _classifier;

        public static string PathToMorphology = "";
        public static string PathToClassifiers = "";
        public static string PathToLangdetectionData = "";

        #endregion

        #region Initialize
        static ClassifierLoader()
        {
            // path to executable files, e.g. bin/debug 
            string path = new Uri((Assembly.GetEntryAssembly() ?? typeof(ClassifierLoader).Assembly).CodeBase).LocalPath;
            string dir = Path.GetDirectoryName(path);
            SetRoot(dir);
        }

        /// <summary>
        /// The classifier and language detection paths share the morphology folder.
        /// </summary>
        public static void SetRoot(string rootPath)
        {
            PathToMorphology = Path.Combine(rootPath, "Morph");
            PathToClassifiers = PathToMorphology;
            PathToLangdetectionData = PathToMorphology;
        }
        #endregion

        public static ClassifierLoader Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ClassifierLoader();
                    try
                    {
                        Load();
                    }
                    catch
                    {
                        // Resetting the instance lets the next access to Instance retry the whole
                        // load, and the plain throw keeps the original stack trace.
                        _instance = null;
                        throw;
                    }
                }
                return _instance;
            }
        }
    
        protected ClassifierLoader()
        { }

        protected static IClassifier Create(Stream stream)
        {
            IFormatter formatter = new BinaryFormatter();
            return (IClassifier)formatter.Deserialize(stream);
        }
    }
}
