using System.Collections.Generic;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Walks Outlook: the root folder ("$Outlook://", the beginning of every Outlook db uri) holds Outlook's
    /// root folders; a folder holds its subfolders and its mails. Folders and mails are named by the provider's db uries.
    /// </summary>
    public class OutlookPassiveExtractor : AbstractPassiveExtractor
    {
        OutlookBindingNameSpace _nameSpace;

        public OutlookPassiveExtractor(AbstractDataProvider dataProvider, OutlookBindingNameSpace nameSpace)
            : base(dataProvider)
        {
            _nameSpace = nameSpace;
        }

        public override string Name
        {
            get { return "OutlookPassiveExtractor"; }
        }

        public override string RootFolder
        {
            // The db uri of an empty path; GetFolders and GetFiles recognise the root by string
            // equality with it.
            get { return _dataProvider.FormDbStorageUri(string.Empty); }
        }

        OutlookBindingFolder GetFolder(string folderUri)
        {
            // GetFolderFromID takes the folder id first, so ids[1] (entry) goes before ids[0]
            // (store).
            string[] ids = UriesComposer.GetStorageUri(folderUri).Split('/');
            return _nameSpace.GetFolderFromID(ids[1], ids[0]);
        }

        public override IList<string> GetFolders(string rootFolder)
        {
            List<string> folders = new List<string>();
            // If the folder can no longer be found, GetFolder gives null and SubFolders throws.
            foreach (OutlookBindingFolder folder in rootFolder == RootFolder ? _nameSpace.RootFolders : GetFolder(rootFolder).SubFolders)
            {
                folders.Add(_dataProvider.FormDbStorageUri(OutlookDataProvider.FullPath(folder.StoreID, folder.FolderEntryId)));
            }
            return folders;
        }

        public override IList<RawDocument> GetFiles(string rootFolder)
        {
            // The root holds only Outlook's root folders, no mails.
            if (rootFolder == RootFolder)
                return new List<RawDocument>();
            return ((OutlookDataProvider)_dataProvider).GetMailDocuments(GetFolder(rootFolder));
        }
    }
}
