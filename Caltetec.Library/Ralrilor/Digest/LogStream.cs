/*
 * Writes log messages to an optional system event log and, depending on LogDetailization, to a
 * text log file. At the fullest level it also saves raw received and sent byte buffers to separate
 * files and records their paths in the log. CreateNeedFolders sets up the folders and the writer
 * on the first file write and runs once. If the writer cannot be opened, Enable is cleared and
 * later calls write nothing. Error and Exception messages go to the event log at every detail
 * level.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Ralrilor.Digest
{
    public enum MessageCategory
    {
        Action,
        Error,
        Exception,
        Warning
    }

    /// <summary>
    /// Ordered by output: IncompleteLevel writes no text file, MediumLevel adds the text log, and
    /// FullLevel also dumps binary data.
    /// </summary>
    public enum LogDetailization
    {
        IncompleteLevel,
        MediumLevel,
        FullLevel
    }
    public static class LogStream
    {
        static private EventLog eventLog = new EventLog();

        static public readonly string DirectoryLog = "Log";
        static public readonly string FileNameLog = "log.txt";

        static public readonly string RecievedDataDirectory = "RecievedData";
        static public readonly string SendDataDirectory = "SendData";        

        static public LogDetailization LogDetailization = LogDetailization.IncompleteLevel;

        static public bool Enable = true;

        static StreamWriter logWriter;
        static string receivedDir;
        static string sendDir;

        /// <summary>
        /// Set before any folder is made, so setup runs at most once even when it fails part way.
        /// </summary>
        static bool createdLog = false;

        #region Log in file

        /// <summary>
        /// Synchronized on the class, so concurrent first calls cannot both create the writer.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        static private void CreateNeedFolders()
        {
            if (!createdLog)
            {
                createdLog = true;
                // With an empty name the creation check below is skipped, and Path.Combine leaves
                // each path relative to the current working directory.
                string directoryName = "";

                if (directoryName.Length > 0 && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                receivedDir = Path.Combine(directoryName, RecievedDataDirectory);
                if (!Directory.Exists(receivedDir))
                {
                    Directory.CreateDirectory(receivedDir);
                }

                sendDir = Path.Combine(directoryName, SendDataDirectory);
                if (!Directory.Exists(sendDir))
                {
                    Directory.CreateDirectory(sendDir);
                }



                string logName = Path.Combine(directoryName, FileNameLog);

                try
                {
                    // The single-argument StreamWriter constructor replaces an existing log.txt
                    // instead of appending to it.
                    logWriter = new StreamWriter(logName);
                }
                catch
                {
                    Enable = false;
                }
            }
        }

        #endregion

        #region Log in system event viewer
        static public void SetEventLog(EventLog eLog)
        {
            lock (eventLog)
            {
                eventLog = eLog;
                if (eventLog != null)
                {
                    eventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
                }
            }
        }
        #endregion

        #region Add string to Log
        static public void AddString(MessageCategory category, string st)
        {
            if (st == null || st == "") return;

            if (Enable)
            {
                if (CanBeWrittenInEventLog(category))
                {
                    AddStringToEventLog(st);
                }

                // The event log write above comes before this check, so at IncompleteLevel errors
                // and exceptions still reach the event log while nothing goes to the file.
                if (LogDetailization != LogDetailization.IncompleteLevel)
                {
                    CreateNeedFolders();
                    // Checked again because CreateNeedFolders may have just cleared Enable, and
                    // logWriter is then null.
                    if (!Enable) return;

                    lock (logWriter)
                    {
                        // Each entry is three lines: the current time, the message and a blank
                        // separator. It is flushed before the lock is released.
                        logWriter.WriteLine(DateTime.Now);
                        logWriter.WriteLine(st);
                        logWriter.WriteLine();
                        logWriter.Flush();
                    }
                }
            }
        }

        private static void AddStringToEventLog(string st)
        {
            if (eventLog != null)
            {
                lock (eventLog)
                {
                    // Failures while writing to the event log are swallowed, so this path never
                    // throws to the caller.
                    try
                    {
                        eventLog.WriteEntry(st);
                    }
                    catch
                    {

                    }
                }
            }
        }

        static bool CanBeWrittenInEventLog(MessageCategory category)
        {
            if (category == MessageCategory.Exception || category == MessageCategory.Error)
            {
                return true;
            }

            return false;
        }
        #endregion

        

        #region Add string with binary data file

        /// <summary>
        /// Below FullLevel nothing is recorded, neither the message nor the data.
        /// </summary>
        static public void AddStringAsRecieved(MessageCategory category, string st, byte[] data)
        {
            if (LogDetailization == LogDetailization.FullLevel)
            {
                CreateNeedFolders();
                AddStringWithBinaryData(category, st, data, "From client recieved data in file :", receivedDir);
            }
        }

        static public void AddStringAsSend(MessageCategory category, string st, byte[] data)
        {
            if (LogDetailization == LogDetailization.FullLevel)
            {
                CreateNeedFolders();
                AddStringWithBinaryData(category, st, data, "By server sent data in file :", sendDir);
            }
        }

        private static void AddStringWithBinaryData(MessageCategory category, string st, byte[] data, string comment, string dirPath)
        {
            if (Enable)
            {
                CreateNeedFolders();
                if (!Enable) return;

                // At FullLevel this writes the message to the file first, so the data path lines
                // follow their message.
                AddString(category, st);

                string name, path;

                // A new GUID per call keeps buffers in the same folder from overwriting each
                // other.
                name = Guid.NewGuid().ToString() + ".tmp";
                path = Path.Combine(dirPath, name);

                WriteData(path, data);

                lock (logWriter)
                {
                    logWriter.WriteLine(comment);
                    logWriter.WriteLine(path);
                    logWriter.WriteLine();
                    logWriter.WriteLine();
                    logWriter.Flush();
                }
            }
        }

        private static void WriteData(string filename, byte[] data)
        {
            using (FileStream stream = new FileStream(filename, FileMode.Create))
            {
                BinaryWriter writer = new BinaryWriter(stream);
                // Writes the whole array. A null data array throws here, after the message has
                // already been logged.
                writer.Write(data, 0, data.Length);
                writer.Close();
                stream.Close();
            }
        }
        #endregion
    }
}
