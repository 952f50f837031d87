/*
 * Wraps an Outlook folder and turns its Folders and Items collections into eager lists of typed
 * wrappers. Both loops index from 1 through Count inclusive, matching Outlook's 1-based
 * collections, and re-read Count through a late-bound call on every iteration. Each mail item
 * receives a display prefix built from this folder's FullFolderPath.
 */
using System.Collections.Generic;

namespace Iveonik.Hubble
{
    public class OutlookBindingFolder : LateBindingObject
    {
        public OutlookBindingFolder(LateBindingObject folder)
            : base(folder)
        { }

        public IEnumerable<OutlookBindingFolder> SubFolders
        {
            // Builds a new list on every access, so repeated reads repeat all the late-bound
            // calls.
            get { return GetSubFolders(); }
        }

        private IEnumerable<OutlookBindingFolder> GetSubFolders()
        {
            List<OutlookBindingFolder> folders = new List<OutlookBindingFolder>();
            LateBindingObject folder = new LateBindingObject(GetProperty("Folders"));
            for (int i = 1; i <= (int)folder.GetProperty("Count"); i++)
            {
                OutlookBindingFolder oFolder =
                    new OutlookBindingFolder(new LateBindingObject(folder.GetProperty("Item", i)));
                folders.Add(oFolder);
            }
            return folders;
        }

        public string FolderFullPath
        {
            get { return (string)GetProperty("FullFolderPath"); }
        }

        public string FolderEntryId
        {
            get { return (string)GetProperty("EntryID"); }
        }

        public string StoreID
        {
            get { return (string)GetProperty("StoreID"); }
        }

        /// <returns>Generic collection of Outlook MailItem</returns>
        public IEnumerable<OutlookBindingMailItem> GetMails()
        {
            List<OutlookBindingMailItem> list = new List<OutlookBindingMailItem>();
            LateBindingObject items = new LateBindingObject(GetProperty("Items"));
            for (int i = 1; i <= (int)items.GetProperty("Count"); i++)
            {
                // With FullFolderPath "\Box\Inbox" the prefix becomes "Outlook:\\Box\Inbox", which
                // DisplayPath later extends with the subject.
                OutlookBindingMailItem item =
                    new OutlookBindingMailItem(new LateBindingObject(items.GetProperty("Item", i)),
                        string.Format("Outlook:\\{0}", FolderFullPath));
                list.Add(item);
            }
            return list;
        }
    }
}
