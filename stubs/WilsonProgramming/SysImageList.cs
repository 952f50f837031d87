// Stand-in for WilsonProgramming.SysImageList (the shell's system image list, SHGetImageList): one
// index per file type (folder, extension, or the file itself for .exe and .lnk), the icon taken from
// Icon.ExtractAssociatedIcon and drawn at the list's size. Only the members the callers use are written.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Iveonik.Hubble;

namespace WilsonProgramming
{
    public class SysImageList
    {
        private static readonly List<System.Drawing.Icon> _icons = new List<System.Drawing.Icon>();
        private static readonly Dictionary<string, int> _indexes = new Dictionary<string, int>();

        private int _size;

        public SysImageList(SysImageListSize size)
        {
            switch (size)
            {
                case SysImageListSize.SHIL_LARGE:
                    _size = 32;
                    break;
                case SysImageListSize.SHIL_EXTRALARGE:
                    _size = 48;
                    break;
                case SysImageListSize.SHIL_JUMBO:
                    _size = 256;
                    break;
                default:
                    _size = 16;
                    break;
            }
        }

        public int IconIndex(string fileName, bool forceLoadFromDisk)
        {
            string key = Directory.Exists(fileName) ? "\\folder" : Path.GetExtension(fileName).ToLower();
            if (key == ".exe" || key == ".lnk" || key.Length == 0)
            {
                key = fileName;
            }
            lock (_icons)
            {
                int index;
                if (forceLoadFromDisk || !_indexes.TryGetValue(key, out index))
                {
                    // A folder or a path that is not an existing file gets the generic application
                    // icon here, where the shell's list would give the folder or file-type icon.
                    System.Drawing.Icon icon = SystemIcons.Application;
                    if (File.Exists(fileName))
                    {
                        try
                        {
                            icon = System.Drawing.Icon.ExtractAssociatedIcon(fileName) ?? icon;
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                    _icons.Add(icon);
                    index = _icons.Count - 1;
                    _indexes[key] = index;
                }
                return index;
            }
        }

        public System.Drawing.Icon Icon(int index)
        {
            lock (_icons)
            {
                return new System.Drawing.Icon(_icons[index], _size, _size);
            }
        }
    }
}
