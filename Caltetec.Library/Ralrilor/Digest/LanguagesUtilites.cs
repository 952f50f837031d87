using System;
using System.Globalization;

namespace Ralrilor.Digest {
  /// <summary>
  /// Utility functions
  /// for storing/loading langauges name
  /// </summary>
  public static class LanguagesUtilites {

    /// <summary>
    /// Converts XML file language attribute to language class
    /// </summary>
    /// <param name="langString">Language string of attribute</param>
    public static CultureInfo XmlStringToLanguage(string langString) {

      // "ne" is the tag LanguageToXmlString writes for the invariant culture, so the two methods
      // round-trip.
      if (string.IsNullOrEmpty(langString)||langString.Equals("ne",StringComparison.InvariantCultureIgnoreCase))
        return InvariantCultureInfo.Instance;
      try {
        return new AdvancedCultureInfo(langString);
      } catch (ArgumentException) {
      }
      // A tag that AdvancedCultureInfo rejects falls back to the invariant culture instead of
      // failing the load.
      return InvariantCultureInfo.Instance;
    }
    /// <summary>
    /// Converts language class to XML file language attribute
    /// </summary>
    /// <param name="lang">Language class</param>
    /// <returns>xml-attribute string for serialize</returns>
    public static string LanguageToXmlString(CultureInfo lang) {
      // Reference comparison: only the shared instance maps to "ne"; any other culture gives its
      // two-letter code.
      if (lang==InvariantCultureInfo.Instance) {
        return "ne";
      }
      return lang.TwoLetterISOLanguageName;
    }
    
  }
}
