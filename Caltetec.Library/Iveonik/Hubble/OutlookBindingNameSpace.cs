using System.Collections.Generic;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Provides a simple wrapper around the Outlook NameSpace object
    /// </summary>
    public class OutlookBindingNameSpace
    {
        /// <summary>
        /// Stays null when GetNamespace fails, so every member below except IsConnected needs a
        /// connected name space.
        /// </summary>
        private LateBindingObject _appNameSpace;
        private bool _isConnected = false;

        public OutlookBindingNameSpace(LateBindingObject app)
        {
            InitNameSpace(app);
        }
        /// <summary>
        /// Any failure of the binding call leaves the wrapper unconnected instead of throwing from
        /// the constructor; callers must check IsConnected.
        /// </summary>
        private void InitNameSpace(LateBindingObject app)
        {
            try
            {
                // GetNamespace is reached through the binding with "MAPI", the name space type
                // Outlook serves.
                _appNameSpace = new LateBindingObject(app.GetProperty("GetNamespace", "MAPI"));
                _isConnected = true;
            }
            catch { _isConnected = false; }
        }

        /// <returns>True if connection with OL has been established</returns>
        public bool IsConnected { get { return _isConnected; } }

        /// <summary>
        /// Provides access to the root folders in Outlook
        /// </summary>
        /// <returns>Returns IEnumerable collection of <see cref="OutlookBindingFolder"/> objects</returns>
        public IEnumerable<OutlookBindingFolder> RootFolders
        {
            get { return GetRootFolders(); }
        }
        /// <summary>
        /// A new list is built on every read of RootFolders, and every root folder is wrapped at
        /// once.
        /// </summary>
        private IEnumerable<OutlookBindingFolder> GetRootFolders()
        {
            List<OutlookBindingFolder> folders = new List<OutlookBindingFolder>();
            LateBindingObject coll = new LateBindingObject(_appNameSpace.GetProperty("Folders"));
            // Outlook collections are 1-based, so the loop runs from 1 through Count inclusive.
            for (int i = 1; i <= (int)coll.GetProperty("Count"); i++)
            {
                OutlookBindingFolder folder =
                    new OutlookBindingFolder(new LateBindingObject(coll.GetProperty("Item", i)));
                folders.Add(folder);
            }
            return folders;
        }

        /// <summary>
        /// Provides access to the <see cref="OutlookBindingFolder" /> object with specified ID
        /// </summary>
        /// <param name="entryIDFolder">EntryId of the specified Folder</param>
        /// <param name="entryIDStore">EntryId of the specified Storage</param>
        public OutlookBindingFolder GetFolderFromID(string entryIDFolder, string entryIDStore)
        {
            // Any failure of the lookup, such as an unknown or stale id, gives null instead of an
            // exception.
            try
            {
                LateBindingObject folder = new LateBindingObject(_appNameSpace.InvokeMethod
                    ("GetFolderFromID", new object[] { entryIDFolder, entryIDStore }));
                return new OutlookBindingFolder(folder);
            }
            catch { return null; }
        }

        /// <summary>
        /// Provides access to the <see cref="OutlookBindingFolder" /> object with specified ID
        /// </summary>
        /// <param name="folderId">FolderID of the specified folder</param>
        public OutlookBindingFolder GetFolderFromID(string folderId)
        {
            // The folder is looked up in the default store. That store's id is read outside the
            // try, so failures there propagate rather than giving null.
            return GetFolderFromID(folderId, GetDefaultStoreId());
        }

        /// <summary>
        /// Provides access to the mail item with specified ID
        /// </summary>
        /// <param name="entryIDItem">EntryId of the specified Item</param>
        /// <param name="entryIDStore">EntryId of the specified Storage</param>
        public OutlookBindingMailItem GetItemFromID(string entryIDItem, string entryIDStore)
        {
            // Any failure of the lookup gives null; callers use null as "Outlook has it no more".
            try
            {
                LateBindingObject item = new LateBindingObject(_appNameSpace.InvokeMethod
                    ("GetItemFromID", new object[] { entryIDItem, entryIDStore }));
                return new OutlookBindingMailItem(item);
            }
            catch { return null; }
        }

        /// <summary>
        /// Provides access to the mail item with specified ID
        /// </summary>
        /// <param name="entryIDItem">EntryId of the specified Item</param>
        public OutlookBindingMailItem GetItemFromID(string entryIDItem)
        {
            return GetItemFromID(entryIDItem, GetDefaultStoreId());
        }

        /// <summary>
        /// Reads DefaultStore.StoreID on each call; nothing is cached.
        /// </summary>
        private string GetDefaultStoreId()
        {
            LateBindingObject item = new LateBindingObject(_appNameSpace.GetProperty("DefaultStore"));
            return (string)item.GetProperty("StoreID");
        }
    }
}
