/*
 * Base for PDF-to-text converters that hand the work to an external program through files. Each
 * instance picks one ID, DSS_TMP_ plus a GUID, at construction, so it always uses the same input
 * and output paths. Convert writes the PDF bytes to the input path and the subclass's
 * MonitorResult waits for the result. Convert then fills in the source metadata and wraps the text
 * or error into a TextEntity. Calls on one instance therefore must not overlap.
 */
using System;
using Ralrilor.Common;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;

namespace Ralrilor.Digest
{
    public abstract class PDFConverter : ErrorProcessor
    {
        public static readonly string FormatID = Converters.PDFID;
        public readonly string FileMask = "DSS_TMP_";
        /// <summary>
        /// These defaults are one hour and 15 seconds; the constructor always replaces both with
        /// the values it is given.
        /// </summary>
        public readonly TimeSpan AutoDeletingTime = new TimeSpan(1, 0, 0);
        public readonly TimeSpan WaitingForStartTime = new TimeSpan(0, 0, 15);
        protected readonly string TooBigWaitingStartTimeError = "External converter does not work or overloaded.";
        /// <summary>
        /// The base constructor reads this field after the field initializers run, so a subclass
        /// that changes it in its own constructor does not change outputPath.
        /// </summary>
        protected string outputExtention = ".utf8.txt";
        protected string inputFolder;
        protected string outputFolder;
        protected readonly string ID = "";
        protected readonly string inputPath;
        protected readonly string outputPath;

        public string OutputExtention
        {
            get
            {
                return outputExtention;
            }
        }

        public string InputFolder
        {
            get
            {
                return inputFolder;
            }
        }

        public string OutputFolder
        {
            get
            {
                return outputFolder;
            }
        }

        public abstract string ConverterName { get; }

        public abstract bool OCR { get; }

        public PDFConverter(string inputFolder, string outputFolder, int waitingForStartingInSec, int oldFilesInSec)
        {
            // For example, oldFilesInSec 3600 gives one hour and waitingForStartingInSec 15 gives
            // 15 seconds.
            AutoDeletingTime = new TimeSpan(0, 0, oldFilesInSec);
            WaitingForStartTime = new TimeSpan(0, 0, waitingForStartingInSec);
            ID = FormID();
            inputPath = Path.Combine(inputFolder, ID);
            // For output folder O this gives O/DSS_TMP_<guid>.utf8.txt, while the input file gets
            // no extension.
            outputPath = Path.Combine(outputFolder, ID + outputExtention);
            this.inputFolder = inputFolder;
            this.outputFolder = outputFolder;
        }

        private string FormID()
        {
            return FileMask + Guid.NewGuid().ToString();
        }

        public TextEntity Convert(string filename, byte[] data)
        {
            // Never throws: every failure still yields a TextEntity whose Errors list holds the
            // message, and that message is also logged.
            TextEntity result = null;
            try
            {
                FileUtilities.WriteData(data, inputPath);
                ResultInfo resultInfo = MonitorResult();

                resultInfo.SourceInfo.Converter = ConverterName;
                resultInfo.SourceInfo.FileName = filename;
                resultInfo.SourceInfo.OCR = OCR;
                resultInfo.SourceInfo.Size = data.Length;
                resultInfo.SourceInfo.TypeID = Converters.PDFID;

                // On failure, Text holds the error message rather than extracted text; it goes
                // into the standard template, and the entity gets empty text.
                if (resultInfo.Error == false)
                {
                    result = new TextEntity(resultInfo.SourceInfo, resultInfo.Text);
                }
                else
                {
                    result = new TextEntity(resultInfo.SourceInfo, "");
                    result.Errors.Add(new LogMessage((int)ErrorCodes.ConverterError, ErrorAsText(filename, resultInfo.Text)));
                    LogStream.AddString(MessageCategory.Error, ErrorAsText(filename, resultInfo.Text));
                }
            }
            catch (Exception e)
            {
                // An exception, including one from writing the input file, gives an entity with
                // null Text and the exception text as its error.
                result = new TextEntity(FormatID, filename, ConverterName, OCR);
                LogStream.AddString(MessageCategory.Error, e.ToString());
                result.Errors.Add(new LogMessage((int)ErrorCodes.ConverterError, e.ToString()));
            }
            return result;
        }

        protected abstract ResultInfo MonitorResult();

        private void MonitorOldFiles()
        {
            while (true)
            {
                try
                {
                    DeleteOldFiles(InputFolder);
                    DeleteOldFiles(OutputFolder);
                }
                catch
                {
                }
                Thread.Sleep(1000);
            }
        }

        private void DeleteOldFile(string file)
        {
            string fileName = Path.GetFileName(file);
            if (fileName.IndexOf(FileMask) != -1)
            {
                TimeSpan span = DateTime.Now - File.GetLastWriteTime(file);
                if (span > AutoDeletingTime)
                {
                    File.Delete(file);
                }
            }
        }

        private void DeleteOldFiles(string directory)
        {
            string[] files = Directory.GetFiles(directory);
            foreach (string fileName in files)
            {
                DeleteOldFile(fileName);
            }
        }

        /// <summary>
        /// Result of one external run. Error says whether Text is extracted text or an error
        /// message, and SourceInfo starts empty for Convert to fill in.
        /// </summary>
        protected class ResultInfo
        {
            public readonly bool Error;
            public readonly string Text;
            public SourceInfo SourceInfo
            {
                get
                {
                    return _SourceInfo;
                }
            }
            SourceInfo _SourceInfo = new SourceInfo();

            public ResultInfo(bool error, string text)
            {
                Error = error;
                Text = text;
            }
        }
    }
}
