/*
 * Combines per-language classifiers behind one classifier. A map from language to subclassifier
 * decides which one handles a text. Adding a subclassifier first builds a candidate map and merges
 * the category trees of all its classifiers. The map and merged tree are replaced only if that
 * merge succeeds, and the supported languages are then rebuilt from the map keys. Classificate
 * detects the text's language and passes the text, together with this object's progress
 * subscribers, to the matching subclassifier. Saving is not supported, and disposing disposes
 * every registered subclassifier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Ralrilor.Common;

namespace Ralrilor.Classifier
{
    /// <summary>
    /// Многоязычный классификатор. Каждый подклассификатор предназначен для отдельного языка.
    /// </summary>
    public class MultilingualClassifier : IClassifier, IDisposable
    {
        private ClassifierOptions _options;

        /// <summary>
        /// One classifier may be stored under several languages, and a later addition for a
        /// language replaces the earlier one.
        /// </summary>
        private Dictionary<CultureInfo, IClassifier> _classifierCollection = new Dictionary<CultureInfo, IClassifier>();
        /// <summary>
        /// Merged category tree of all registered subclassifiers; it stays null until an addition
        /// succeeds.
        /// </summary>
        private ICategories _categories;


        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="name">Имя для машинного обнаружения.</param>
        public MultilingualClassifier(string name)
        {
            _options = new ClassifierOptions(name);
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="options">Настройки классификатора.</param>
        public MultilingualClassifier(IClassifierOptions options) : this(options.Name)
        {
        }

        /// <summary>
        /// Добавляет подклассификатор для всех его поддерживаемых языков.
        /// </summary>
        /// <param name="classifier">Подклассификатор.</param>
        /// <returns>true, если подклассификатор добавлен и деревья классификаторов объединены в одно, иначе false.</returns>
        public bool AddSubClassifier(IClassifier classifier)
        {
            if (classifier == null)
            {
                return false;
            }
            // Changes go to a copy, so a failed tree merge leaves the current map untouched.
            Dictionary<CultureInfo, IClassifier> classifiers = new Dictionary<CultureInfo, IClassifier>(_classifierCollection);

            //добавляем классификатор для поддерживаемых языков
            bool addClassifier = false;
            // A classifier that supports no language adds nothing, and the method returns false.
            foreach (CultureInfo language in classifier.Options.SupportedLanguages)
            {
                classifiers[language] = classifier;
                addClassifier = true;
            }
            if (addClassifier)
            {
                // The trees of every registered classifier, not just the new one, are merged
                // again, so the result reflects the whole map.
                ICategories categories = MergeTrees(classifiers.Values);
                if (categories == null)
                {
                    addClassifier = false;
                }
                else
                {
                    _categories = categories;
                    _classifierCollection = classifiers;
                }
                // Runs even when the merge fails; the map is unchanged then, so the language list
                // only gets rebuilt from the same keys.
                UpdateLanguages();
            }
            return addClassifier;
        }

        private void UpdateLanguages()
        {
            _options.SupportedLanguages.Clear();
            foreach (CultureInfo ci in _classifierCollection.Keys)
            {
                _options.SupportedLanguages.Add(ci);
            }
        }

        /// <summary>
        /// Добавляет поддержку подклассификатором только одного указанного языка.
        /// </summary>
        /// <param name="language"></param>
        /// <param name="classifier"></param>
        /// <returns>true, если подклассификатор добавлен и деревья классификаторов объединены в одно, иначе false.</returns>
        public bool AddSubClassifier(CultureInfo language, IClassifier classifier)
        {
            if (classifier == null)
            {
                return false;
            }

            Dictionary<CultureInfo, IClassifier> classifiers = new Dictionary<CultureInfo, IClassifier>(_classifierCollection);
            // A language the classifier does not claim to support is refused, and the map stays
            // unchanged.
            if (classifier.Options.IsLanguageSupported(language))
            { //если классификатор поддерживает указанный язык, добавляем его поддержку
                classifiers[language] = classifier;
                ICategories categories = MergeTrees(classifiers.Values);
                if (categories != null)
                {
                    _classifierCollection = classifiers;
                    _categories = categories;
                    UpdateLanguages();
                    return true;
                }
            }
            return false;
        }

        private static ICategories MergeTrees(IEnumerable<IClassifier> collection)
        {
            ICategories result;
            if (collection == null)
            {
                return null;
            }
            // The accumulator starts at null and is combined with each classifier's tree in turn;
            // the first failed merge makes the whole result null.
            ICategories newCategories = null;
            foreach (IClassifier classifier in collection)
            {
                if (CategoryGeneral.MergeTrees(newCategories, classifier.Categories, out result))
                {
                    newCategories = result;
                }
                else
                {
                    return null;
                }
            }

            return newCategories;
        }

        /// <summary>
        /// Возвращает или задаёт подклассификатор для указанного языка.
        /// </summary>
        public IClassifier this[CultureInfo language]
        {
            get
            {
                IClassifier value = null;
                // An unregistered language yields null rather than an exception.
                _classifierCollection.TryGetValue(language, out value);
                return value;
            }
            set
            {
                // Setting the indexer throws when the classifier does not support the language or
                // its tree cannot be merged.
                if (!AddSubClassifier(language, value))
                {
                    throw new ArgumentException("Argument can't be added as a classifier for the given language.", "value");
                }
            }
        }

        public IClassifierOptions Options
        {
            get
            {
                return _options;
            }
        }

        public ICategories Categories
        {
            get
            {
                return _categories;
            }
        }

        /// <summary>
        /// Классифицирует указанный текст.
        /// </summary>
        /// <param name="text">Текст для классификации.</param>
        public ISingleProcessedData Classificate(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return new SingleProcessedData(ProblemType.EmptyText);
            }

            // The subclassifier is chosen by the language detected in the text; a language without
            // a subclassifier is reported as UnsupportedLanguage.
            CultureInfo textLanguage = TextLanguageDetector.GetLanguage(text);

            IClassifier classifier;
            _classifierCollection.TryGetValue(textLanguage, out classifier);

            if (classifier == null)
            {
                return new SingleProcessedData(ProblemType.UnsupportedLanguage);
            }

            // The subscribers of this object are attached only for this call. The finally block
            // detaches them even if classification throws, so they do not stay on a shared
            // subclassifier.
            classifier.ClassificateProgressEvent += this._eventClassificateProgress;
            ISingleProcessedData processedData;
            try
            {
                processedData = classifier.Classificate(text);
            }
            finally
            {
                classifier.ClassificateProgressEvent -= this._eventClassificateProgress;
            }

            return processedData;
        }

        private ProgressEventHandler _eventClassificateProgress;
        /// <summary>
        /// Событие хода классификации.
        /// </summary>
        public event ProgressEventHandler ClassificateProgressEvent
        {
            add
            {
                lock (this)
                {
                    _eventClassificateProgress += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _eventClassificateProgress -= value;
                }
            }
        }

        public void Save(Stream stream)
        {
            // Saving always throws; each subclassifier has to be saved on its own.
            throw new NotSupportedException("Saving a multilingual classifier is not supported.");
        }

        #region Реализация IDisposable
        public void Dispose()
        {
            foreach (IClassifier classifier in _classifierCollection.Values)
            {
                classifier.Dispose();
            }
        }
        #endregion
    }
}
