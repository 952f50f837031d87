// Stand-in for ShellLib.ShellFileOperation (SHFileOperation of shell32): copies, moves and deletes
// the source files or folders with System.IO, without the shell's dialogs. Only the members the
// callers use are written.
using System;
using System.IO;

namespace ShellLib
{
    public class ShellFileOperation
    {
        public enum FileOperations
        {
            FO_MOVE = 0x0001,
            FO_COPY = 0x0002,
            FO_DELETE = 0x0003
        }

        public FileOperations Operation;
        public IntPtr OwnerWindow;
        public string[] SourceFiles;
        public string[] DestFiles;

        /// <summary>
        /// SHFileOperation reports failure through its return code instead of throwing. Here a
        /// System.IO exception, such as a missing source or a taken move destination, escapes, so
        /// the true below is reached only when every item succeeded.
        /// </summary>
        public bool DoOperation()
        {
            for (int i = 0; i < SourceFiles.Length; i++)
            {
                string source = SourceFiles[i];
                switch (Operation)
                {
                    case FileOperations.FO_COPY:
                        Copy(source, DestFiles[i]);
                        break;
                    case FileOperations.FO_MOVE:
                        if (Directory.Exists(source))
                        {
                            Directory.Move(source, DestFiles[i]);
                        }
                        else
                        {
                            File.Move(source, DestFiles[i]);
                        }
                        break;
                    case FileOperations.FO_DELETE:
                        if (Directory.Exists(source))
                        {
                            Directory.Delete(source, true);
                        }
                        else
                        {
                            File.Delete(source);
                        }
                        break;
                }
            }
            return true;
        }

        private static void Copy(string source, string dest)
        {
            if (!Directory.Exists(source))
            {
                File.Copy(source, dest, true);
                return;
            }
            Directory.CreateDirectory(dest);
            foreach (string entry in Directory.GetFileSystemEntries(source))
            {
                Copy(entry, Path.Combine(dest, Path.GetFileName(entry)));
            }
        }
    }
}
