/*
 * Keeps the agent's user-visible strings as public static fields whose initial values are the
 * English texts. InitTranslate hooks the translation manager's language-change event. Each time
 * that event fires, every field is replaced with the text found in the WinFormsTranslation section
 * under its key. Other classes read these fields when they build captions, so they see the new
 * text only if they read after this handler has run.
 */
using Evmenex.Controls;

namespace Ralrilor.Hubble.Agent {

    public class CaltetecIndexerConstants {

        /// <summary>
        /// Section of the translation file in which every key of this class is looked up.
        /// </summary>
        static readonly string _secName = "WinFormsTranslation";
        
        public static string Pause = "Pause";
        public static string Resume = "Resume";
        public static string ShowStatus = "Show Caltetec Desktop Indexer status";
        /// <summary>
        /// Format string whose {0} receives a product name when the menu captions are built.
        /// </summary>
        public static string SearchWith = "Search with {0}";
        public static string BeginingToWork = "Begining to work";
        public static string AgentProductName = "Caltetec Desktop Indexer";
        public static string DesktopProductName = "Caltetec Desktop";
        public static string Status = "status";
        public static string Exit = "Exit";
        public static string About = "About";
        public static string Learning = "Learning...";
        public static string LearningFinished = "Learning finished";
        public static string LearningPaused = "Learning paused";
        public static string Options = "Options";

        /// <summary>
        /// Инициализация и подгрузка локализационных строк.
        /// </summary>
        public static void InitTranslate() {
            // Program calls this before the agent context subscribes to the same event, so when
            // handlers run in the order they were added, these fields are refreshed before the
            // context copies them.
            TranslationManager.LanguageChanged += TranslationManager_LanguageChanged;
        }

        static void TranslationManager_LanguageChanged(object sender, System.EventArgs e) {
            TranslateItem("Pause", ref Pause);
            TranslateItem("Resume", ref Resume);
            TranslateItem("ShowStatus", ref ShowStatus);
            TranslateItem("SearchWith", ref SearchWith);
            TranslateItem("BeginingToWork", ref BeginingToWork);
            TranslateItem("AgentProductName", ref AgentProductName);
            TranslateItem("DesktopProductName", ref DesktopProductName);
            TranslateItem("Status", ref Status);
            TranslateItem("Exit", ref Exit);
            TranslateItem("About", ref About);
            TranslateItem("Learning", ref Learning);
            TranslateItem("LearningFinished", ref LearningFinished);
            TranslateItem("LearningPaused", ref LearningPaused);
            TranslateItem("Options", ref Options);
        }

        /// <summary>
        /// Passes the field's current text together with the section and key, then writes whatever
        /// the manager returns back into the field through ref.
        /// </summary>
        private static void TranslateItem(string element, ref string item) {
            item = TranslationManager.GetString(_secName, element, item);
        }
    }
}
