/*
 * Declares the window side of updating: it shows the check and its progress, asks the user about
 * updating, rebooting or self-updating, and is closed with a final result.
 */
using System;
using System.Windows.Forms;
using Ralrilor.Common;


namespace Ralrilor.Update
{
    public enum UpdateDialogResult 
    { 
        None,
        Update,
        DoNotUpdate
    }

    public interface IUpdaterGui
    {
        event EventHandler UserClose;
        void GuiClose(ProcessResult result);

        void ShowCheckingUpdates();
        /// <summary>
        /// Returns one of three choices; None is a separate value from both Update and DoNotUpdate.
        /// </summary>
        UpdateDialogResult ShowUpdatesExistDialog(UpdatesSettings settings);
        DialogResult ShowRebootNeedDialog(LoggerMessage message);
        DialogResult ShowSelfUpdateNeedDialog(LoggerMessage message);
        void ShowProgress(ProgressEventArgs args);
        
    }
}
