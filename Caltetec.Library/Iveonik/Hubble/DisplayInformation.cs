using System;
using System.Drawing;

namespace Iveonik.Hubble
{
    /// <summary>
    /// What a browser shows for a storage object: name, dates, icon and where it is.
    /// </summary>
    public class DisplayInformation
    {
        public string DisplayName;
        public string StorageUri;
        public string LocalPath;
        public string Extension;
        public string ImageId;
        public Bitmap Icon;
        public bool IsLocal;
        public DateTime Created;
        public DateTime Modified;
        public ObjectShellType ShellType;

        /// <summary>
        /// Only the name is set here. The other fields keep their defaults (null icon,
        /// DateTime.MinValue dates) until the provider fills them.
        /// </summary>
        public DisplayInformation(string name)
        {
            DisplayName = name;
        }
    }
}
