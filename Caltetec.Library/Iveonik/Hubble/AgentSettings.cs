/*
 * Loads, builds and saves the agent's settings as an XML file in the data directory.
 * GetAgentSettings reads the file and deserializes it through the private string constructor. It
 * then runs SynchronizeSettings, which adds every fixed drive not yet listed. If any of those
 * steps throws, the error is logged and GetDefaultSettings builds a fresh set instead. That set
 * holds the fixed drives as storages, a black list of special folders plus the temp folder, and
 * the supported extensions. StoragesSettings entries are keyed by the storage URI from VolumeID,
 * not by drive letter.
 */
using System;
using System.IO;
using Ralrilor.Common;
using Ralrilor.Digest;
using System.Xml.Serialization;
using System.Collections.Generic;
using ShellLib;

namespace Iveonik.Hubble
{
    [Serializable, XmlRoot("CaltetecAgentSettings")]
    public class AgentSettings : BaseAgentSettings
    {
        /// <summary>
        /// Computed once, when the type is first used. SaveAgentSettings writes to this path and
        /// the public GetAgentSettings reads from it.
        /// </summary>
        static string _settFilename = Path.Combine(IOSync.GrossbayDataDirPath, "agent_settings.xml");
        /// <summary>
        /// Type ID given to local drive storages, and the subschema used when forming black-list
        /// URIs.
        /// </summary>
        static string _localId = "$Local";

        /// <summary>
        /// Public parameterless constructor, which XmlSerializer requires. GetDefaultSettings also
        /// uses it to start from an empty instance.
        /// </summary>
        public AgentSettings()
            : base()
        {

        }

        public void SaveAgentSettings()
        {
            FileUtilities.WriteDataToFileWithPermitions(_settFilename, ToXmlString());
        }

        #region [ Static methods ]

        /// <summary>
        /// When loading fails, needSave decides whether the defaults are written back to fileName.
        /// </summary>
        private static AgentSettings GetAgentSettings(string fileName, bool needSave)
        {
            AgentSettings agentSettings;

            try
            {
                // Read, deserialize and synchronize share one try, so an exception from any of
                // them falls back to defaults.
                agentSettings = SynchronizeSettings(new AgentSettings(FileUtilities.ReadStringData(fileName)));
            }
            catch (Exception ex)
            {
                LoggerBase.Instance.AddRecord("GetAgentSettings", ex);
                agentSettings = GetDefaultSettings();

                // The public overload passes false, so there the defaults are returned without
                // being saved.
                if (needSave) agentSettings.SaveAgentSettings();
            }

            return agentSettings;
        }

        public static AgentSettings GetAgentSettings()
        {
            return GetAgentSettings(_settFilename, false);
        }

        #endregion

        private string ToXmlString()
        {
            return ObjectSerializer.SerializeToString(this);
        }

        /// <summary>
        /// Deserializes a complete instance, then copies its five settings into this one. Any other
        /// base property keeps the value set by base().
        /// </summary>
        private AgentSettings(string xmlString)
            : base()
        {
            AgentSettings restored = (AgentSettings)ObjectSerializer.DeserilizeFromString(xmlString, typeof(AgentSettings));

            BlackList = restored.BlackList;
            ProcessedExt = restored.ProcessedExt;
            StoragesSettings = restored.StoragesSettings;
            IndexPriority = restored.IndexPriority;
            IndexerState = restored.IndexerState;

        }

        /// <summary>
        /// Only adds entries. Known drives keep their stored values, such as LastIndexed, and
        /// drives no longer present are not removed.
        /// </summary>
        private static AgentSettings SynchronizeSettings(AgentSettings settings)
        {
            LoggerBase.Instance.AddRecord("Synchronizing settings");
            foreach (DriveInfo drive in GetDrives(true))
            {
                // The drive name becomes ConnectionString, for example "C:\", and the storage URI
                // becomes Name, which is the lookup key.
                StorageSettings newSettings = CreateSettings(drive.Name, VolumeID.GetStorageUri(drive.Name), _localId, false,
                                                             DateTime.Now);
                if (!settings.StoragesSettings.ContainsKey(newSettings.Name))
                {
                    settings.StoragesSettings.Add(newSettings.Name, newSettings); 
                    LoggerBase.Instance.AddRecord(String.Format("Founded new fixed Drive {0}", drive.Name));
                }
            }       

            return settings;
        }

        /// <summary>
        /// Copies the arguments into a new StorageSettings. Note that connectionString comes before
        /// name.
        /// </summary>
        private static StorageSettings CreateSettings(string connectionString, string name, String typeID, bool removable,  DateTime lastIndexed)
        {
            StorageSettings settings = new StorageSettings();

            settings.ConnectionString = connectionString;
            settings.Name = name;
            settings.TypeID = typeID;
            settings.Removable = removable;
            settings.LastIndexed = lastIndexed;

            return settings;
        }

