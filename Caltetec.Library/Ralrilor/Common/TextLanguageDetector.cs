using System.Collections.Generic;
using System.Globalization;
using Ralrilor.NaturalTextParsing;
using Ralrilor.Digest;

namespace Ralrilor.Common
{
    /// <summary>
    /// QwaHolders is a public static list shared by every caller.
    /// </summary>
    public static class TextLanguageDetector
    {
        /// <summary>
        /// Загрузка из папки файлов *.qwa
        /// </summary>
        /// <param name="path">Путь к файлам</param>
        public static void LoadHolders(string path)
        {
            // Only *.qwa files directly in path are read; GetFiles throws if the folder does not
            // exist.
            foreach (string file in System.IO.Directory.GetFiles(path, "*.qwa"))
            {
                QwaHolder holder = QwaHolder.FromFile(file);
                // a language loaded twice has no letters of its own and is no more detected
                if (!QwaHolders.Exists(delegate(QwaHolder h) { return h.LangCode == holder.LangCode; }))
                    QwaHolders.Add(holder);
            }
        }

        /// <summary>
        /// The detector reports languages as indexes into this list (see GetLanguage), so its order
        /// must not change between loading and detection.
        /// </summary>
        public static List<QwaHolder> QwaHolders = new List<QwaHolder>();

        /// <summary>
        /// Возвращает CultureInfo языка. Может бросить Exception, если не загружены qwa!
        /// </summary>
        /// <param name="text"></param>
        /// <param name="languageDefault">Язык по умаланию</param>
        /// <returns></returns>
        public static CultureInfo GetLanguage(string text, CultureInfo languageDefault)
        {
            // Empty text yields the invariant culture, not languageDefault.
            if (string.IsNullOrEmpty(text))
                return InvariantCultureInfo.Instance;
            TextDivider td = new TextDivider();
            QwaLangDetector qwaLangDetector = new QwaLangDetector(QwaHolders);
            td.Parse(text, qwaLangDetector);
            WeightedLanguage[] wls = qwaLangDetector.GetTextLanguages();
            if (wls == null) return languageDefault;
            if (wls.GetLength(0) <= 0) return languageDefault;
            
            // A negative index means no language was detected.
            if (wls[0].Language < 0)
                return languageDefault;
            else return MorphoLoader.Instance[QwaHolders[wls[0].Language].LangCode].Language;
        }
        /// <summary>
        /// Метод оставлен для обратной совместимости, постарайтесь избегть его использовать
        /// </summary>
        /// <param name="text">Текст для определениія языка</param>
        /// <returns>Язык в виде CultureInfo</returns>
        public static CultureInfo GetLanguage(string text)
        {
            return GetLanguage(text, InvariantCultureInfo.Instance);
        }

        /// <summary>
        /// Возвратить список языков для морфологий в виде списка CultureInfo. Языки загруженных qwa должны совпадать!
        /// </summary>
        /// <returns></returns>
        public static List<CultureInfo> GetMorphologyLanguages()
        {
            // Includes index 0, unlike DigestProcessor.GetSupportedLanguages.
            List<CultureInfo> result = new List<CultureInfo>();
            for (int i = 0; i < MorphoLoader.Instance.Count; i++)
                {
                    result.Add(MorphoLoader.Instance[i].Language);
                }
            return result;
        }

    }
}
