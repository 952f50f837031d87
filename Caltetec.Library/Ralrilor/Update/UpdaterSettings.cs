/*
 * XML-serializable defaults for the updater: file names, registry node and value names, the update
 * server address, the updater's own product ID and a path pattern. Field names serve as element
 * names, since no attributes rename them. Fields marked XmlIgnore keep these defaults whatever a
 * settings file contains.
 */
using System;
using System.Xml.Serialization;

namespace Ralrilor.Update
{
    [Serializable, XmlRoot("Settings")]
    public class UpdaterSettings
    {
        public string UpdateInfoFileName = "Update.info";
        public string JounalFileName = "Updater.journal";
        public string IntallerFileName = "Install.exe";
        public string XmlSchemeFileName = "Update.xsd";
        public string VersionKeyName = "Version";

        public string ServerURI = @"http://update.ralrilor.example/";
        [XmlIgnore]
        public string RunOnceNode = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
        public string RunOnceKeyName = "FamilyUpdater";
        public string RebootKeyName = "InstallationResult";
        public string ProductsNode = "Software\\RalriLor Technologies GmbH";

        public string SelfID = "FamilyUpdater";

        [XmlIgnore]
        public string NullVersion = "0.0.0.0";
        public string RebootKeyValue = "SUCCESSFULLY_RESTART_NEED";

        public string PathPattern = "{0}{1}{2}{3}_{4}_{5}";
    }
}
