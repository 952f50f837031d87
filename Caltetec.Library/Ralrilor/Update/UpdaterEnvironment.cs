/*
 * A lazily created singleton holding the updater's settings and the paths, registry flags and
 * identity checks built from them. The constructor loads settings from a config file named after
 * the executing assembly, falling back to defaults, and then fixes the working, journal and
 * update-info paths once. GetLocalPath and GetRemotePath share GetPathFor, which fills
 * Settings.PathPattern from a root, the product and the installer name. The reboot members read
 * and write values under HKEY_LOCAL_MACHINE nodes named by the settings.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows.Forms;
using Ralrilor.Common;

namespace Ralrilor.Update
{
	public class UpdaterEnvironment
	{
		private static UpdaterEnvironment _instance;

		public static UpdaterEnvironment Instance
		{
			get
			{
				if (_instance == null) 
					_instance = new UpdaterEnvironment();
				return _instance;
			}
		}

		private UpdaterSettings Settings = new UpdaterSettings();

		/// <summary>
		/// Field initializers run before the constructor body, so the constructor can already use
		/// this folder.
		/// </summary>
		private string startUpPath = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location);

		private UpdaterEnvironment()
		{
			// For an assembly Lib.dll in C:\App this gives C:\App\Lib.config, since GetName().Name
			// has no extension.
			string settingsFilePath = Path.Combine(startUpPath, Assembly.GetExecutingAssembly().GetName().Name) + ".config";
			// The file is read only when it exists and CanDeserialize accepts it; otherwise the
			// defaults from new UpdaterSettings() stay in use.
			if(File.Exists(settingsFilePath) && ObjectSerializer.CanDeserialize(settingsFilePath, typeof(UpdaterSettings)))
			{
				Settings = ObjectSerializer.Deserilize(settingsFilePath, typeof(UpdaterSettings)) as UpdaterSettings;
				LogMessage("Used settings: " + Environment.NewLine + ObjectSerializer.SerializeToString(Settings));
			}
			else
			{
				LogMessage("Used default settings: " + Environment.NewLine + ObjectSerializer.SerializeToString(Settings));
			}

			// These paths are computed once, so later changes to the directory or settings do not
			// reach an existing instance.
			_workingPath = IOSync.FamilyUpdaterDataDirPath;
			_journalPath = Path.Combine(_workingPath, Settings.JounalFileName);
			_updateInfoPath = Path.Combine(_workingPath, Settings.UpdateInfoFileName);
		}
		public string VersionKeyName
		{
			get{return Settings.VersionKeyName;}
		}
		public string ProductsNode
		{
			get{return Settings.ProductsNode;}

		}
		public string NullVersion
		{
			get{return Settings.NullVersion;}
		}
		public string SelfID
		{
			get{return Settings.SelfID;}
		}

	
		string _workingPath;
		public string WorkingPath
		{
			// FormPath adds a trailing separator only when it is missing.
			get{return FormPath(_workingPath, Path.DirectorySeparatorChar.ToString());}
		}
		string _journalPath;
		public string JournalPath
		{
			get{return _journalPath;}
		}
		string _updateInfoPath;
		public string UpdateInfoPath
		{
			get{return _updateInfoPath;}
		}

		//пути для скачивания локального списка компонент (те, которые установлены)
		public string GetLocalPath(Product product)
		{
			return GetPathFor(_workingPath, Path.DirectorySeparatorChar.ToString(), product);
		}
		//пути для скачивания списка компонент (те, которые доступны)
		public string GetRemotePath(Product product)
		{
			return GetPathFor(Settings.ServerURI, "/", product);
		}

		public string ServerURI
		{
			get{return Settings.ServerURI;}
		}
		public string UpdateInfoURI
		{
			// The two values are joined without FormPath, so no '/' is inserted between them.
			get{return Settings.ServerURI + Settings.UpdateInfoFileName;}
		}

        public bool RebootPlanned
        {
            // This is true only when the node exists and holds the named value.
            get
            {
                RegistryKey machineKey = Registry.LocalMachine;
                machineKey = machineKey.OpenSubKey(Settings.RunOnceNode);
                return machineKey != null && machineKey.GetValue(Settings.RunOnceKeyName) != null;
            }
            set
            {
                RegistryKey machineKey = Registry.LocalMachine;
                // CreateSubKey opens the node or creates it when absent, so the setter works even
                // if the node is missing.
                machineKey = machineKey.CreateSubKey(Settings.RunOnceNode);
                if(value)
                {
                    // The stored value is the full path of the running executable.
                    machineKey.SetValue(Settings.RunOnceKeyName, ExecPath);
                }
                else
                {
                    // Passing false means no exception is thrown when the value is already absent.
                    machineKey.DeleteValue(Settings.RunOnceKeyName, false);
                }
            }
        }

		/// <summary>
		/// This is false when ProductsNode or the product's subkey is missing, and the stored value
		/// is compared as a string.
		/// </summary>
		public bool NeedReboot(string productID)
		{
			RegistryKey machineKey = Registry.LocalMachine;
			machineKey = machineKey.OpenSubKey(Settings.ProductsNode);
			machineKey = machineKey == null ? null : machineKey.OpenSubKey(productID);
			return machineKey != null && (machineKey.GetValue(Settings.RebootKeyName) as string) == Settings.RebootKeyValue;
		}
		

		private string GetPathFor(string root, string separator, Product product)
		{
			return string.Format(Settings.PathPattern,
				FormPath(root, separator),
				FormPath(product.ID, separator),
				FormPath(product.NewVersion, separator),
				product.ID,
				product.NewVersion,
				Settings.IntallerFileName);
		}

		private static string FormPath(string path, string separator)
		{
			// "C:\x" becomes "C:\x\", while "C:\x\" stays unchanged.
			return string.Format("{0}{1}", path, path.EndsWith(separator) ? "" : separator);
		}
		public string ExecPath
		{
			get
			{
				return Application.ExecutablePath;					
			}
		}
		public string ExeDirectory
		{
			get
			{
				return Path.GetDirectoryName(ExecPath);
			}
		}
		public bool AmIAnAdmin
		{
			get
			{
				WindowsIdentity user = WindowsIdentity.GetCurrent();
				WindowsPrincipal principal = new WindowsPrincipal(user);
				// The check is the current Windows identity's membership in the built-in
				// Administrators role.
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
		}
        public string XmlSchemePath
        {
            get
            {
                return Path.Combine(ExeDirectory, Settings.XmlSchemeFileName);
            }
        }
		public void LogMessage(string message)
		{
			// Each record is prefixed with the current time and the runtime type name.
			LoggerBase.Instance.AddRecord("{1} {2} {3}", DateTime.Now.ToString() + " " + GetType().Name + ": " + message);
		}
	}	
}
