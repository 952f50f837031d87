using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace Ralrilor.Common
{
    /// <summary>File helpers shared by the products.</summary>
    public static class FileUtilities
    {
        /// <summary>Extensions ('|'-separated, with their dot, as FileInfo.Extension gives them) that the converters turn into text.</summary>
        public static string SupportedHubbleExtensions
        {
            get { return ".txt|.htm|.html|.xml|.docx|.xlsx|.pptx|.pdf|.zip|.msg"; }
        }

        /// <summary>Grants everyone full access to the file (Windows only; the file may not exist yet).</summary>
        public static void SetAllPermitionsToFile(string fileName)
        {
            // On other platforms, or when the file is missing, nothing changes, so the file must
            // be created first.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || !File.Exists(fileName))
            {
                return;
            }
            // A failed ACL change is ignored and the file keeps its permissions.
            try
            {
                FileSecurity security = File.GetAccessControl(fileName);
                // WorldSid is the Everyone group.
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(fileName, security);
            }
            catch (Exception)
            {
            }
        }

        public static string ReadStringData(string fileName)
        {
            return File.ReadAllText(fileName, Encoding.UTF8);
        }

        public static void WriteData(byte[] data, string fileName)
        {
            File.WriteAllBytes(fileName, data);
        }

        public static void WriteDataToFileWithPermitions(string fileName, string data)
        {
            string dir = Path.GetDirectoryName(fileName);
            // An empty directory part means a name relative to the current folder, with nothing to
            // create.
            if (!String.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(fileName, data, Encoding.UTF8);
            // Runs after the write because SetAllPermitionsToFile skips files that do not exist.
            SetAllPermitionsToFile(fileName);
        }

        /// <summary>True when the file exists and is not locked by a writer.</summary>
        public static bool CanRead(string fileName)
        {
            try
            {
                // FileShare.Read makes the open fail while another handle has the file open for
                // writing; a missing file also gives false.
                using (new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
