using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Evmenex.Controls
{
    /// <summary>
    /// Interface strings from the language files beside the exe: one file a language,
    /// named &lt;mask&gt;.&lt;language&gt;.lng, holding [section] lines and key=value lines.
    /// </summary>
    public static class TranslationManager
    {
        private static string _lngPath = String.Empty;
        private static string _mask = String.Empty;
        private static string _currentLanguage = "en";
        private static Dictionary<string, Dictionary<string, string>> _sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public static event EventHandler LanguageChanged;

        public static string CurrentLanguage
        {
            get { return _currentLanguage; }
            set { _currentLanguage = value ?? String.Empty; }
        }

        public static void SetLngPathAndMask(string path, string mask)
        {
            _lngPath = path;
            _mask = mask;
        }

        /// <summary>
        /// Loads the file of the current language and raises LanguageChanged.
        /// </summary>
        public static void UpdateLanguageInfo()
        {
            Dictionary<string, Dictionary<string, string>> sections =
                new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            string fileName = Path.Combine(_lngPath, _mask + "." + _currentLanguage + ".lng");
            if (File.Exists(fileName))
            {
                Dictionary<string, string> section = null;
                foreach (string rawLine in File.ReadAllLines(fileName, Encoding.UTF8))
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith(";")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        string name = line.Substring(1, line.Length - 2).Trim();
                        if (!sections.TryGetValue(name, out section))
                        {
                            section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            sections.Add(name, section);
                        }
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    if (section != null && eq > 0)
                    {
                        section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            _sections = sections;

            EventHandler handler = LanguageChanged;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }

        public static string GetString(string section, string key, string defaultValue)
        {
            Dictionary<string, string> values;
            string value;
            if (_sections.TryGetValue(section, out values) && values.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultValue;
        }
    }
}
