/*
 * Holds the updater's fixed status and prompt messages as shared read-only instances, each built
 * from a key and English text.
 */
using Ralrilor.Common;

namespace Ralrilor.Update
{
    public static class LocalizableMessages
    {
        /// <summary>
        /// Each key repeats its field name. Readonly guards only the reference, not the message's
        /// Parameters list, so code that adds parameters should work on a clone, as UpdatesSettings
        /// does.
        /// </summary>
        public static readonly LocalizableMessage SearchingForNotCompletedTasks=new LocalizableMessage("SearchingForNotCompletedTasks", "Searching for not completed tasks...");
        public static readonly LocalizableMessage SearchingForNewUpdates=new LocalizableMessage("SearchingForNewUpdates", "Searching for new updates...");
        public static readonly LocalizableMessage DownloadingUpdates = new LocalizableMessage("DownloadingUpdates", "Downloading updates...");
        public static readonly LocalizableMessage InstallingUpdates = new LocalizableMessage("InstallingUpdates", "Installing updates...");
        public static readonly LocalizableMessage UpdateSuccessfullyComplete = new LocalizableMessage("UpdateSuccessfullyComplete", "Updating is successfully completed.");
        public static readonly LocalizableMessage ErrorsWhileUpdating = new LocalizableMessage("ErrorsWhileUpdating", "Please try later. Some problems with network occurred.");
        /// <summary>
        /// Carries a {0} placeholder. UpdatesSettings adds the size as a parameter to a clone of
        /// the message it receives, so this shared instance gains no parameters. For example, a
        /// size of 1500 is added as the text "1500".
        /// </summary>
        public static readonly LocalizableMessage NewUpdatesAreFound = new LocalizableMessage("NewUpdatesAreFound", "New updates for RalriLor products are found... Total updates size: {0} KB");
        public static readonly LocalizableMessage NewSelfUpdatesAreFound = new LocalizableMessage("NewSelfUpdatesAreFound", "New self-updates are found. Updater will be closed, and starting again after self-updating finished.");

        /// <summary>
        /// Both texts end with a colon and a space, so further text can follow them directly.
        /// </summary>
        public static readonly LocalizableMessage Downloading = new LocalizableMessage("Downloading", "Downloading: ");
        public static readonly LocalizableMessage Installing = new LocalizableMessage("Installing", "Installing: ");

        /// <summary>
        /// The key keeps the spelling of the field name, so the key must change together with the
        /// field.
        /// </summary>
        public static readonly LocalizableMessage NoAvailbleUpdates = new LocalizableMessage("NoAvailbleUpdates", "No availble updates are found.");
        public static readonly LocalizableMessage UserCancelUpdate = new LocalizableMessage("UserCancelUpdate", "Updating is canceled by user.");
        public static readonly LocalizableMessage ContinueAfterReboot = new LocalizableMessage("ContinueAfterReboot", "Updating will be continued after rebooting.");
        public static readonly LocalizableMessage AskingForAdminPrivilages = new LocalizableMessage("AskingForAdminPrivilages", "Updating will be continued in administrator mode.");

    }
}
