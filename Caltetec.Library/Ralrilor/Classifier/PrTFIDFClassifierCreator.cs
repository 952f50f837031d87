/*
 * A lazily created single instance that makes a PrTF-IDF teacher for a given learning language and
 * rebuilds a saved PrTF-IDF classifier from a stream. ClassifierLoader reaches it through
 * Instance.
 */
using System.Globalization;
using System.IO;
using Ralrilor.Common;

namespace Ralrilor.Classifier
{
    public class PrTFIDFClassifierCreator : MultilingualClassifierCreator, IClassifierCreator 
    {
        #region Singletone

        protected PrTFIDFClassifierCreator()
            : base("PrTFIDF classifier.")
        {
        }

        private static PrTFIDFClassifierCreator _instance;
        public static PrTFIDFClassifierCreator Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PrTFIDFClassifierCreator();
                }
                return _instance;
            }
        }
        #endregion

        #region IClassifierCreator implementation
 
        /// <summary>
        /// Each call returns a new, independent teacher.
        /// </summary>
        public override IClassifierTeacher CreateTeacher(CultureInfo learnLanguage)
        {
            return new PrTFIDFClassifierTeacher(learnLanguage);
        }    
  
        /// <summary>
        /// The stream must contain data written by a PrTF-IDF classifier, because it is read as
        /// one.
        /// </summary>
        public override IClassifier Create(Stream stream)
        {
             return new PrTFIDFClassifier(stream);
        }
        #endregion
    }
}
