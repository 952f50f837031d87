/*
 * Abstract contract for reaching one storage. Derived classes fetch RawDocument objects by
 * MetaInformation or by storage URI, convert between local paths and storage URIs, and carry out
 * create, remove, copy, shortcut and drag-and-drop operations. StartWatchingForStorage and
 * StopWatchingForStorage bracket the watching of the storage. Connection changes surface through
 * StorageConnected and StorageDisconnected, which derived classes raise with the protected methods
 * below.
 */
using System;
using System.Windows.Forms;

namespace Iveonik.Hubble
{
    public abstract class AbstractDataProvider : INamed
    {
        public abstract AbstractHubbleConnector Parent
        {
        	get;
        }

		public event EventHandler StorageConnected;
		public event EventHandler StorageDisconnected;

        public abstract void StopWatchingForStorage();

        public abstract void StartWatchingForStorage();

        public abstract string Name
        {
            get;
        }

        public abstract RawDocument GetRawDocumentFromStorage(MetaInformation info);

        public abstract RawDocument GetRawDocumentFromStorage(string StorageUri);

        public abstract bool CheckExistsInStorage(MetaInformation info);

        public abstract string GetName(string StorageUri);

        public abstract string GetLocalPath(string StorageUri);

        public abstract string GetExtension(MetaInformation info);

        public abstract string FormDbStorageUri(string FullPath);

        public abstract string FormStorageUri(string FullPath);

        public abstract bool IsLocal(string StorageUri);

        public abstract void OpenUri(string StorageUri);

        public abstract DisplayInformation GetDisplayInformation(MetaInformation info);

        public abstract void Create(string localPath, byte[] buffer);

        public abstract void Remove(IntPtr hWnD, string StorageUri);

        public abstract void Copy(IntPtr hWnD, string oldStorageUri, string newStorageUri);

        public abstract void CreateShortcut(string StorageUri, string ShortcutStorageUri);

        public abstract bool CanTakeDroppedObject(DragEventArgs e);

        public abstract void TakeDroppedObject(IntPtr hWnd, DragEventArgs e, string destStorageUri);

        /// <summary>
        /// Passes on the caller's sender instead of this, so a derived class can report the object
        /// that actually saw the connection; with no subscribers nothing happens.
        /// </summary>
        protected virtual void OnStorageConnected(object sender, EventArgs args)
        {
            if (StorageConnected != null)
            {
                StorageConnected(sender, args);
            }
        }

        /// <summary>
        /// Same pattern as OnStorageConnected, for the disconnection event.
        /// </summary>
        protected virtual void OnStorageDisconnected(object sender, EventArgs args)
        {
            if (StorageDisconnected != null)
            {
                StorageDisconnected(sender, args);
            }
        }
    }
}
