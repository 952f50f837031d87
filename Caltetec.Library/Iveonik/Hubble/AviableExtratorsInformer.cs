/*
 * Lazily created singleton that raises FindedNewStorage when a new storage source appears.
 * Creating it starts a background thread that checks every 10 seconds for a process named
 * "outlook". On the first hit it raises the event once with Outlook arguments and stops polling.
 * It also subscribes to the drive watcher's DeviceArrived and raises the event for each arriving
 * drive. Handlers run on the polling thread or on the drive watcher's thread, not on a UI thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Ralrilor.Common;
using System.Diagnostics;
using Dolinay;

namespace Iveonik.Hubble
{
    public class AviableExtratorsInformer
    {
        /// <summary>
        /// Guards lazy creation so that concurrent first calls build only one instance, and
        /// therefore start only one polling thread.
        /// </summary>
        private static object locker = new object();
        private static AviableExtratorsInformer _instance;
        /// <summary>
        /// Set true before the thread starts and cleared once Outlook is found, which ends the
        /// polling loop.
        /// </summary>
        private bool _searching;
        private Thread _outlookThread;

        public static AviableExtratorsInformer Instance
        {
            get 
            {
                lock (locker)
                {
                    if (_instance == null)
                    {
                        _instance = new AviableExtratorsInformer();
                    }
                    return _instance;
                }
            }
            
        }

        private AviableExtratorsInformer()
        {
            InitializeWatching();
        }

        public event EventHandler<StorageArgs> FindedNewStorage;

        /// <summary>
        /// Aborts the polling thread if it is still running and swallows any error. DeviceArrived
        /// stays subscribed, so drive arrivals are still reported.
        /// </summary>
        public void StopWatchingForStorages()
        {
            try
            {
                if (_outlookThread != null && _outlookThread.IsAlive)
                {
                    _outlookThread.Abort();
                }
            }
            catch
            {
            }
        }
        
        protected virtual void OnFindedNewStorage(object sender, StorageArgs args)
        {
            // With no subscribers the event is null and nothing is raised.
            if (FindedNewStorage != null)
            {
                FindedNewStorage(sender, args);
            }
        }

        private void WatchForOutlook()
        {
            try
            {
                while (_searching)
                {
                    // The wait comes before the first check, so Outlook is detected no sooner than
                    // about 10 seconds after start.
                    Thread.Sleep(10000);

                    Process[] outlook = Process.GetProcessesByName("outlook");
                    if (outlook.Length > 0)
                    {
                        OutlookAviable();
                        _searching = false;
                    }

                    outlook = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }

            }
            catch(Exception ex)
            {
                // An abort from StopWatchingForStorages arrives as a ThreadAbortException, which
                // is not logged.
                if (!(ex is ThreadAbortException))
                {
                    LoggerBase.Instance.AddRecord(ex);
                }

            }
        }

        private void OutlookAviable()
        {
            OnFindedNewStorage(this,GetOutlookArgs());
        }

        private StorageArgs GetOutlookArgs()
        {
            return new StorageArgs("Outlook", "$Outlook","Outlook",true);
        }

        private void InitializeWatching()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            _searching = true;
            // Running as a background thread keeps it from holding the process open at exit.
            _outlookThread = new Thread(WatchForOutlook);
            _outlookThread.Priority = ThreadPriority.BelowNormal;
            _outlookThread.IsBackground = true;
            // Subscribes before the thread starts, so drive arrivals are reported from
            // construction on.
            VolumeID.Instance.DriveWatcher.DeviceArrived += new DriveDetectorEventHandler(DriveWatcher_DeviceArrived);
            _outlookThread.Start();
     
        }
        private StorageArgs GetRemovableDrivesArgs(string driveLetter)
        {
            // Uses the same storage URI and "$Local" type ID that AgentSettings gives local
            // drives.
            return new StorageArgs(VolumeID.GetStorageUri(driveLetter), "$Local", driveLetter, true);
        }
        private void DriveWatcher_DeviceArrived(object sender, DriveDetectorEventArgs e)
        {
            OnFindedNewStorage(this,GetRemovableDrivesArgs(e.Drive));
        }
    }
}
