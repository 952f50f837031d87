using System;
using System.IO;
using Ralrilor.Classifier;

namespace Ralrilor.Classifier
{
    /// <summary>
    /// An instance of this delegate is passed as an argument to the TextSourceLearner
    /// method Process. It allows to implement a loader other than supported by default.
    /// </summary>
    /// <param name="textSource"></param>
    /// <returns>text of document text source</returns>
    /// <returns>
    /// Return null to load by default TextSourceLearner loader.
    /// </returns>
    public delegate string LoadTextSource(ITextSource textSource);

    /// <summary>
    /// Some predefined document loaders.
    /// </summary>
    public static class TextSourceLoaders
    {
        /// <summary>
        /// Loads text document from file with textSource.Name filename.
        /// </summary>
        public static string LoadTextFile(ITextSource textSource)
        {
            // Name is used as the file path, and a null textSource throws NullReferenceException.
            return LoadTextFile(textSource.Name);
        }

        /// <summary>
        /// Loads text document from file filename.
        /// </summary>
        public static string LoadTextFile(string filename)
        {
            String result = null;
            // A null or empty name returns null, which under the LoadTextSource contract means the
            // default loader is used.
            if (!string.IsNullOrEmpty(filename))
            {
                // StreamReader reads UTF-8 unless a byte order mark says otherwise. A missing file
                // throws instead of returning null.
                using (StreamReader sr = new StreamReader(filename))
                {
                    result = sr.ReadToEnd();
                }
            }            
            return result;
        }
    }
}
