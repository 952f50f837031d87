using System.IO;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Meta information of an Outlook mail or folder: StorageUri is the provider's db uri of its store's
    /// and its own EntryID, DisplayUri the binding's path ("Outlook:\\..."); a mail is a ".msg".
    /// </summary>
    public class OutlookMetaInformation : MetaInformation
    {
        public OutlookMetaInformation(AbstractDataProvider provider, string storeId, OutlookBindingMailItem mail)
        {
            ShellType = ObjectShellType.FILE_OBJECT;
            // Same "StoreID/EntryID" form the provider builds and splits back.
            StorageUri = provider.FormDbStorageUri(OutlookDataProvider.FullPath(storeId, mail.EntryID));
            DisplayUri = mail.DisplayPath;
            Extension = ".msg";
            Size = mail.Size.ToString();
            CreationTime = mail.CreationTime;
            LastWriteTime = mail.LastModificationTime;
        }

        public OutlookMetaInformation(AbstractDataProvider provider, OutlookBindingFolder folder)
        {
            ShellType = ObjectShellType.FOLDER_OBJECT;
            StorageUri = provider.FormDbStorageUri(OutlookDataProvider.FullPath(folder.StoreID, folder.FolderEntryId));
            // One backslash follows "Outlook:". DisplayName-style code takes the text after the
            // last backslash.
            DisplayUri = string.Format("Outlook:\\{0}", folder.FolderFullPath);
            Extension = string.Empty;
            // Folders have size "0" and keep the default creation and write times.
            Size = "0";
        }
    }

    /// <summary>
    /// An Outlook mail; Data is the mail saved as a .msg file and read back.
    /// </summary>
    public class OutlookRawDocument : RawDocument
    {
        OutlookBindingMailItem _mail;

        public OutlookRawDocument(MetaInformation info, OutlookBindingMailItem mail)
        {
            MetaInformation = info;
            _mail = mail;
        }

        public override byte[] Data
        {
            get
            {
                // GetTempFileName creates an empty file that Save overwrites. Every read of Data
                // saves the mail again.
                string path = Path.GetTempFileName();
                try
                {
                    // Folder documents hold a null mail, so reading their Data throws.
                    _mail.Save(path, OlSaveAsType.olMSG);
                    return File.ReadAllBytes(path);
                }
                finally
                {
                    // Runs whether the save or read succeeds or throws, so no temp file is left
                    // behind.
                    File.Delete(path);
                }
            }
        }
    }
}
