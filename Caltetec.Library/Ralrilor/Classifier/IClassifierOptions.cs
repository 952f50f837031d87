using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ralrilor.Classifier
{
    /// <summary>Опции, задаваемые при создании фабрики ClassifierCreator</summary>
    public interface IClassifierOptions
    {
        IList<CultureInfo> SupportedLanguages { get; } // могут ли классификаторы, созданные фабрикой, классифицировать указанный язык 
        String Name { get; }

        /// <summary>
        /// Checks a single language, complementing the SupportedLanguages list.
        /// </summary>
        Boolean IsLanguageSupported(CultureInfo language);
    }
}
