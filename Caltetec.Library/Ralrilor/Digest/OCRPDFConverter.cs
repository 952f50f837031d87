/*
 * Runs PDF recognition through an external service by exchanging files in folders. MonitorResult
 * polls every 100 ms until either ID.result.xml in the output folder or the same name in the error
 * folder is readable. On success it returns the text at outputPath, with a page count parsed from
 * the result XML, and deletes both files. On error it returns the HTML-encoded error text once a
 * stop file named ID appears, then deletes both. CreateOcrPdfConverter builds an instance from the
 * Converters settings, or returns null when OCR is disabled.
 */
using System;
using System.IO;
using System.Threading;
using Ralrilor.Common;
using System.Text.RegularExpressions;
using System.Web;

namespace Ralrilor.Digest
{
    class OCRPDFConverter:PDFConverter
    {
        protected string errorFolder;
        readonly string resultXMLExtention = ".result.xml";
        public OCRPDFConverter(string inputFolder, string outputFolder, string errorFolder, int waitingForStartingInSec, int oldFilesInSec)
            :base(inputFolder, outputFolder, waitingForStartingInSec, oldFilesInSec)
        {
            this.errorFolder = errorFolder;
        }

        public string ErrorFolder
        {
            get { return errorFolder; }
        }

        public override string ConverterName
        {
            get
            {
                return "ABBYY Recognition Server v 1.0";
            }
        }

        public override bool OCR
        {
            get
            {
                return true;
            }
        }

        protected override ResultInfo MonitorResult()
        {
            DateTime start = DateTime.Now;
            string resultFile = Path.Combine(outputFolder, ID + resultXMLExtention);
            string errorFile = Path.Combine(errorFolder, ID + resultXMLExtention);
            while (!FileUtilities.CanRead(resultFile) && !FileUtilities.CanRead(errorFile))
            {
                Thread.Sleep(100);
                // The wait is limited only while the input file still exists: after
                // WaitingForStartTime it is deleted if possible and an error is returned. Once the
                // input is taken away, the loop waits without a limit.
                if (File.Exists(inputPath) && DateTime.Now - start > WaitingForStartTime)
                {
                    try
                    {
                        File.Delete(inputPath);
                    }
                    catch { }
                    return new ResultInfo(true, TooBigWaitingStartTimeError);
                }
            }
            ResultInfo result;
            // Success is decided by outputPath existing, not by which file ended the wait.
            if (File.Exists(outputPath))
            {
                result = new ResultInfo(false, FileUtilities.ReadStringData(outputPath));
                if (File.Exists(resultFile))
                {
                    while (!FileUtilities.CanRead(resultFile))
                    {
                        Thread.Sleep(100);
                    }
                    string description = FileUtilities.ReadStringData(resultFile);
                    // Pages becomes -1 when the result XML holds no page count.
                    result.SourceInfo.Pages = GetCountPages(description);
                    File.Delete(resultFile);
                }
                File.Delete(outputPath);
                return result;
            }
            else
            {
                result = new ResultInfo(true, HttpUtility.HtmlEncode(FileUtilities.ReadStringData(errorFile)));
                // The stop file must appear before cleanup, and this wait has no limit.
                string stopFile = Path.Combine(errorFolder, ID);
                while (!FileUtilities.CanRead(stopFile))
                {
                    Thread.Sleep(100);
                }
                File.Delete(stopFile);
                File.Delete(errorFile);
                return result;

            }
        }

        private int GetCountPages(string description)
        {
            int countPages = -1;
            try
            {
                // Example: PageCount = "12" yields 12. With no match, the empty group makes
                // int.Parse throw, and the catch keeps -1, as it does for overflowing numbers.
                Regex regex = new Regex(@"PageCount\s*=\s*""\s*(?<countPages>\d+)");
                Match m = regex.Match(description);
                countPages = int.Parse(m.Groups["countPages"].Value);
            }
            catch { }
            return countPages;
        }

        public static OCRPDFConverter CreateOcrPdfConverter()
        {
            if (Converters.OCREnable)
            {
                return new OCRPDFConverter(
                    Converters.OCRInput,
                    Converters.OCROutput,
                    Converters.OCRError,
                    Converters.WaitingForStartTime,
                    Converters.AutoDeletingTime);
            }
            return null;
        }
    }
}
