// Stand-in for WilsonProgramming's Link (a .lnk shortcut written through IShellLink): the shortcut
// is written as an Internet Shortcut file (<description>.url pointing at file:///target), which
// desktops on Windows and Linux open. Only the members the callers use are written.
using System;
using System.IO;

namespace WilsonProgramming
{
    public static class Link
    {
        public static void Update(string directory, string target, string description, bool create)
        {
            string shortcut = Path.Combine(directory, description + ".url");
            if (!create)
            {
                File.Delete(shortcut);
                return;
            }
            File.WriteAllText(shortcut, "[InternetShortcut]\r\nURL=" + new Uri(target).AbsoluteUri + "\r\n");
        }
    }
}
