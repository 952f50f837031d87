// Stand-in for ShellLib.ShellApi (the "C# does Shell" library over shell32): the special folder
// constants and SHGetSpecialFolderPath, answered by Environment.GetFolderPath (whose SpecialFolder
// values are the CSIDL numbers). Only the members the callers use are written.
using System;
using System.Text;

namespace ShellLib
{
    public class ShellApi
    {
        public enum CSIDL
        {
            CSIDL_INTERNET_CACHE = 0x0020,
            CSIDL_COOKIES = 0x0021,
            CSIDL_HISTORY = 0x0022,
            CSIDL_COMMON_APPDATA = 0x0023,
            CSIDL_WINDOWS = 0x0024,
            CSIDL_PROGRAM_FILES = 0x0026,
            CSIDL_PROGRAM_FILESX86 = 0x002a,
            CSIDL_TEMPLATES = 0x0015,
            CSIDL_CDBURN_AREA = 0x003b
        }

        /// <summary>
        /// Writes the folder's path into lpszPath; false when this machine has no such folder.
        /// </summary>
        public static bool SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, int nFolder, int fCreate)
        {
            string path = Environment.GetFolderPath((Environment.SpecialFolder)nFolder);
            lpszPath.Length = 0;
            lpszPath.Append(path);
            return path.Length > 0;
        }
    }
}
