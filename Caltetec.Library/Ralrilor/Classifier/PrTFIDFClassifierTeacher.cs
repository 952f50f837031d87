/*
 * Fixes the PrTF-IDF tuning values and, on Clear, supplies an empty PrTF-IDF category store.
 * GetClassifier then wraps the learned state into a PrTFIDFClassifier.
 */
using System.Globalization;
using Ralrilor.Common;

namespace Ralrilor.Classifier
{
    class PrTFIDFClassifierTeacher : VirtualClassifierTeacher
    {
        #region Constructors

        //---------------------------------------		
        public PrTFIDFClassifierTeacher(CultureInfo learnLanguage)
            : base(learnLanguage, "PrTFIDF classifier")
        {
            // These assignments run after the base constructor, so they replace any values it set.
            LevelToDigNotMutual = 3;
            RareCoefficient = 0.04;
            CutoffNotMutual = 0.0000000005;
        }
        #endregion

        protected override IClassifier GetClassifier()
        {
            return new PrTFIDFClassifier(_categories, _languageStatistics, _options, _nativeRoot);
        }

        protected override void Clear()
        {
            base.Clear();
            // This is assigned after base.Clear, so the teacher always ends with a new, unlearned
            // PrTF-IDF store.
            _categories = new PrTFIDFInternalClassifier();

        }
    }
}
