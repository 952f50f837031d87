/*
 * Serves a local folder as a storage: it turns stored URIs into local paths, builds display data
 * and cached shell icons for files, folders, archive entries and shell items, and runs copy,
 * delete, shortcut and drop actions through the shell. A database URI is reduced to an encoded
 * storage URI and then to a local path; a '?' in that path marks an entry inside an archive, and
 * most methods act on the part before it. StartWatchingForStorage starts a background thread that
 * waits for the connection folder, then has the parent connector create its extractors and raises
 * the storage-connected event. Icons come from one lazily made system image list and are cached
 * under a key per extension, folder name or program file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.Windows.Forms;
using WilsonProgramming;
using System.Runtime.InteropServices;
using System.Threading;
using Dolinay;
using Ralrilor.Common;
using ShellLib;
using File = System.IO.File;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Bit flags, so values are combined with bitwise OR; ILD_NORMAL is zero and adds nothing to a
    /// combination.
    /// </summary>
    [Flags]
    public enum ImageListDrawItemConstants
    {
        ILD_NORMAL = 0x0,
        ILD_TRANSPARENT = 0x1,
        ILD_BLEND25 = 0x2,
        ILD_SELECTED = 0x4,
        ILD_MASK = 0x10,
        ILD_IMAGE = 0x20,
        ILD_ROP = 0x40,
        ILD_OVERLAYMASK = 0xF00,
        ILD_PRESERVEALPHA = 0x1000,
        ILD_SCALE = 0x2000,
        ILD_DPISCALE = 0x4000,
    }

    /// <summary>
    /// Sizes of the shell's system image list; the provider asks for SHIL_SMALL or SHIL_EXTRALARGE
    /// when it creates its list.
    /// </summary>
    public enum SysImageListSize : int
    {
        SHIL_LARGE = 0x0,
        SHIL_SMALL = 0x1,
        SHIL_EXTRALARGE = 0x2,
        SHIL_SYSSMALL = 0x3,
        SHIL_JUMBO = 0x4,
    }

    public delegate void DeviceChangedEventHandler(object sender, Win32_DriveInsertEventArgs e);

    public class FileSystemDataProvider : AbstractDataProvider
    {
        /// <summary>
        /// Marker text that identifies a URI as a virtual shell item rather than a path;
        /// IsVirtualItem only checks that the URI contains it.
        /// </summary>
        public static readonly string VirtualIndentificator = @"{64ED6E8B-0CBF-4afa-A294-7155CB772D1F}";
        /// <summary>
        /// Separates an archive's own path from the entry inside it, e.g. "C:\a\b.zip?docs\x.txt".
        /// </summary>
        private const char ArchSep = '?'; // archive separator to displaying

            
        public override string Name
        {
            get
            {
                return _providerId;
            }
        }

        /// <summary>
        /// Icon cache keyed by GetImageExtension; only non-null bitmaps are stored, so a failed
        /// lookup is retried on the next call.
        /// </summary>
        private Dictionary<string, Bitmap> _extensions = new Dictionary<string, Bitmap>();

        string _providerId = "FileSystemDataProvider";

        public override AbstractHubbleConnector Parent
        {
            get { return _parent; }
        }

        AbstractHubbleConnector _parent;

        /// <summary>
        /// Milliseconds to sleep between checks for the connection folder.
        /// </summary>
        int threadTimeOut = 10000;
        /// <summary>
        /// Counts down once per failed check and is not reset, so it also decides afterwards
        /// whether the search succeeded.
        /// </summary>
        int maxAttempts = 10;

        Thread _th;

        string _connection;

        /// <summary>
        /// Created on the first icon request; both GetIcon and GetBitmapByID share it, so the size
        /// chosen by whichever runs first is kept for later calls.
        /// </summary>
        SysImageList systemImages;

        /// <summary>
        /// Random name stem for the temporary files used to look up icons by extension, so each
        /// provider instance uses its own file names.
        /// </summary>
        string tmpbody = Guid.NewGuid().ToString();

        public FileSystemDataProvider(string providerId, string connectionString, AbstractHubbleConnector parent)
        {
            _providerId = providerId;
            _connection = connectionString;
            _parent = parent;

            // Subscribes this instance to the shared drive watcher for device removals.
            VolumeID.Instance.DriveWatcher.DeviceRemoved += new DriveDetectorEventHandler(DriveWatcher_DeviceRemoved);
        }

        public override void StartWatchingForStorage()
        {
            ActivateWatchingForConnection();
        }

        void DriveWatcher_DeviceRemoved(object sender, DriveDetectorEventArgs e)
        {
        }

        /// <summary>
        /// Aborts the search thread if it is still running; any exception from the abort is
        /// swallowed, so calling this with no thread or a finished thread does nothing.
        /// </summary>
        public override void StopWatchingForStorage()
        {
            try
            {
                if (_th != null && _th.IsAlive)
                {
                    _th.Abort();
                }
            }
            catch
            { }
        }

        void ActivateWatchingForConnection()
        {
            // Each call replaces _th, so StopWatchingForStorage can only stop the most recently
            // started search.
            _th = new Thread(LookForConnection);
            // A background thread does not keep the process alive while it is still waiting for
            // the folder.
            _th.IsBackground = true;
            _th.Priority = ThreadPriority.Lowest;
            _th.Start();
        }

        /// <summary>
        /// Polls for the connection folder, sleeping threadTimeOut between checks. Example: the
        /// folder appears during the third sleep, so maxAttempts has dropped from 10 to 7; the loop
        /// then ends, 7 &gt; 0, and the connector's extractors are created before
        /// OnStorageConnected is raised.
        /// </summary>
        void LookForConnection()
        {
            while (!Directory.Exists(_connection))
            {
                if (maxAttempts == 0)
                    break;

                LoggerBase.Instance.AddRecord(string.Format("Connection {0} searching. Left {1} attemps", _connection, maxAttempts.ToString()));
                Thread.Sleep(threadTimeOut);
                maxAttempts--;
            }

            if (maxAttempts > 0)
            {
                LoggerBase.Instance.AddRecord(_connection + " connected");
                // Extractors are created before the event is raised, so handlers of the event can
                // rely on them.
                _parent.InitializeExtractors();

                OnStorageConnected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Requires both a resolvable local path and an existing file or folder; for an archive
        /// entry GetFile checks only the archive itself.
        /// </summary>
        public override bool CheckExistsInStorage(MetaInformation info)
        {
            string path = GetLocalPathFromDbUri(info.StorageUri);
            if (path != null)
            {
                FileSystemInfo file = GetFile(GetEncodedUriFromDbUri(info.StorageUri));
                if (file != null)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Wraps the local path in FileSystem meta information without checking that the file
        /// exists; null comes back only when the URI gives no local path.
        /// </summary>
        public override RawDocument GetRawDocumentFromStorage(MetaInformation info)
        {
            string path = GetLocalPathFromDbUri(info.StorageUri);
            if (path != null)
            {
                FileSystemMetaInformation meta = new FileSystemMetaInformation(this, new FileInfo(path));

                return new FileSystemRawDocument(meta);
            }
            return null;
        }

        public override RawDocument GetRawDocumentFromStorage(string StorageUri)
        {
            string path = GetLocalPathFromDbUri(StorageUri);
            if (path != null)
            {
                FileSystemMetaInformation meta = new FileSystemMetaInformation(this, new FileInfo(path));

                return new FileSystemRawDocument(meta);
            }
            return null;
        }

        /// <summary>
        /// Keeps the archive path and only the first folder of the inner path. Example:
        /// "C:\a\b.zip?inner\x.txt" takes "inner\x.txt" after the last '?', cuts it to "inner", and
        /// returns "C:\a\b.zip\inner"; a path without '?' is returned unchanged.
        /// </summary>
        private string GetPathFromArchiveUri(string path)
        {
            if (path.Contains(ArchSep))
            {
                string fileName = path.Substring(path.LastIndexOf(ArchSep) + 1);
                if (fileName.Contains('\\'))
                {
                    fileName = fileName.Substring(0, fileName.IndexOf('\\'));
                }
                path = String.Format(@"{0}\{1}", path.Remove(path.LastIndexOf(ArchSep)), fileName);
            }
            return path;
        }

        /// <summary>
        /// Opens the item with its associated program through the shell; an archive entry opens the
        /// whole archive, and any failure is ignored.
        /// </summary>
        public override void OpenUri(string StorageUri)
        {
            try
            {
                string path = GetLocalPathFromEncodedStorageUri(StorageUri);
                if (path.Contains(ArchSep)) // it is open file inner archive
                {
                    path = path.Substring(0, path.IndexOf(ArchSep));
                }
                ProcessStartInfo sInfo = new ProcessStartInfo();
                sInfo.FileName = path;
                sInfo.UseShellExecute = true;
                Process.Start(sInfo);
            }
            catch
            {
            }
        }

        public override bool IsLocal(string EncodedStorageUri)
        {
            return IsLocal(GetFile(EncodedStorageUri));
        }

        /// <summary>
        /// Cuts the path at the first '?' so archive entries resolve to their archive, then returns
        /// a FileInfo for a file, a DirectoryInfo for a folder, or null when neither exists.
        /// </summary>
        FileSystemInfo GetFile(string EncodedStorageUri)
        {
            string path = GetLocalPathFromEncodedStorageUri(EncodedStorageUri);

            if (path != null)
            {
                if (path.Contains(ArchSep))
                {
                    path = path.Substring(0, path.IndexOf(ArchSep));
                }
                if (File.Exists(path))
                {
                    return new FileInfo(path);
                }
                if (Directory.Exists(path))
                    return new DirectoryInfo(path);
                return null;
            }
            return null;
        }

         /// <summary>
         /// File.Exists is false for folders, so only existing files count as local.
         /// </summary>
         bool IsLocal(FileSystemInfo file)
        {
            if (file == null)
                return false;
            return File.Exists(file.FullName);
        }

        public override string GetName(string EncodedStorageUri)
        {
            return GetName(GetFile(EncodedStorageUri));
        }

        /// <summary>
        /// Folders keep their full name; files lose the extension, e.g. "report.docx" gives
        /// "report".
        /// </summary>
        string GetName(FileSystemInfo file)
        {
            if (isDirectory(file))
            {
                return file.Name;
            }
            return Path.GetFileNameWithoutExtension(file.FullName);
        }

        bool isDirectory(FileSystemInfo file)
        {
            if ((file.Attributes & FileAttributes.Directory) != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the lower-case extension with its dot, e.g. ".txt"; virtual items have no
        /// extension and get an empty string.
        /// </summary>
        public override string GetExtension(MetaInformation info)
        {
            if (!IsVirtualItem(info.StorageUri))
            {
                string uri = GetEncodedUriFromDbUri(info.StorageUri);
                return GetExtension(GetFile(uri));
            }

            return string.Empty;
        }
        string GetExtension(FileSystemInfo file)
        {
            return file.Extension.ToLower();
        }

        /// <summary>
        /// Builds the icon cache key: the extension for ordinary files, a fixed marker for files
        /// without extension, the folder name plus a fixed marker for folders, and the whole file
        /// name for .exe and .lnk files, which can each carry their own icon.
        /// </summary>
        string GetImageExtension(FileSystemInfo file)
        {
            string extension_ = file.Extension;
            if (String.IsNullOrEmpty(extension_))     //Folder:  { 5EEB255733234c4dBECF9A128E896A1E }
            {
                if ((file.Attributes & FileAttributes.Directory) != 0)
                {
                    extension_ = file.Name + "5EEB255733234c4dBECF9A128E896A1E";
                }
                else
                {
                    extension_ = "F9EB930C78D2477c80A51945D505E9C4";
                }
            }
            else if (extension_.Equals(".exe", StringComparison.InvariantCultureIgnoreCase) ||
                     extension_.Equals(".lnk", StringComparison.InvariantCultureIgnoreCase))
            {
                extension_ = file.Name;
            }
            return extension_;
        }

        /// <summary>
        /// Looks up the icon only on a cache miss; a failed icon conversion yields null, which is
        /// returned but not cached.
        /// </summary>
        Bitmap GetIcon(FileSystemInfo file)
        {
            if (systemImages == null)
            {
                systemImages = new SysImageList(SysImageListSize.SHIL_SMALL);
            }
            
            string extension_ = GetImageExtension(file);
            
                if (!_extensions.ContainsKey(extension_))
                {
                    int index = systemImages.IconIndex(file.FullName, false);
                    Bitmap bmp;
                    try
                    {
                        Icon icon = systemImages.Icon(index);
                        bmp = icon.ToBitmap();
                    }
                    catch
                    {
                        bmp = null;
                    }
                    if(bmp != null)
                    _extensions.Add(extension_, bmp);
                    return bmp;
                }
               
            return _extensions[extension_];
        }

        /// <summary>
        /// Gets an icon for an extension alone by creating an empty temporary file
        /// "&lt;tmpbody&gt;&lt;extension&gt;" in the temp folder, reading its icon and deleting it;
        /// the result is cached under the extension like any file.
        /// </summary>
        Bitmap GetIcon(string extension)
        {
            string iconPath = Path.Combine(Path.GetTempPath(), tmpbody + extension);
            FileUtilities.WriteDataToFileWithPermitions(iconPath, "");

            FileInfo info = new FileInfo(iconPath);
            Bitmap icon = GetIcon(info);
            File.Delete(iconPath);

            return icon;
        }

        /// <summary>
        /// Non-virtual URIs are resolved through the local path; virtual ones need
        /// FileSystemMetaInformation to reach the shell item, and other meta types get null.
        /// </summary>
        public override DisplayInformation GetDisplayInformation(MetaInformation information)
        {
            if (!IsVirtualItem(information.StorageUri))
            {                
                return GetInfoForLocalByPath(information);
            }
            else if (information is FileSystemMetaInformation)
            {
                return GetInfoForVirtualItem((information as FileSystemMetaInformation).ShellObject, information);
            }
            return null; 
        }

        /// <summary>
        /// Virtual items are never local, have no extension or local path, and use their system
        /// image index as ImageId.
        /// </summary>
        DisplayInformation GetInfoForVirtualItem(ShellItem item, MetaInformation info)
        {
            ObjectShellType shellType = ObjectShellType.FILE_OBJECT;
            if (item.IsFolder)
            {
                shellType = ObjectShellType.FOLDER_OBJECT;
            }
            DisplayInformation display = new DisplayInformation(item.DisplayName);
            display.Created = info.CreationTime;
            display.Extension = string.Empty;
            display.Icon = GetBitmapByID(item.IconIndex);
            display.ImageId = item.IconIndex.ToString();
            display.IsLocal = false;
            display.LocalPath = string.Empty;
            display.Modified = info.LastWriteTime;
            display.ShellType = shellType;
            display.StorageUri = FormVirtualDirectoryStorageUri(item);

            return display;
        }

        /// <summary>
        /// Returns null when the index has no icon, since any exception is swallowed.
        /// </summary>
        Bitmap GetBitmapByID(int id)
        {
            if (systemImages == null)
                systemImages = new SysImageList(SysImageListSize.SHIL_EXTRALARGE);

            Bitmap icon = null;
            try
            {
                icon = systemImages.Icon(id).ToBitmap();
            }
            catch
            { }

            return icon;
        }

        /// <summary>
        /// Joins path and display name with "::"; an item without path uses its display name twice,
        /// e.g. "Network::Network".
        /// </summary>
        public static string FormVirtualDirectoryStorageUri(ShellItem item)
        {
            if (String.IsNullOrEmpty(item.Path))
                return String.Format("{0}::{1}", item.DisplayName, item.DisplayName);

            return String.Format("{0}::{1}", item.Path, item.DisplayName);
        }

        /// <summary>
        /// Builds display data from the local path; any exception is logged and gives null, as does
        /// a path that no longer exists.
        /// </summary>
        DisplayInformation GetInfoForLocalByPath(MetaInformation info)
        {
            try
            {
                string path = GetLocalPathFromDbUri(info.StorageUri);

                if (path != null)
                {
                    DisplayInformation display;
                    String uri = info.StorageUri;                    
                    
                    FileSystemInfo file = GetFile(GetEncodedUriFromDbUri(info.StorageUri));
                    
                    if (file == null)
                        return null;

                    ObjectShellType shellType = ObjectShellType.FILE_OBJECT;
                    if (isDirectory(file))
                    {
                        shellType = ObjectShellType.FOLDER_OBJECT;
                        // Folders are reported with their local path as StorageUri, files keep the
                        // database URI.
                        uri = path;
                    }

                    if (!path.Contains(ArchSep))
                    {
                        display = new DisplayInformation(GetName(file));
                        display.Extension = GetExtension(file);
                        display.ImageId = GetImageExtension(file);
                        display.Icon = GetIcon(file);
                        display.LocalPath = path;
                    }
                    else
                    {
                        #region ArchiveFileSystem
                        // A path that ends in its first '?' names the archive itself, so the
                        // separator is dropped.
                        if (path.Length == path.IndexOf(ArchSep) + 1)
                            path = path.Substring(0, path.IndexOf(ArchSep));

                        // Takes the name after the last backslash and then after the last '?'.
                        // Example: "C:\a\b.zip?x.TXT" gives "b.zip?x.TXT", then "x.TXT"; the local
                        // path becomes "C:\a\b.zip\x.TXT" and the extension ".txt".
                        string fileName = path.Substring(path.LastIndexOf(@"\") + 1);
                        if (fileName.Contains(ArchSep))
                        {
                            fileName = fileName.Substring(fileName.LastIndexOf(ArchSep)+1);
                        }
                        display = new DisplayInformation(fileName);

                        display.LocalPath = path.Replace(new string(ArchSep, 1), @"\");

                        int dots = display.DisplayName.LastIndexOf('.');
                        if (dots < 0)
                        {
                            // Entries without a dot get ".unknown" as extension, image key and
                            // icon lookup.
                            display.Extension = ".unknown";
                        }
                        else
                        {
                            display.Extension = display.DisplayName.Substring(dots).ToLower();
                        }
                        display.ImageId = display.Extension;
                        display.Icon = GetIcon(display.Extension);
                        #endregion
                    }

                    // For an archive entry this reports whether the archive file exists.
                    bool isLocal = IsLocal(file);

                    display.Created = info.CreationTime;
                    display.IsLocal = isLocal;
                    display.Modified = info.LastWriteTime;
                    display.ShellType = shellType;
                    display.StorageUri = uri;

                    return display;
                }
                return null;
            }
            catch (Exception ex)
            {
                LoggerBase.Instance.AddRecord(ex);
                return null;
            }
        }



        private bool IsVirtualItem(string uri)
        {
            return uri.Contains(VirtualIndentificator);
        }

        public override string GetLocalPath(string StorageUri)
        {
            return GetLocalPathFromEncodedStorageUri(StorageUri);
        }

        /// <summary>
        /// All URI-to-path conversions go through VolumeID; GetLocalPathFromDbUri first strips the
        /// database part with UriesComposer.
        /// </summary>
        private string GetLocalPathFromEncodedStorageUri(string encodedUri)
        {
            return VolumeID.StorageUriToLocalUri(encodedUri);
        }

        string GetLocalPathFromDbUri(string dbUri)
        {
            return GetLocalPathFromEncodedStorageUri(GetEncodedUriFromDbUri(dbUri));
        }

        private string GetEncodedUriFromDbUri(string dbUri)
        {
            return UriesComposer.GetStorageUri(dbUri);
        }

        /// <summary>
        /// Reverse of GetLocalPathFromDbUri: full path to storage URI via VolumeID, then combined
        /// with the provider id into the database form.
        /// </summary>
        public override string FormDbStorageUri(string FullPath)
        {
            return UriesComposer.FormDbIndexUri(_providerId,FormStorageUri(FullPath));
        }

        public override string FormStorageUri(string FullPath)
        {
            return VolumeID.GetStorageUri(FullPath);
        }

        public override void Create(string localPath, byte[] buffer)
        {
            // FileMode.Create replaces an existing file, so its old content is lost.
            using (FileStream stream = new FileStream(localPath, FileMode.Create))
            {

                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(buffer);
                    writer.Flush();
                }
            }
        }

        public override void Copy(IntPtr hWnD, string oldStorageUri,string newStorageUri)
        {
            FileSystemInfo newPosition = new FileInfo(GetLocalPath(newStorageUri));
            FileSystemInfo oldPosition = new FileInfo(GetLocalPath(oldStorageUri));

            Copy(hWnD, oldPosition, newPosition);
        }

        /// <summary>
        /// Passes one source and one destination, which satisfies the equal-length check in
        /// ExecuteShellOperation.
        /// </summary>
        void Copy(IntPtr hWnd,FileSystemInfo oldPosition, FileSystemInfo newPosition)
        {
            ExecuteShellOperation(hWnd, new[] { oldPosition.FullName }, new[] { newPosition.FullName }, ShellFileOperation.FileOperations.FO_COPY);
        }

        public override void Remove(IntPtr hWnD, string StorageUri)
        {
            string localPath = GetLocalPath(StorageUri);

            Remove(hWnD, new FileInfo(localPath));
        }

        void Remove(IntPtr hWnD, FileSystemInfo file)
        {
            ExecuteShellOperation(hWnD, new[] { file.FullName }, null, ShellFileOperation.FileOperations.FO_DELETE);
        }

        /// <summary>
        /// Runs the shell operation only when the arrays fit it: copy and move need non-empty
        /// arrays of equal length, paired by index, and delete needs a non-empty source. Any other
        /// operation leaves canOperate false and does nothing.
        /// </summary>
        void ExecuteShellOperation(IntPtr handle, string[] source, string[] destination,
            ShellFileOperation.FileOperations operation)
        {
            bool canOperate = false;

            switch (operation)
            {
                case ShellFileOperation.FileOperations.FO_COPY:
                    canOperate = CanMakeCopyMoveOperation(source, destination);
                    break;

                case ShellFileOperation.FileOperations.FO_DELETE:
                    canOperate = CanMakeDeleteOperation(source);
                    break;

                case ShellFileOperation.FileOperations.FO_MOVE:
                    canOperate = CanMakeCopyMoveOperation(source, destination);
                    break;
            }
            if (canOperate)
            {
                ShellFileOperation shOp = new ShellFileOperation();
                shOp.Operation = operation;

                shOp.OwnerWindow = handle;
                shOp.SourceFiles = source;
                shOp.DestFiles = destination;

                shOp.DoOperation();


            }
        }

        bool CanMakeCopyMoveOperation(string[] source, string[] destination)
        {
            if (source != null && destination != null && source.Length > 0 && destination.Length > 0 && source.Length == destination.Length)
            {
                return true;
            }
            return false;
        }

        bool CanMakeDeleteOperation(string[] source)
        {
            if (source != null && source.Length > 0)
            {
                return true;
            }
            return false;
        }

        public override void CreateShortcut(string StorageUri, string ShortcutStorageUri)
        {
            FileSystemInfo file = new FileInfo(GetLocalPath(StorageUri));
            FileSystemInfo destPath = new DirectoryInfo(GetLocalPath(ShortcutStorageUri));

            var shortcutName = Path.GetFileNameWithoutExtension(file.FullName);

            CreateShortcut(destPath, file, shortcutName);
        }

        /// <summary>
        /// Creates the shortcut only when the target is not a folder and the destination is one;
        /// its name is the given name plus " Shortcut".
        /// </summary>
        void CreateShortcut(FileSystemInfo destPath, FileSystemInfo file, string shortcutName)
        {
            if ((file.Attributes & FileAttributes.Directory) == 0 && (destPath.Attributes & FileAttributes.Directory) != 0)
            {
                Link.Update(destPath.FullName, file.FullName, String.Format("{0} Shortcut", shortcutName), true);
            }
        }

        #region Droping
        /// <summary>
        /// Accepts only drags that carry a list of file paths.
        /// </summary>
        public override bool CanTakeDroppedObject(DragEventArgs e)
        {
            if(e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each dropped item keeps its file name under the destination folder, e.g. "D:\x\a.txt"
        /// dropped on "C:\t" becomes "C:\t\a.txt".
        /// </summary>
        public override void TakeDroppedObject(IntPtr hWnd, DragEventArgs e, string destStorageUri)
        {
            string destPath = GetLocalPath(destStorageUri);
            string[] items = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (items != null && items.Length > 0)
            {
                string[] destItems = new string[items.Length];

                int i = 0;
                foreach (string item in items)
                {
                    destItems[i] = Path.Combine(destPath, Path.GetFileName(item));
                    i++;
                }

                // AND with its own negation keeps the lowest set bit. Example: Copy|Move (3) & -3
                // gives 1, so copy wins; Move|Link (6) & -6 gives 2, so move. Effects where none
                // of the three is the lowest bit fall through and nothing is done.
                switch (e.AllowedEffect & (DragDropEffects)(-(int)e.AllowedEffect)) // the first allowed of copy, move and link
                {
                    case DragDropEffects.Copy:
                        ExecuteShellOperation(hWnd, items, destItems, ShellFileOperation.FileOperations.FO_COPY);
                        break;
                    case DragDropEffects.Move:
                        ExecuteShellOperation(hWnd, items, destItems, ShellFileOperation.FileOperations.FO_MOVE);
                        break;
                    case DragDropEffects.Link:

                        FileSystemInfo destSystemItem = new DirectoryInfo(destPath);

                        foreach (string item in items)
                        {
                            FileSystemInfo systemItem = new FileInfo(item);
                            
                            // Shortcut names here keep the extension, e.g. "a.txt Shortcut",
                            // unlike the public CreateShortcut, which drops it.
                            CreateShortcut(destSystemItem, systemItem, Path.GetFileName(item));
                        }
                        break;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Settings for a folder watch: the folder, whether all change events are wanted and whether
    /// subfolders are included; the values are fixed at construction.
    /// </summary>
    public class DirectoryWatch
    {
        public string DirectoryName
        {
            get { return _dirName; }
        }

        public bool ListenAllEvents
        {
            get { return _allEvents; }
        }

        public bool IncludeSubdirs
        {
            get { return _subdirs; }
        }

        string _dirName;
        bool _allEvents;
        bool _subdirs;

        public DirectoryWatch(string dirName, bool listenAllEvents, bool includeSubDirs)
        {
            _dirName = dirName;
            _allEvents = listenAllEvents;
            _subdirs = includeSubDirs;
        }
    }
}
