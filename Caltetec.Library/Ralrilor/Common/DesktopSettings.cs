using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace Ralrilor.Common
{
    /// <summary>
    /// Caltetec Desktop user settings (desktop_settings.xml in the data folder).
    /// </summary>
    [Serializable, XmlRoot("CaltetecDesktopSettings")]
    public class DesktopSettings
    {
        /// <summary>
        /// Computed once, when the type is first used; reading GrossbayDataDirPath creates the
        /// folder.
        /// </summary>
        static string _settFilename = Path.Combine(IOSync.GrossbayDataDirPath, "desktop_settings.xml");

        /// <summary>
        /// Interface language (two letters); the machine's UI language by default.
        /// </summary>
        [XmlElement("ISOLanguage")]
        public string ISOLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        public static DesktopSettings GetDesktopSettings()
        {
            try
            {
                // Any failure, including a missing or malformed file, yields defaults; nothing is
                // written back.
                return (DesktopSettings)ObjectSerializer.Deserilize(_settFilename, typeof(DesktopSettings));
            }
            catch
            {
                return new DesktopSettings();
            }
        }
    }
}
