/*
 * Runs the pdftotext program as a child process to turn a PDF into UTF-8 text, using Input and
 * Output folders under an XPDF Converter folder in common application data. The constructor
 * locates the program and creates those folders. MonitorResult runs a conversion and removes its
 * files, and Stop kills a run still in progress.
 */
using System;
using System.Diagnostics;
using Ralrilor.Common;
using System.IO;

namespace Ralrilor.Digest
{
    public class XPDFConverter : PDFConverter
    {
        private static readonly string _commandLine = "-enc UTF-8 \"{0}\" \"{1}\"";
        /// <summary>
        /// Static, so the value set by SetApplicationExeDirectory or found by the first constructor
        /// is used by every later instance.
        /// </summary>
        private static string _exeDir = null;
        private static string dirpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "XPDF Converter");
        public static string DefaultInputPath = Path.Combine(dirpath, "Input");
        public static string DefaultOutputPath = Path.Combine(dirpath, "Output");

        private static string _xpdfExeFile = null;

        private Process _activeProcess;

        public override string ConverterName
        {
            get { return "XPDF Converter"; }
        }

        public override bool OCR
        {
            get { return false; }
        }

        public static void SetApplicationExeDirectory(string exeDir)
        {
            _exeDir = exeDir;
        }

        public XPDFConverter(int waitingForStartingInSec, int oldFilesInSec) : base(DefaultInputPath, DefaultOutputPath, waitingForStartingInSec, oldFilesInSec)
        {
            if (_exeDir == null)
                _exeDir = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetEntryAssembly().CodeBase).LocalPath);
            _xpdfExeFile = Path.Combine(Path.Combine(_exeDir, "XPDF"), "pdftotext.exe");
            if (!File.Exists(_xpdfExeFile))
                _xpdfExeFile = "pdftotext";     // the same program from the PATH (poppler-utils)

            CreateFolders();
        }

        private void CreateFolders()
        {
            TryCreateFolder(dirpath);
            TryCreateFolder(DefaultInputPath);
            TryCreateFolder(DefaultOutputPath);
        }

        private static void TryCreateFolder(string directory)
        {
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }

        protected override ResultInfo MonitorResult()
        {
            // Kills any run left from an earlier call before starting a new one on the same file
            // paths.
            KillIfActive();
            // For example, -enc UTF-8 "Input/DSS_TMP_<guid>" "Output/DSS_TMP_<guid>.utf8.txt",
            // with the full folder paths.
            string commandLine = string.Format(_commandLine, inputPath, outputPath);
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.FileName = _xpdfExeFile;
            startInfo.Arguments = commandLine;
            _activeProcess = Process.Start(startInfo);
            // Blocks with no timeout until the program exits or Stop kills it.
            _activeProcess.WaitForExit();

            // The input file is removed whatever the outcome; the output file is read and removed
            // only after a zero exit code.
            TryDeleteFile(inputPath);

            if (_activeProcess.ExitCode == 0)
            {
                ResultInfo result = new ResultInfo(false, FileUtilities.ReadStringData(outputPath));
                TryDeleteFile(outputPath);
                return result;
            }

            // A nonzero code is looked up in XPDFErrorCodes; an unknown code yields a generic
            // message that includes the number.
            LogMessage errorMessage = XPDFErrorCodes.GetError(_activeProcess.ExitCode);
            if (errorMessage == null)
            {
                return new ResultInfo(true, "Error code = " + _activeProcess.ExitCode + " Unknown error.");
            }
            return new ResultInfo(true, errorMessage.Text);
        }

        private static void TryDeleteFile(string filepath)
        {
            try
            {
                File.Delete(filepath);
                return;
            }
            catch
            {
                return;
            }
        }

        public override void Stop()
        {
            base.Stop();
            if (_activeProcess != null)
            {
                KillIfActive();
            }
        }

        private void KillIfActive()
        {
            if (_activeProcess != null && !_activeProcess.HasExited)
            {
                try
                {
                    _activeProcess.Kill();
                }
                catch
                {                 
                }
            }
        }
    }
}
