/*
 * Provides a trained classifier that can be saved to and loaded from a stream and that classifies
 * raw text. The stream layout is an 8-byte mark, then options, language statistics and the
 * category data, written by Save and read back in the same order by Load. The subclass supplies
 * the mark and reads the category data. Classificate parses the text, turns it into a document
 * vector and descends the category tree, picking subcategories level by level. Problems are
 * reported through the result's ProblemType, never as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralrilor.Common;

namespace Ralrilor.Classifier
{
    [Serializable()]
    public abstract class ExternalClassifier : IClassifier, IDisposable, IStreamSerializable
    {
        public class WrongMarkFormatException : System.Exception
        {
            public WrongMarkFormatException(string message) : base(message) { }
        }

        public class IncompatibilityException : System.Exception
        {
            public IncompatibilityException(string message) : base(message) { }
        }

        protected ClassifierOptions _options;
        protected ParseCollection _languageStatistics;
        protected IInternalClassifier _categories;

        /// <summary>
        /// Must be exactly 8 bytes: Load treats the first 5 as the classifier type and the last 3
        /// as the format version.
        /// </summary>
        protected abstract byte[] SaveMark
        { get; }
        protected abstract IInternalClassifier LoadCategories(Stream stream);

        protected ExternalClassifier()
        {
        }
        protected ExternalClassifier(IInternalClassifier categories, ParseCollection languageStatistics, ClassifierOptions options)
        {
            _categories = categories;
            _options = options;
            _languageStatistics = languageStatistics;
        }

        protected ExternalClassifier(Stream stream)
        {
            // Load is virtual, so an override in a derived class runs here, before that class's
            // own constructor body.
            Load(stream);
        }

        protected virtual void Load(Stream stream)
        {
            if (SaveMark.Length != 8)
            {
                throw new WrongMarkFormatException("Wrong mark format");
            }
            BinaryReader reader = new BinaryReader(stream);
            byte[] loadedMark = reader.ReadBytes(8);
            int i = 0;
            // The index i carries over between the two loops. A mismatch in bytes 0–4 means a
            // different classifier type, and a mismatch in bytes 5–7 means a different version.
            for (; i < 5; i++)
            {
                if (loadedMark[i] != SaveMark[i])
                {
                    throw new IncompatibilityException("Wrong classifier type.");
                }
            }
            for (; i < 8; i++)
            {
                if (loadedMark[i] != SaveMark[i])
                {
                    throw new IncompatibilityException("Incompatible classifier versions.");
                }
            }
            // The read order must match the write order in Save. LoadCategories must read the
            // format Save used: custom stream data if the categories implement
            // IStreamSerializable, otherwise BinaryFormatter output.
            _options = new ClassifierOptions(stream);
            _languageStatistics = new ParseCollection(stream);
            _categories = LoadCategories(stream);
        }

        protected virtual void FamilyClassification(IDictionary<int, double> document, ICategory root, SingleProcessedData processedData)
        {
            // Recurses into each subcategory that Classify selects, so the search only enters
            // branches chosen at the level above; all results collect in the same processedData.
            foreach (ICategory childCategory in _categories.Classify(document, root.Subcategories, processedData))
            {
                FamilyClassification(document, childCategory, processedData);
            }
        }

        protected virtual void CompleteClassification(IDictionary<int, double> document, SingleProcessedData processedData)
        {
            FamilyClassification(document, _categories.Root, processedData);
        }
        #region Реализация IClassifier
        public IClassifierOptions Options
        {
            get
            {
                return _options;
            }
        }
        public virtual ICategories Categories
        {
            get
            {
                return _categories;
            }
        }

        public virtual void Save(System.IO.Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(SaveMark);

            _options.Save(stream);
            _languageStatistics.Save(stream);

            // Custom stream serialisation is preferred, and BinaryFormatter is used only when the
            // categories lack it.
            if (_categories is IStreamSerializable)
            {
                (_categories as IStreamSerializable).Save(stream);
            }
            else
            {
                System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(stream, _categories);
            }
        }

        public virtual ISingleProcessedData Classificate(string text)
        {
            SingleProcessedData processedData = new SingleProcessedData();
            try
            {
                // An empty morphology collection means the classifier was never trained or was
                // loaded empty.
                if (_categories == null || _languageStatistics.MorphoCollection.Count < 1)
                {
                    throw new ProblemTypeException(ProblemType.NotInitialized);
                }
                if (String.IsNullOrEmpty(text))
                {
                    throw new ProblemTypeException(ProblemType.EmptyText);
                }

                IList<WordItem> words = Ralrilor.Common.Parser.Parse(text);

                TextHarvester textHarvester = _languageStatistics.MakeParseStatistics(words);

                if (textHarvester.Count > 0)
                {
                    // The text's harvester is turned into the internal classifier's document form,
                    // and classification then starts at the root.
                    CompleteClassification(_categories.MakeDocumentForClassification(textHarvester), processedData);
                }
                else
                {
                    throw new ProblemTypeException(ProblemType.EmptyText);
                }

            }
            catch (ProblemTypeException pte)
            {
                // Every failure, including unexpected exceptions, becomes a ProblemType on the
                // returned result, so callers need to check it instead of catching.
                processedData.ProblemType = pte.Problem;
            }
            catch (System.Exception)
            {
                processedData.ProblemType = ProblemType.OtherError;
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
        #endregion

        #region Реализация IDisposable
        public virtual void Dispose()
        {
        }
        #endregion
    }
}
