// Stand-in for the Outlook host program (the Outlook.Application object model that the Outlook binding drives late-bound
// through Type.InvokeMember): an in-memory mail store of folders, mails and attachments; a mail is saved as an
// Outlook .msg compound file (over OpenMcdf). No MAPI, no window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace OutlookStandIn
{
    public class Application
    {
        private readonly NameSpace _mapi = new NameSpace();

        /// <summary>Outlook's GetNamespace("MAPI"), reached by the binding as a property with an argument.</summary>
        [IndexerName("GetNamespace")]
        public NameSpace this[string type]
        {
            get { return type == "MAPI" ? _mapi : null; }
        }
    }

    /// <summary>A one-based collection, as Outlook's Folders, Items and Attachments.</summary>
    public class Collection<T>
    {
        private readonly List<T> _items = new List<T>();

        public int Count
        {
            get { return _items.Count; }
        }

        [IndexerName("Item")]
        public T this[int index]
        {
            get { return _items[index - 1]; }
        }

        public T Add(T item)
        {
            _items.Add(item);
            return item;
        }

        public void Remove(int index)
        {
            _items.RemoveAt(index - 1);
        }

        internal IEnumerable<T> All
        {
            get { return _items; }
        }
    }

    public class Store
    {
        private readonly string _storeID = Guid.NewGuid().ToString("N");

        public string StoreID { get { return _storeID; } }
    }

    public class NameSpace
    {
        private readonly Store _store = new Store();
        private readonly Collection<Folder> _folders = new Collection<Folder>();

        public Collection<Folder> Folders { get { return _folders; } }
        public Store DefaultStore { get { return _store; } }

        public Folder AddFolder(string name)
        {
            return _folders.Add(new Folder(name, "\\\\" + name, _store.StoreID));
        }

        public Folder GetFolderFromID(string entryID, string storeID)
        {
            foreach (Folder folder in AllFolders(_folders))
                if (folder.EntryID == entryID && folder.StoreID == storeID)
                    return folder;
            // Outlook reports an unknown ID with a COMException; this stub throws
            // ArgumentException, so callers that catch by exception type see a different type.
            throw new ArgumentException("No folder " + entryID);
        }

        public MailItem GetItemFromID(string entryID, string storeID)
        {
            foreach (Folder folder in AllFolders(_folders))
                foreach (MailItem mail in folder.Items.All)
                    if (mail.EntryID == entryID && folder.StoreID == storeID)
                        return mail;
            throw new ArgumentException("No item " + entryID);
        }

        private static IEnumerable<Folder> AllFolders(Collection<Folder> folders)
        {
            foreach (Folder folder in folders.All)
            {
                yield return folder;
                foreach (Folder sub in AllFolders(folder.Folders))
                    yield return sub;
            }
        }
    }

    public class Folder
    {
        private readonly Collection<Folder> _folders = new Collection<Folder>();
        private readonly Collection<MailItem> _items = new Collection<MailItem>();

        public Folder(string name, string fullFolderPath, string storeID)
        {
            Name = name;
            FullFolderPath = fullFolderPath;
            StoreID = storeID;
            // Real Outlook keeps a folder's or item's entry ID the same across sessions. Here each
            // folder and each mail gets a new random string when it is built, so IDs saved in one
            // run match nothing in the next.
            EntryID = Guid.NewGuid().ToString("N");
        }

        public string Name { get; private set; }
        public string FullFolderPath { get; private set; }
        public string EntryID { get; private set; }
        public string StoreID { get; private set; }
        public Collection<Folder> Folders { get { return _folders; } }
        public Collection<MailItem> Items { get { return _items; } }

        public Folder AddFolder(string name)
        {
            return _folders.Add(new Folder(name, FullFolderPath + "\\" + name, StoreID));
        }
    }

    public class MailItem
    {
        private readonly Collection<Attachment> _attachments = new Collection<Attachment>();

        public MailItem(string subject, string body)
        {
            Subject = subject;
            Body = body;
            HTMLBody = "<html><body>" + body + "</body></html>";
            BodyFormat = 1;
            EntryID = Guid.NewGuid().ToString("N");
            CreationTime = LastModificationTime = DateTime.Now;
        }

        public string EntryID { get; private set; }
        public string Subject { get; private set; }
        public string Body { get; private set; }
        public string HTMLBody { get; private set; }
        public int BodyFormat { get; private set; }
        public DateTime CreationTime { get; private set; }
        public DateTime LastModificationTime { get; private set; }
        public Collection<Attachment> Attachments { get { return _attachments; } }

        public int Size
        {
            get
            {
                // Outlook's Size is the whole stored item in bytes. Here it is only the body's
                // character count plus the attachments' data lengths.
                int size = Body.Length;
                foreach (Attachment attachment in _attachments.All)
                    size += attachment.Size;
                return size;
            }
        }

        /// <summary>Saves the mail as a .msg (the stand-in writes every type so, with Unicode property streams):
        /// the message class, the HTML body in compressed RTF (characters past ASCII as code page 1252 escapes)
        /// and each attachment's data and file name.</summary>
        public void SaveAs(string path, object type)
        {
            StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi\ansicpg1252\fromhtml1 {\*\htmltag0 ");
            foreach (byte b in Encoding.GetEncoding(1252).GetBytes(HTMLBody))
                rtf.Append(b < 128 ? ((char)b).ToString() : string.Format("\\'{0:x2}", b));
            using (OpenMcdf.RootStorage root = OpenMcdf.RootStorage.Create(path))
            {
                // Outlook also writes the subject, the plain body, the sender and the times into a
                // .msg. This stub writes only the message class, the RTF body and the attachments,
                // so the saved file holds no subject.
                AddStream(root, "__substg1.0_001A001F", Encoding.Unicode.GetBytes("IPM.Note"));
                AddStream(root, "__substg1.0_10090102", CompressedRtf(Encoding.ASCII.GetBytes(rtf.Append("}}").ToString())));
                int i = 0;
                foreach (Attachment attachment in _attachments.All)
                {
                    OpenMcdf.Storage storage = root.CreateStorage(string.Format("__attach_version1.0_#{0:X8}", i++));
                    AddStream(storage, "__substg1.0_37010102", attachment.Data);
                    AddStream(storage, "__substg1.0_3707001F", Encoding.Unicode.GetBytes(attachment.FileName));
                }
            }
        }

        private static void AddStream(OpenMcdf.Storage storage, string name, byte[] data)
        {
            using (Stream stream = storage.CreateStream(name))
            {
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>LZFu compressed RTF made of literals only: a flag byte 0 before each 8 bytes (no CRC).</summary>
        private static byte[] CompressedRtf(byte[] raw)
        {
            MemoryStream payload = new MemoryStream();
            for (int i = 0; i < raw.Length; i += 8)
            {
                payload.WriteByte(0);
                payload.Write(raw, i, Math.Min(8, raw.Length - i));
            }
            MemoryStream result = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(result);
            writer.Write((uint)payload.Length + 12);
            writer.Write((uint)raw.Length);
            writer.Write(0x75465A4C);
            writer.Write(0u);
            writer.Write(payload.ToArray());
            return result.ToArray();
        }

        /// <summary>No window here.</summary>
        public void Display(bool modal)
        {
        }
    }

    public class Attachment
    {
        private readonly byte[] _data;

        public Attachment(string fileName, byte[] data)
        {
            FileName = fileName;
            _data = data;
        }

        public string FileName { get; private set; }
        public string PathName { get { return string.Empty; } }
        public int Size { get { return _data.Length; } }
        internal byte[] Data { get { return _data; } }

        public void SaveAsFile(string path)
        {
            File.WriteAllBytes(path, _data);
        }
    }
}
