/*
 * Watches the machine's power state and raises PowerStatusChanged when the power-line or battery
 * charge status differs from the stored one. The lazily created singleton starts a low-priority
 * background thread that polls every RefreshSpeed milliseconds. Reading the PowerStatus property
 * also polls, on the caller's thread. Both paths go through RefreshStatus, which logs each reading
 * under a lock.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Iveonik.Hubble
{
    public class PowerStatusManager
    {
        //singleton
        private static object _locker = new object();
        private static PowerStatusManager _instance = null;
        private uint _speed = 1000;

        public static PowerStatusManager Instance
        {
            get
            {
                // Creating the instance under the lock keeps it to one instance, and so to one
                // watcher thread started from the constructor.
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new PowerStatusManager();
                    }
                    return _instance;
                }
            }
        }

        #region Events

        public event EventHandler<PowerEventArgs> PowerStatusChanged;
        protected virtual void OnPowerStatusChanged(object sender, PowerEventArgs args)
        {
            if (PowerStatusChanged != null)
            {
                // Handlers run on whichever thread called RefreshStatus, either the watcher or a
                // PowerStatus reader, while the refresh lock is held.
                PowerStatusChanged(sender, args);
            }
        }

        public class PowerEventArgs : EventArgs
        {
            private PowerStatus _status;
            public PowerStatus PowerStatus { get { return _status; } }

            public PowerEventArgs(PowerStatus status)
            {
                _status = status;
            }
        }

        #endregion

        public uint RefreshSpeed
        {
            get
            {
                return _speed;
            }
            set
            {
                _speed = value;
            }
        }

        /// <summary>
        /// The baseline is captured at construction, so the first event fires only on an actual
        /// change after that point.
        /// </summary>
        private PowerStatus _previousStatus = SystemInformation.PowerStatus;
        private object _refresh = new object();
        
        /// <summary>
        /// Power status.
        /// </summary>
        public PowerStatus PowerStatus
        {
            get
            {
                RefreshStatus();
                return _previousStatus;
            }
        }

       

        private void InitializeThread()
        {
            // The loop runs until StopWatching aborts it; the background flag keeps it from
            // holding the process open.
            _statusThread = new Thread(delegate() { while (true) { RefreshStatus(); Thread.Sleep((int)RefreshSpeed); } });
            _statusThread.IsBackground = true;
            _statusThread.Priority = ThreadPriority.Lowest;
            _statusThread.Start();
        }

        private Thread _statusThread;

        private PowerStatusManager()
        {
            Ralrilor.Common.LoggerBase.Instance.AddRecord(new Exception(_previousStatus.BatteryChargeStatus.ToString()));
            StartWatching();
        }

        #region Main

        private void RefreshStatus()
        {
            // Exceptions from reading, logging or handlers are swallowed so the polling loop keeps
            // running.
            try
            {
                lock (_refresh)
                {
                    PowerStatus status = SystemInformation.PowerStatus;
                    Ralrilor.Common.LoggerBase.Instance.AddRecord(new Exception(string.Format("Current battery charge status : {0} ", status.BatteryChargeStatus.ToString())));

                    // Only line and charge status are compared, so a change in any other field
                    // neither raises the event nor updates the stored status.
                    if (_previousStatus.PowerLineStatus != status.PowerLineStatus || _previousStatus.BatteryChargeStatus != status.BatteryChargeStatus)
                    {
                        _previousStatus = status;
                        OnPowerStatusChanged(this, new PowerEventArgs(status));
                    }
                }
            }
            catch { }
        }

        public void StartWatching()
        {
            // Aborts any live polling thread before a new one starts.
            StopWatching();
            InitializeThread();
        }

        public void StopWatching()
        {
            try
            {
                if (_statusThread != null && _statusThread.IsAlive)
                {
                    _statusThread.Abort();
                }
            }
            catch { }
        }

        #endregion
    }
}
