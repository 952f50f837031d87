/*
 * Presents one local directory to the browser. Subfolders become new shell folders over the same
 * data provider, and files and folders become raw documents with meta information from that
 * provider. Drops go to the provider with this folder's storage uri as the target. Each call reads
 * the directory from disk again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using WilsonProgramming;

namespace Iveonik.Hubble
{
    /// <summary>
    /// A local folder as the browser shows it: its subfolders and files, and drops into it.
    /// </summary>
    public class FileSystemShellFolder : AbstractShellFolder
    {
        AbstractDataProvider _dataProvider;
        DirectoryInfo _directory;

        public FileSystemShellFolder(AbstractDataProvider dataProvider, DirectoryInfo directory)
        {
            _dataProvider = dataProvider;
            _directory = directory;
        }

        public override string DisplayName
        {
            get { return _directory.Name; }
        }

        public override string DirectoryStorageName
        {
            // The plain storage uri, not the db uri the passive extractor works with; drops use it
            // as their target.
            get { return _dataProvider.FormStorageUri(_directory.FullName); }
        }

        public override int IconIndex
        {
            // A new small system image list is made on each get.
            get { return new SysImageList(SysImageListSize.SHIL_SMALL).IconIndex(_directory.FullName, false); }
        }

        public override bool HasSubFolders
        {
            // Lists all subdirectories just to test for one.
            get { return _directory.GetDirectories().Length > 0; }
        }

        public override IList<AbstractShellFolder> GetSubFolders()
        {
            List<AbstractShellFolder> folders = new List<AbstractShellFolder>();
            // Unlike the passive extractor, this does not leave out reparse points.
            foreach (DirectoryInfo dir in _directory.GetDirectories())
            {
                folders.Add(new FileSystemShellFolder(_dataProvider, dir));
            }
            return folders;
        }

        public override IList<RawDocument> GetFiles()
        {
            List<RawDocument> files = new List<RawDocument>();
            foreach (FileInfo file in _directory.GetFiles())
            {
                files.Add(new FileSystemRawDocument(new FileSystemMetaInformation(_dataProvider, file)));
            }
            return files;
        }

        public override IList<RawDocument> GetFilesAndFolders()
        {
            List<RawDocument> items = new List<RawDocument>();
            foreach (FileSystemInfo item in _directory.GetFileSystemInfos())
            {
                // Directories come through here too, as FOLDER_OBJECT with size "0".
                items.Add(new FileSystemRawDocument(new FileSystemMetaInformation(_dataProvider, item)));
            }
            return items;
        }

        public override bool CanTakeDroppedObject(DragEventArgs e)
        {
            return _dataProvider.CanTakeDroppedObject(e);
        }

        public override void TakeDroppedObject(IntPtr hWnd, DragEventArgs e)
        {
            _dataProvider.TakeDroppedObject(hWnd, e, DirectoryStorageName);
        }
    }
}
