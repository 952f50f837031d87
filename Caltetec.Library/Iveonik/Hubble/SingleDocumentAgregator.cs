/*
 * Wraps one processed text result with its categories, metadata, culture and score by storing each
 * in base-class fields.
 */
using System.Collections.Generic;
using Ralrilor.Digest;
using System.Globalization;

namespace Iveonik.Hubble
{
    public class SingleDocumentAgregator : AbstractDocumentAgregator
    {
        

        /// <summary>
        /// Returns the culture that was passed to the constructor.
        /// </summary>
        public override CultureInfo Culture
        {
            get { return _culture; }
        }

        /// <summary>
        /// Each argument is stored as given, with no checks, and the categories list is kept by
        /// reference rather than copied.
        /// </summary>
        public SingleDocumentAgregator(TextProcessingResult document, List<string> categories, CultureInfo culture, MetaInformation information, float score)
        {
            _culture = CultureInfo.InvariantCulture;
           
            _document = document;
            _categories = categories;
            _metaInformation = information;
            _culture = culture;
            _score = score;
        }
    }
}
