/*
 * Builds meta information from a local file or directory and gives raw documents that read the
 * file from disk. The local path is the DisplayUri, which both the shell item and Data use.
 */
using System.IO;
using WilsonProgramming;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Meta information of a local file or folder: StorageUri is the provider's db uri, DisplayUri the local path.
    /// </summary>
    public class FileSystemMetaInformation : MetaInformation
    {
        private ShellItem _shellObject;
        public ShellItem ShellObject
        {
            get
            {
                // Created on first use and then kept.
                if (_shellObject == null)
                    _shellObject = new ShellItem(DisplayUri);
                return _shellObject;
            }
        }

        public FileSystemMetaInformation(AbstractDataProvider provider, FileSystemInfo info)
        {
            // Only an existing directory counts as a folder; a missing path becomes a file object.
            bool isFolder = (info.Attributes & FileAttributes.Directory) == FileAttributes.Directory && info.Exists;
            ShellType = isFolder ? ObjectShellType.FOLDER_OBJECT : ObjectShellType.FILE_OBJECT;
            StorageUri = provider.FormDbStorageUri(info.FullName);
            DisplayUri = info.FullName;
            Extension = isFolder ? string.Empty : info.Extension.ToLower();
            // For a missing path, Size and the times keep their defaults.
            if (info.Exists)
            {
                // Folders get size "0". The cast holds because an existing DirectoryInfo was
                // already taken as a folder.
                Size = isFolder ? "0" : ((FileInfo)info).Length.ToString();
                CreationTime = info.CreationTime;
                LastWriteTime = info.LastWriteTime;
            }
        }
    }

    /// <summary>
    /// A local file; Data reads its bytes.
    /// </summary>
    public class FileSystemRawDocument : RawDocument
    {
        public FileSystemRawDocument(MetaInformation info)
        {
            MetaInformation = info;
        }

        public override byte[] Data
        {
            // Reads the whole file on each get; nothing is cached.
            get { return File.ReadAllBytes(MetaInformation.DisplayUri); }
        }
    }
}
