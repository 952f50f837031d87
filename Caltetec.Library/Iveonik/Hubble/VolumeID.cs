/*
 * Converts between drive-letter paths and paths that name the volume by its serial number. The
 * single instance keeps a serial-to-drive map, built at creation and rebuilt on each drive
 * arrival, removal and removal query from the drive detector. GetStorageUri reads the serial from
 * the volume through kernel32 GetVolumeInformation, while StorageUriToLocalUri looks the serial up
 * in the map.
 */
#region Using directives

using System.Runtime.InteropServices;
using Ralrilor.Common;
using System;
using System.Collections.Generic;
using System.Text;

#endregion

namespace Iveonik.Hubble
{
	public class VolumeID
	{
		private Dolinay.DriveDetector _driveWatcher;

		#region singleton
		private static VolumeID _instance = null;

		private static readonly object padlock = new object();

		public Dolinay.DriveDetector DriveWatcher
		{
			get
			{
				return _driveWatcher;
			}
		}
		public static VolumeID Instance
		{
			get
			{
				lock (padlock)
				{
					if (_instance == null)
						_instance = new VolumeID();
					return _instance;
				}
			}
		}

		private VolumeID()
		{
			// The map is filled before the detector is made, so lookups work from the start.
			UpdateDrivesDictionary();
			_driveWatcher = new Dolinay.DriveDetector();
			_driveWatcher.DeviceArrived += new Dolinay.DriveDetectorEventHandler(driveWatcher_DeviceArrived);
			_driveWatcher.DeviceRemoved += new Dolinay.DriveDetectorEventHandler(driveWatcher_DeviceRemoved);
			_driveWatcher.QueryRemove += new Dolinay.DriveDetectorEventHandler(driveWatcher_QueryRemove);
		}

		private void driveWatcher_QueryRemove(object sender, Dolinay.DriveDetectorEventArgs e)
		{
			UpdateDrivesDictionary();
		}

		private void driveWatcher_DeviceRemoved(object sender, Dolinay.DriveDetectorEventArgs e)
		{
			UpdateDrivesDictionary();
		}
		private void driveWatcher_DeviceArrived(object sender, Dolinay.DriveDetectorEventArgs e)
		{
			UpdateDrivesDictionary();
		}

		#endregion

		private Dictionary<ulong, string> LogicalDrives = null;
		private void UpdateDrivesDictionary()
		{
			// A new dictionary replaces the old one; volumes whose serial reads as 0 are left out,
			// and a serial seen twice keeps the first drive and logs the second.
			LogicalDrives = new Dictionary<ulong, string>();
			foreach (var drive in Environment.GetLogicalDrives())
			{
				var DriveID = GetVolumeSerial(drive);
				if (DriveID != 0)
				{
					if (!LogicalDrives.ContainsKey(DriveID))
						LogicalDrives.Add(DriveID, drive);
					else
						LoggerBase.Instance.AddRecord(new Exception(string.Format("Drive {0} with key {1} already exist", drive, DriveID)));
				}
			}
		}
		private string GetVolumeLetter(ulong ID)
		{
			string letter = null;
			// Drive names come from Environment.GetLogicalDrives, such as E:\, so this returns E.
			if (LogicalDrives.TryGetValue(ID, out letter))
				return letter.Replace(":\\", string.Empty);
			return null;
		}

		[DllImport("kernel32.dll")]
		private static extern long GetVolumeInformation(
		  string PathName,
		  StringBuilder VolumeNameBuffer,
		  uint VolumeNameSize,
		  ref uint VolumeSerialNumber,
		  ref uint MaximumComponentLength,
		  ref uint FileSystemFlags,
		  StringBuilder FileSystemNameBuffer,
		  uint FileSystemNameSize
		  );

		public static ulong GetVolumeSerial(string DriveLetter)
		{
			// serNum stays 0 unless the call writes it, and callers treat 0 as no serial.
			uint serNum = 0;
			uint maxCompLen = 0;
			StringBuilder VolLabel = new StringBuilder(256); // Label
			uint VolFlags = 0;
			StringBuilder FSName = new StringBuilder(256); // File System Name

			try
			{
			GetVolumeInformation(DriveLetter, VolLabel,
									(uint)VolLabel.Capacity, ref serNum,
									ref maxCompLen, ref VolFlags, FSName,
									(uint)FSName.Capacity);
			}
			catch (TypeLoadException) { } // no kernel32 GetVolumeInformation on this machine: no volume serial
			return serNum;
		}
		public static string GetStorageUri(string fileName)
		{
			// Treats the first three characters as the drive root: C:\docs\a.txt with serial 1234
			// becomes 1234:\docs\a.txt; with serial 0 the name comes back unchanged.
			string key = fileName.Substring(0, Math.Min(3, fileName.Length));
			string serial = GetVolumeSerial(key).ToString();
			if (serial.Equals("0")) return fileName;
			if (!string.IsNullOrEmpty(serial))
				return fileName.Replace(key, serial + ":\\");
			return fileName;
		}

		public static string StorageUriToLocalUri(string URI)
		{
			// Reverses GetStorageUri: 1234:\docs\a.txt becomes E:\docs\a.txt when serial 1234 maps
			// to E; a URI without :\ or with a non-numeric prefix such as C is returned as is, and
			// a serial not in the map gives null.
			int tmpIndex = URI.IndexOf(":\\", 0);
			if (tmpIndex < 0)
			{
				return URI;
			}
			else
			{
				string serial = URI.Substring(0, tmpIndex);
				ulong iserial;
				if (!ulong.TryParse(serial, out iserial)) // a plain local path: its drive letter is no serial
					return URI;
				string letter = Instance.GetVolumeLetter(iserial);
				if (letter != null)
					return letter + URI.Substring(tmpIndex);
				return null;
			}
		}
	}
}