        /// <summary>
        /// With onlyfixed true, only DriveType.Fixed drives are returned. With false, every logical
        /// drive is returned, including removable and network drives.
        /// </summary>
        private static IEnumerable<DriveInfo> GetDrives(bool onlyfixed)
        {
            List<DriveInfo> drives = new List<DriveInfo>();

            foreach (string logicalDrive in Environment.GetLogicalDrives())
            {

                DriveInfo currentDrive = new DriveInfo(logicalDrive);
                if (onlyfixed)
                {
                    if (currentDrive.DriveType == DriveType.Fixed)
                    {
                        drives.Add(currentDrive);
                    }
                } else
                {
                    drives.Add(currentDrive);
                }
            }

            return drives;
        }

        private static AgentSettings GetDefaultSettings()
        {
            AgentSettings settings = new AgentSettings();

            settings.IndexerState = IndexerState.Running;
            settings.IndexPriority = IndexingPriority.Normal;
            LoggerBase.Instance.AddRecord("Founded drives :");

            // Every drive is listed so that each one gets logged, but only fixed drives become
            // storages.
            foreach (DriveInfo drive in GetDrives(false))
            {
                LoggerBase.Instance.AddRecord(String.Format("Drive: {0} Type: {1}", drive.Name, drive.DriveType));
                if (drive.DriveType == DriveType.Fixed)
                {
                    StorageSettings newSettings = CreateSettings(drive.Name, VolumeID.GetStorageUri(drive.Name), _localId, false,
                                                                 DateTime.Now);
                    if (!settings.StoragesSettings.ContainsKey(newSettings.Name))
                    {
                        settings.StoragesSettings.Add(newSettings.Name, newSettings);
                    }
                }
            }

            LoggerBase.Instance.AddRecord("Forming black folders List");
            // Each special folder is added in its own try, so a folder whose lookup or add fails
            // is skipped without stopping the rest.
            try { settings.BlackList.Add(FormBlackUri(_localId, GetSpecialFolder(ShellApi.CSIDL.CSIDL_WINDOWS)), ""); } catch { }
            try { settings.BlackList.Add(FormBlackUri(_localId, GetSpecialFolder(ShellApi.CSIDL.CSIDL_PROGRAM_FILES)), ""); } catch { }

            try { settings.BlackList.Add(FormBlackUri(_localId, GetSpecialFolder(ShellApi.CSIDL.CSIDL_PROGRAM_FILESX86).Replace("(x86)", String.Empty)), ""); }
            catch { }

            try { settings.BlackList.Add(FormBlackUri(_localId, GetSpecialFolder(ShellApi.CSIDL.CSIDL_COOKIES)), ""); } catch { }
            try { settings.BlackList.Add(FormBlackUri(_localId, GetSpecialFolder(ShellApi.CSIDL.CSIDL_TEMPLATES)), ""); } catch { }
            try { settings.BlackList.Add(FormBlackUri(_localId, GetSpecialFolder(ShellApi.CSIDL.CSIDL_HISTORY)), ""); } catch { }
            try { settings.BlackList.Add(FormBlackUri(_localId, GetSpecialFolder(ShellApi.CSIDL.CSIDL_INTERNET_CACHE)), ""); } catch { }
            try { settings.BlackList.Add(FormBlackUri(_localId, GetSpecialFolder(ShellApi.CSIDL.CSIDL_CDBURN_AREA)), ""); } catch { }
            try { settings.BlackList.Add(FormBlackUri(_localId, GetSpecialFolder(ShellApi.CSIDL.CSIDL_COMMON_APPDATA)), ""); } catch { }

            // This entry is outside any try, so a failure here propagates out of
            // GetDefaultSettings. GetTempPath ends with a separator and GetDirectoryName drops it,
            // so "C:\Temp\" becomes "C:\Temp".
            settings.BlackList.Add(FormBlackUri(_localId, Path.GetDirectoryName(Path.GetTempPath())), "");
            LoggerBase.Instance.AddRecord("Forming supported extensions");
            // The list is '|' separated. For example, "txt|doc" gives two entries, and each
            // extension is stored as both key and value.
            string[] plainExts = FileUtilities.SupportedHubbleExtensions.Split('|');
            

            foreach (string plainExt in plainExts)
            {
                settings.ProcessedExt.Add(plainExt, plainExt);
            }
            return settings;
        }

        /// <summary>
        /// Builds the index URI from the subschema and the volume-based storage URI of the path.
        /// </summary>
        private static string FormBlackUri(String subSchema, string localPath)
        {
            return UriesComposer.FormDbIndexUri(subSchema, VolumeID.GetStorageUri(localPath));
        }

        /// <summary>
        /// Asks the shell for the folder path into a buffer with 255 characters of capacity,
        /// passing no owner window.
        /// </summary>
        private static string GetSpecialFolder(ShellApi.CSIDL folderCSIDL)
        {
            System.Text.StringBuilder path = new System.Text.StringBuilder(255);
            ShellApi.SHGetSpecialFolderPath(IntPtr.Zero, path, (int)folderCSIDL, 0);
            return path.ToString();
        }
    }
}
