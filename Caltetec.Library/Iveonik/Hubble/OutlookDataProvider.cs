using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Ralrilor.Common;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Data provider of the running Outlook, through the Outlook binding: a mail's or folder's storage uri
    /// is its store's and its own EntryID ("StoreID/EntryID"), by which the binding finds it again.
    /// A mail store offers no create, copy, remove, shortcut or drop.
    /// </summary>
    public class OutlookDataProvider : AbstractDataProvider
    {
        /// <summary>
        /// The Outlook application to connect to; null (the product): the running Outlook, from the binding.
        /// </summary>
        public static LateBindingObject Application { get; set; }

        AbstractHubbleConnector _parent;
        /// <summary>
        /// Null until StartWatchingForStorage finds an Outlook application.
        /// </summary>
        OutlookBindingNameSpace _nameSpace;

        public OutlookDataProvider(AbstractHubbleConnector parent)
        {
            _parent = parent;
        }

        public override string Name
        {
            get { return OutlookHubbleConnector.ProviderId; }
        }

        public override AbstractHubbleConnector Parent
        {
            get { return _parent; }
        }

        public OutlookBindingNameSpace NameSpace
        {
            get { return _nameSpace; }
        }

        /// <summary>
        /// Store first, then entry: "S1" and "E9" give "S1/E9"; GetMail and GetFolder split it back
        /// in that order.
        /// </summary>
        public static string FullPath(string storeId, string entryId)
        {
            return storeId + "/" + entryId;
        }

        /// <summary>
        /// Connects to Outlook's MAPI name space at once; without a running Outlook the storage stays unconnected.
        /// </summary>
        public override void StartWatchingForStorage()
        {
            // A set Application wins even while another Outlook is running.
            LateBindingObject app = Application ?? OutlookBindingApplication.GetAppThroughMarshal();
            if (app != null)
            {
                _nameSpace = new OutlookBindingNameSpace(app);
            }
            // Covers both no application and a failed GetNamespace; in either case no extractors
            // are made and StorageConnected is not raised.
            if (_nameSpace == null || !_nameSpace.IsConnected)
            {
                LoggerBase.Instance.AddRecord("Outlook is not connected");
                return;
            }
            LoggerBase.Instance.AddRecord("Outlook connected");
            // Must follow the assignment of _nameSpace, because InitializeExtractors reads
            // NameSpace.
            _parent.InitializeExtractors();
            OnStorageConnected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Nothing to stop: the connection is made at once.
        /// </summary>
        public override void StopWatchingForStorage()
        {
        }

        /// <summary>
        /// The mail of the storage uri ("StoreID/EntryID", an entry of the mail after '?'), or null when Outlook has it no more.
        /// </summary>
        OutlookBindingMailItem GetMail(string storageUri)
        {
            // "S/E?x" splits to ["S","E","x"]: index 0 is the store, 1 the entry, and anything
            // after '?' is dropped. A uri without '/' or '?' throws here.
            string[] ids = storageUri.Split('/', '?');
            return _nameSpace.GetItemFromID(ids[1], ids[0]);
        }

        /// <summary>
        /// The mails of the folder as raw documents.
        /// </summary>
        public IList<RawDocument> GetMailDocuments(OutlookBindingFolder folder)
        {
            List<RawDocument> files = new List<RawDocument>();
            foreach (OutlookBindingMailItem mail in folder.GetMails())
            {
                // Every mail is given the folder's StoreID, so its uri names the folder's store.
                files.Add(new OutlookRawDocument(new OutlookMetaInformation(this, folder.StoreID, mail), mail));
            }
            return files;
        }

        public override bool CheckExistsInStorage(MetaInformation info)
        {
            // Exists means the binding could still resolve the ids.
            return GetMail(UriesComposer.GetStorageUri(info.StorageUri)) != null;
        }

        public override RawDocument GetRawDocumentFromStorage(MetaInformation info)
        {
            // A mail Outlook no longer has still yields a document, holding a null mail.
            return new OutlookRawDocument(info, GetMail(UriesComposer.GetStorageUri(info.StorageUri)));
        }

        public override RawDocument GetRawDocumentFromStorage(string StorageUri)
        {
            string storageUri = UriesComposer.GetStorageUri(StorageUri);
            OutlookBindingMailItem mail = GetMail(storageUri);
            if (mail == null)
                return null;
            // The store id is the text before the first '/' of the storage uri.
            return new OutlookRawDocument(new OutlookMetaInformation(this, storageUri.Split('/')[0], mail), mail);
        }

        public override string GetName(string StorageUri)
        {
            // A mail Outlook no longer has throws here rather than giving null.
            return GetMail(StorageUri).Subject;
        }

        /// <summary>
        /// A mail is no file: no local path.
        /// </summary>
        public override string GetLocalPath(string StorageUri)
        {
            return string.Empty;
        }

        public override string GetExtension(MetaInformation info)
        {
            return info.ShellType == ObjectShellType.FILE_OBJECT ? ".msg" : string.Empty;
        }

        public override string FormDbStorageUri(string FullPath)
        {
            // FormStorageUri returns its input, so the db uri wraps "StoreID/EntryID" as it is.
            return UriesComposer.FormDbIndexUri(OutlookHubbleConnector.ProviderId, FormStorageUri(FullPath));
        }

        public override string FormStorageUri(string FullPath)
        {
            return FullPath;
        }

        public override bool IsLocal(string StorageUri)
        {
            return false;
        }

        public override void OpenUri(string StorageUri)
        {
            GetMail(StorageUri).Display(false);
        }

        public override DisplayInformation GetDisplayInformation(MetaInformation info)
        {
            // Takes the text after the last backslash: "Outlook:\Inbox" gives "Inbox". Without a
            // backslash LastIndexOf gives -1 and the whole DisplayUri is kept.
            DisplayInformation display = new DisplayInformation(info.DisplayUri.Substring(info.DisplayUri.LastIndexOf('\\') + 1));
            display.StorageUri = info.StorageUri;
            display.LocalPath = string.Empty;
            display.Extension = GetExtension(info);
            // The image follows the extension: ".msg" for mails, empty for folders.
            display.ImageId = display.Extension;
            display.IsLocal = false;
            display.Created = info.CreationTime;
            display.Modified = info.LastWriteTime;
            display.ShellType = info.ShellType;
            return display;
        }

        public override void Create(string localPath, byte[] buffer)
        {
            throw new NotSupportedException();
        }

        public override void Remove(IntPtr hWnD, string StorageUri)
        {
            throw new NotSupportedException();
        }

        public override void Copy(IntPtr hWnD, string oldStorageUri, string newStorageUri)
        {
            throw new NotSupportedException();
        }

        public override void CreateShortcut(string StorageUri, string ShortcutStorageUri)
        {
            throw new NotSupportedException();
        }

        public override bool CanTakeDroppedObject(DragEventArgs e)
        {
            return false;
        }

        public override void TakeDroppedObject(IntPtr hWnd, DragEventArgs e, string destStorageUri)
        {
            throw new NotSupportedException();
        }
    }
}
