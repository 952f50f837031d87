/*
 * Connects the PrTF-IDF internal classifier to the general external classifier base.
 * LoadCategories rebuilds the category tree from a stream as a PrTFIDFInternalClassifier, and
 * SaveMark supplies the header bytes used when the classifier is saved.
 */
using System.IO;
using System.Text;

using Ralrilor.Common;

namespace Ralrilor.Classifier
{
    /// <summary>
    /// Probabilistic TF-IDF classifier
    /// </summary>
    public class PrTFIDFClassifier : ExternalVirtualClassifier
    {
        /// <summary>
        /// Takes exactly the first eight ASCII characters of the constant.
        /// </summary>
        private byte[] _mark = Encoding.ASCII.GetBytes("PRTFI001".ToCharArray(), 0, 8);

        internal PrTFIDFClassifier()
        {
        }

        #region Constructors

        internal PrTFIDFClassifier(IInternalClassifier categories, ParseCollection languageStatistics, ClassifierOptions options, ICategory nativeRoot)
            : base(categories, languageStatistics, options, nativeRoot)
        {
        }

        /// <summary>
        /// Reading is left entirely to the base stream constructor.
        /// </summary>
        internal PrTFIDFClassifier(Stream stream) : base(stream) { }
        #endregion

        protected override IInternalClassifier LoadCategories(Stream stream)
        {        
            return new PrTFIDFInternalClassifier(stream);   
        }

        protected override byte[] SaveMark
        {
            get { return _mark; }
        }
    }
}
