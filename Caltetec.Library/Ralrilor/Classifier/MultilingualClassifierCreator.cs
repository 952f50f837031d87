/*
 * Loads per-language classifiers from a folder into one multilingual classifier: for each language
 * the language detector supports it opens a file named by the two-letter ISO code plus
 * ".tclassifier" (for example "en.tclassifier"), builds the classifier with the subclass's stream
 * factory and registers it for that language. A missing file is skipped, and a missing folder
 * throws.
 */
using System.IO;
using System.Globalization;

namespace Ralrilor.Classifier
{
    public abstract class MultilingualClassifierCreator : IClassifierCreator
    {
        public static string ClassifierExtension = ".tclassifier";

        public abstract IClassifierTeacher CreateTeacher(CultureInfo learnLanguage);

        public abstract IClassifier Create(Stream stream);

        protected MultilingualClassifierCreator(string name)
        {
            // The supported languages are the morphology languages of the language detector, and
            // they set which file names Create looks for.
            _options = new ClassifierOptions(name, Common.TextLanguageDetector.GetMorphologyLanguages());
        }

        private ClassifierOptions _options;

        public IClassifierOptions Options
        {
            get { return _options; }
        }

        public virtual IClassifier Create(string folderClassifiers)
        {
            MultilingualClassifier mcl = new MultilingualClassifier(_options);
            if (Directory.Exists(folderClassifiers))
            {
                string fileName;
                foreach (CultureInfo ci in _options.SupportedLanguages)
                {
                    fileName = Path.Combine(folderClassifiers, ci.TwoLetterISOLanguageName + ClassifierExtension);
                    if (File.Exists(fileName))
                    {
                        using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // The indexer throws if the loaded classifier does not support this
                            // language or its tree cannot be merged. The file is opened read-only
                            // and shared for reading, and it is closed after loading.
                            mcl[ci] = this.Create(fileStream);
                        }
                    }
                }
            }
            else
            {
                // A missing folder is an error, while a folder with no matching files returns a
                // classifier with no subclassifiers.
                throw new DirectoryNotFoundException("Could not find directory " + folderClassifiers);
            }

            return mcl;
        }
    }
}
