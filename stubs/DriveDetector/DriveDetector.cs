// Stand-in for Jan Dolinay's DriveDetector (Dolinay.DriveDetector, DriveDetectorEventArgs), which
// hooks WM_DEVICECHANGE in a hidden window. Here the logical drives are polled instead: a drive that
// appears raises DeviceArrived, one that goes away raises DeviceRemoved. Only the members the callers
// use are written; QueryRemove is never raised (polling has no query step).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dolinay
{
    public class DriveDetectorEventArgs : EventArgs
    {
        public bool Cancel;
        public string Drive = string.Empty;
        public bool HookQueryRemove;
    }

    public class DriveDetector
    {
        private const int PollPeriod = 2000;

        public event DriveDetectorEventHandler DeviceArrived;
        public event DriveDetectorEventHandler DeviceRemoved;
        public event DriveDetectorEventHandler QueryRemove;

        private List<string> _drives;
        private Timer _timer;

        public DriveDetector()
        {
            _drives = new List<string>(Environment.GetLogicalDrives());
            _timer = new Timer(CheckDrives, null, PollPeriod, PollPeriod);
        }

        private void CheckDrives(object state)
        {
            List<string> drives = new List<string>(Environment.GetLogicalDrives());
            List<string> previous = _drives;
            _drives = drives;
            foreach (string drive in drives)
            {
                if (!previous.Contains(drive))
                {
                    OnDeviceEvent(DeviceArrived, drive);
                }
            }
            foreach (string drive in previous)
            {
                if (!drives.Contains(drive))
                {
                    OnDeviceEvent(DeviceRemoved, drive);
                }
            }
        }

        private void OnDeviceEvent(DriveDetectorEventHandler handler, string drive)
        {
            if (handler != null)
            {
                DriveDetectorEventArgs e = new DriveDetectorEventArgs();
                e.Drive = drive;
                handler(this, e);
            }
        }
    }
}
