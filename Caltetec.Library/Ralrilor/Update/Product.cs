/*
 * Describes one updatable package as a node of the journal tree: XML-mapped identity, target
 * version, hash, size and installer arguments, plus child products. Its state questions are
 * answered live rather than stored. CurrentVersion reads the installed version from the registry
 * under HKLM, Installed compares that with NewVersion, and Downloaded checks the local file
 * against Hash. BeUpdate combines Installed with the OldVersion recorded when the journal was
 * formed. Local and remote paths come from UpdaterEnvironment.
 */
using System;
using System.Collections.Generic;

using Microsoft.Win32;

using System.Xml.Serialization;

using Ralrilor.Common;

namespace Ralrilor.Update
{
    public class Product
    {
        [XmlAttribute]
        public string ID = "";

        [XmlIgnore]
        public string Caption = "";

        [XmlIgnore]
        public string Manifest = "";

        /// <summary>
        /// Written as the Version attribute and parsed with System.Version in Installed, so it
        /// needs at least two numeric parts, such as 1.2 or 1.2.3.4.
        /// </summary>
        [XmlAttribute("Version")]
        public string NewVersion = "0.0.0.0";

        /// <summary>
        /// Set by Journal.ProcessJournal to the version installed when the journal was formed;
        /// NullVersion means the product was absent at that time.
        /// </summary>
        [XmlAttribute]
        public string OldVersion = "0.0.0.0";

        [XmlAttribute]
        public string Hash = "";

        [XmlAttribute]
        public int Size = 0;

        [XmlAttribute]
        public string CommandLine = "/FamilyUpdater";

        [XmlIgnore]
        public bool BeUpdate
        {
            get
            {
                return !Installed && OldVersion != UpdaterEnvironment.Instance.NullVersion;
            }
        }

        /// <summary>
        /// Opens ProductsNode, then the subkey named by ID, and returns its VersionKeyName value; a
        /// missing key or a non-string value yields NullVersion.
        /// </summary>
        [XmlIgnore]
        public string CurrentVersion
        {
            get
            {
                RegistryKey superKey = Registry.LocalMachine;
                superKey = superKey.OpenSubKey(UpdaterEnvironment.Instance.ProductsNode);
                if (superKey == null)
                    return UpdaterEnvironment.Instance.NullVersion;
                RegistryKey productsKey = superKey;
                superKey = superKey.OpenSubKey(ID);
                productsKey.Close();

                if (superKey == null)
                    return UpdaterEnvironment.Instance.NullVersion;

                string version = superKey.GetValue(UpdaterEnvironment.Instance.VersionKeyName) as string;
                superKey.Close();

                if (version != null)
                    return version;
                else
                    return UpdaterEnvironment.Instance.NullVersion;
            }

            set
            {
                RegistryKey superKey = Registry.LocalMachine;
                superKey = superKey.CreateSubKey(UpdaterEnvironment.Instance.ProductsNode);
                superKey = superKey.OpenSubKey(ID);
            }
        }

        [XmlIgnore]
        public bool Downloaded
        {
            // Side effect: a file whose MD5 does not match Hash is deleted before false is
            // returned. An IOException also counts as not downloaded.
            get
            { 
                try
                {
                    if (!Md5Utils.CheckFile(LocalPath, Hash))
                    {
                        System.IO.File.Delete(LocalPath);
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (System.IO.IOException)
                {
                    return false;
                }
            }
        }

        [XmlIgnore]
        public bool Installed
        {
            get
            {
                Version newVersion = new Version(NewVersion);
                Version curVersion = new Version(CurrentVersion);

                if (CurrentVersion == UpdaterEnvironment.Instance.NullVersion)
                    return false;

                return curVersion >= newVersion;
            }
        }

        /// <summary>
        /// Each child is serialized as a nested Product element, so the tree can be arbitrarily
        /// deep.
        /// </summary>
        [XmlElement("Product")]
        public List<Product> SubProducts = new List<Product>();

        public string LocalPath
        {
            get
            {
                return UpdaterEnvironment.Instance.GetLocalPath(this);
            }
        }

        public string RemotePath
        {
            get
            {
                return UpdaterEnvironment.Instance.GetRemotePath(this);
            }
        }
    }
}
