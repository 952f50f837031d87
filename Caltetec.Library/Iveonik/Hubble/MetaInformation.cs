/*
 * Describes one stored file or folder: its URIs, size as text, timestamps and extension.
 */
using System;

namespace Iveonik.Hubble
{
    public enum ObjectShellType
    {
        FILE_OBJECT,
        FOLDER_OBJECT
    }

    public class MetaInformation
    {
        public ObjectShellType ShellType;
        public string StorageUri;
        public string DisplayUri;
        public string Size;
        public DateTime CreationTime;
        public DateTime LastWriteTime;
        public string Extension;

        public MetaInformation()
        {
        }

        /// <summary>
        /// Field-by-field copy; all fields are strings, DateTime or enum values, so the two objects
        /// change independently afterwards. A null info throws NullReferenceException.
        /// </summary>
        public MetaInformation(MetaInformation info)
        {
            ShellType = info.ShellType;
            StorageUri = info.StorageUri;
            DisplayUri = info.DisplayUri;
            Size = info.Size;
            CreationTime = info.CreationTime;
            LastWriteTime = info.LastWriteTime;
            Extension = info.Extension;
        }
    }
}
