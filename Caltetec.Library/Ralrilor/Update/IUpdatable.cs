using System.ComponentModel;
using Ralrilor.Common;


namespace Ralrilor.Update
{
    /// <summary>
    /// Handlers receive CancelEventArgs-derived args, so they can set Cancel. UpdatesSettings in
    /// the args already carries Description with Size appended as a parameter. UpdatesSettings is
    /// the same type IUpdaterGui.ShowUpdatesExistDialog takes.
    /// </summary>
    public delegate void UpdatesExistEventHandler(object sender, UpdatesExistEventArgs args);

    /// <summary>
    /// Interface for Updatable objects
    /// </summary>
    public interface  IUpdatable
    {
        /// <summary>
        /// Starts normal updating.
        /// </summary>
        ProcessResult Start();

        /// <summary>
        /// Triggers on progressing
        /// </summary>
        event ProgressEventHandler Progress;

        /// <summary>
        /// Triggers when new updates exist
        /// </summary>
        event UpdatesExistEventHandler UpdatesExist;

        /// <summary>
        /// Triggers when reboot needed
        /// </summary>
        event CancelEventHandler NeedRestart;

        /// <summary>
        /// Triggers when forced self-update
        /// </summary>
        event CancelEventHandler NeedSelfUpdate;

        /// <summary>
        /// Triggers after check and before updating will be canceling
        /// </summary>
        event CancelEventHandler FinishCheck;
        
        /// <summary>
        /// Triggers when admin priveleges needed
        /// </summary>
        event System.EventHandler AdminRightsNeed;

    }
}
