/*
 * Holds the user-visible labels and the folder of language flag images. The changeable labels
 * start with built-in text, and TranslateLabels replaces them from the culture resources. It then
 * raises LanguageChanged so that subscribers, such as the filtering control, can refresh text they
 * already show.
 */
using System.IO;

namespace Iveonik.Hubble
{
    public static class CaltetecConstants
    {
        public static string FilterShowAll = "All";
        public static string SearchingNotification = "Searching [\"{0}\"], please wait...";
        public static string SearchTextSyntaxError = "Syntaxes error...";
        public static string SortAscending = "Sort ascending";
        public static string SortDescending = "Sort descending";
        /// <summary>
        /// This is the fixed key of the show-all filter item, kept apart from FilterShowAll because
        /// that display label is replaced on translation.
        /// </summary>
        public static readonly string InternalFilterShowAll = "All";
        public static readonly string InvariantLanguageKey = "я";
        /// <summary>
        /// This is built once from the executable folder, and FormLocalPathToLanguageImage adds a
        /// file name to it.
        /// </summary>
        private static string _languageImagesPath = Ralrilor.Common.IOSync.ExeDirectory + @"\Images\Languages";

        public static void TranslateLabels()
        {
            CaltetecConstants.FilterShowAll = Cultures.Resources.AllItemsLabel;
            CaltetecConstants.SearchingNotification = Cultures.Resources.SearchingProcessLabel;
            CaltetecConstants.SearchTextSyntaxError = Cultures.Resources.SearchTextSyntaxError;
            CaltetecConstants.SortAscending = Cultures.Resources.AscendingSortLabel;
            CaltetecConstants.SortDescending = Cultures.Resources.DescendingSortLabel;

            // The event is raised only after every label is reassigned, so handlers read the
            // translated values.
            OnLanguageChanged(null, System.EventArgs.Empty);
        }

        public static string FormLocalPathToLanguageImage(string twoLetterIso)
        {
            return Path.Combine(_languageImagesPath, twoLetterIso + ".png");
        }

        public static event System.EventHandler LanguageChanged;

        private static void OnLanguageChanged(object sender, System.EventArgs args)
        {
            if (LanguageChanged != null)
            {
                LanguageChanged(sender, args);
            }
        }
    }
}
