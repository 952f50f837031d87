using System;
using System.ComponentModel;
using Ralrilor.Common;
using System.Threading;


namespace Ralrilor.Update
{
    /// <summary>
    /// Interface for updatable object that provide working on a separate thread
    /// </summary>
    public interface IUpdatableAsync
    {
        /// <summary>
        /// Executes Operation on a separate thread
        /// </summary>
        void Start();
        
        /// <summary>
        /// Suspends operation
        /// </summary>
        void Pause();

        /// <summary>
        /// Resumes operation
        /// </summary>
        void Resume();

        /// <summary>
        /// Stops operation
        /// </summary>
        void Stop();

        /// <summary>
        /// Current state of operation
        /// </summary>
        ThreadState State { get; }

        /// <summary>
        /// Triggers when progressing
        /// </summary>
        event ProgressEventHandler ProgressAsync;
        
        /// <summary>
        /// Triggers when ending
        /// </summary>
        event ProgressEventHandler EndAsync;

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
        /// Triggers when admin priveleges needed
        /// </summary>
        event System.EventHandler AdminRightsNeed;

        /// <summary>
        /// Updating result. Available after complete 
        /// </summary>
        ProcessResult UpdateResult { get;}
    }
}
