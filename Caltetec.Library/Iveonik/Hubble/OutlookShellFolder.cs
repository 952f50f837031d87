/*
 * Presents an Outlook folder to the browser; with a null folder it is the top level that holds
 * Outlook's root folders. Subfolders become new shell folders that share the provider and the name
 * space. Mails come from the data provider, which this code casts to OutlookDataProvider. The
 * folder's storage uri joins the store id and the folder entry id with a slash, and drops are
 * passed to the provider with that uri.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Iveonik.Hubble
{
    /// <summary>
    /// An Outlook folder as the browser shows it (no folder: all of Outlook): its subfolders and mails.
    /// </summary>
    public class OutlookShellFolder : AbstractShellFolder
    {
        AbstractDataProvider _dataProvider;
        OutlookBindingNameSpace _nameSpace;
        OutlookBindingFolder _folder;

        public OutlookShellFolder(AbstractDataProvider dataProvider, OutlookBindingNameSpace nameSpace, OutlookBindingFolder folder)
        {
            _dataProvider = dataProvider;
            _nameSpace = nameSpace;
            _folder = folder;
        }

        public override string DisplayName
        {
            // The last part of the folder's backslash path, e.g. "Inbox" for "Mailbox\Inbox". When
            // the path has no backslash, LastIndexOf gives -1, so the whole path is used.
            get { return _folder == null ? "Outlook" : _folder.FolderFullPath.Substring(_folder.FolderFullPath.LastIndexOf('\\') + 1); }
        }

        public override string DirectoryStorageName
        {
            // A plain storage uri, not a db uri; empty at the top level, which has no folder ids.
            get { return _folder == null ? string.Empty : _dataProvider.FormStorageUri(OutlookDataProvider.FullPath(_folder.StoreID, _folder.FolderEntryId)); }
        }

        /// <summary>
        /// No icon of the system's list stands for an Outlook folder: the first one.
        /// </summary>
        public override int IconIndex
        {
            get { return 0; }
        }

        public override bool HasSubFolders
        {
            // Builds the whole list of subfolder objects just to test for one.
            get { return GetSubFolders().Count > 0; }
        }

        IEnumerable<OutlookBindingFolder> SubFolders()
        {
            return _folder == null ? _nameSpace.RootFolders : _folder.SubFolders;
        }

        public override IList<AbstractShellFolder> GetSubFolders()
        {
            List<AbstractShellFolder> folders = new List<AbstractShellFolder>();
            foreach (OutlookBindingFolder folder in SubFolders())
            {
                folders.Add(new OutlookShellFolder(_dataProvider, _nameSpace, folder));
            }
            return folders;
        }

        public override IList<RawDocument> GetFiles()
        {
            // The top level holds only folders, no mails.
            if (_folder == null)
                return new List<RawDocument>();
            return ((OutlookDataProvider)_dataProvider).GetMailDocuments(_folder);
        }

        public override IList<RawDocument> GetFilesAndFolders()
        {
            List<RawDocument> items = new List<RawDocument>();
            foreach (OutlookBindingFolder folder in SubFolders())
            {
                // Folders come first, as documents without a mail, and the mails follow.
                items.Add(new OutlookRawDocument(new OutlookMetaInformation(_dataProvider, folder), null));
            }
            items.AddRange(GetFiles());
            return items;
        }

        public override bool CanTakeDroppedObject(DragEventArgs e)
        {
            // With the Outlook data provider this returns false.
            return _dataProvider.CanTakeDroppedObject(e);
        }

        public override void TakeDroppedObject(IntPtr hWnd, DragEventArgs e)
        {
            _dataProvider.TakeDroppedObject(hWnd, e, DirectoryStorageName);
        }
    }
}
