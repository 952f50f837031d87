// Stand-in for WilsonProgramming.ShellItem (a shell namespace item over IShellFolder and PIDLs):
// a file or folder path with its display name and system image list index. Only the members the
// callers use are written.
using System.IO;
using Iveonik.Hubble;

namespace WilsonProgramming
{
    public class ShellItem
    {
        public string DisplayName;
        public string Path;
        public bool IsFolder;
        public int IconIndex;

        public ShellItem(string path)
        {
            Path = path;
            IsFolder = Directory.Exists(path);
            DisplayName = IsFolder ? new DirectoryInfo(path).Name : System.IO.Path.GetFileName(path);
            IconIndex = new SysImageList(SysImageListSize.SHIL_SMALL).IconIndex(path, false);
        }
    }
}
