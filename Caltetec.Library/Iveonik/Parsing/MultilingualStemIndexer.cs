using System;
using System.Collections.Generic;
using System.Globalization;

namespace Iveonik.Parsing
{
    /// <summary>
    /// Packs a language into a stem index: bits 0-25 hold the index, bits 26-30 the language slot,
    /// and bit 31 stays clear so packed values stay non-negative.
    /// </summary>
    public class MultilingualStemIndexer
    {
        public const int MaxSupportedLanguages = 32;
        public const int SupportedLanguagesBits = 5;
        public const int IndexBits = 26;

        private const uint _indexMask = 0x03FFFFFFu;
        private const uint _languageMask = 0x7C000000u;

        private static string[] _languageNames;
        private static Dictionary<CultureInfo, uint> _masks;
        private static Dictionary<uint, CultureInfo> _masksMirror;

        static MultilingualStemIndexer()
        {
            // Slots follow this order after the invariant culture (slot 0), so "en" is slot 1.
            // Reordering changes the language that stored indexes decode to.
            _languageNames = new string[]
            {
                "en",
                "de",
                "ru",
                "nl",
                "es",
                "ar",
                "hy",
                "bg",
                "be",
                "cs",
                "fr",
                "ka",
                "el",
                "he",
                "hu",
                "it",
                "pl",
                "pt",
                "uk"
            };
            _masks = new Dictionary<CultureInfo, uint>();
            _masksMirror = new Dictionary<uint, CultureInfo>();
            AddLanguage(CultureInfo.InvariantCulture);
            foreach (string language in _languageNames)
            {
                AddLanguage(new CultureInfo(language));
            }

        }
        /// <summary>
        /// Converts stem index to multilingual representation.
        /// </summary>
        /// <param name="stemIndex">Stem index of stem that must be converted.</param>
        /// <param name="language">Language of stem.</param>
        /// <returns>Converted stem index.</returns>
        public static int Convert(int stemIndex, CultureInfo language)
        {
            //Negative indexes must be handeled correctly.
            if (stemIndex < 0)
            {
                // Negative values such as -1 carry no language and pass through unchanged.
                return stemIndex;
            }
            if (!IsSupported(language))
            {
                throw new ArgumentException("Language is not supported.", "language");
            }
            // Only the low 26 bits of stemIndex are kept, e.g. Convert(5, "en") = 5 | 0x04000000 =
            // 67108869.
            return (stemIndex & (int)_indexMask) | (int)_masks[language];
        }
        /// <summary>
        /// Gets stem index from multilingual stem index.
        /// </summary>
        /// <param name="multiIndex">Multilanguage stem index.</param>
        /// <returns>Language's stem index.</returns>
        public static int GetStemIndex(int multiIndex)
        {
            //Negative indexes must be handeled correctly.
            if (multiIndex >= 0)
            {
                return multiIndex & (int)_indexMask;
            }
            return multiIndex;
        }
        /// <summary>
        /// Gets language from multilingual stem index.
        /// </summary>
        /// <param name="multiIndex">Multilanguage stem index.</param>
        /// <returns>Language or null if it isn't in multilingual index.</returns>
        public static CultureInfo GetLanguage(int multiIndex)
        {
            if (multiIndex < 0)
            {
                return null;
            }
            CultureInfo result;
            // The invariant culture has mask 0, so any plain index below 2^26 decodes as
            // invariant; unassigned slots give null.
            _masksMirror.TryGetValue((uint)multiIndex & _languageMask, out result);
            return result;
        }
        /// <summary>
        /// Returns true if language can be stored in stem index.
        /// </summary>
        public static bool IsSupported(CultureInfo language)
        {
            // CultureInfo equality goes by culture name, so "en-US" is not supported even though
            // "en" is.
            return language != null && _masks.ContainsKey(language);
        }
        public static IEnumerable<CultureInfo> SupportedLanguages { get { return _masks.Keys; } }
        public static int SupportedLanguagesCount { get { return _masks.Count; } }

        private static void AddLanguage(CultureInfo language)
        {
            if (language == null)
            {
                throw new ArgumentNullException("language");
            }
            if (IsSupported(language))
            {
                return;
            }
            if (_masks.Count >= MaxSupportedLanguages)
            {
                throw new InvalidOperationException("Cannot add more languages.");
            }
            // The count check above keeps the slot below 32, within 5 bits.
            uint mask = (uint)_masks.Count << IndexBits;
            _masks.Add(language, mask);
            _masksMirror.Add(mask, language);
        }
    }
}
