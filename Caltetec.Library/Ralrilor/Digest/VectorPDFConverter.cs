/*
 * Waits for a non-OCR PDF converter that exchanges files under the common application data folder.
 * MonitorResult polls every 100 ms, with no time limit, until outputPath or ID.error exists, then
 * waits until that file is readable. It returns the file's text, with the error flag set only for
 * the error file, and deletes the file, ignoring deletion failures.
 */
using System.IO;
using System.Threading;
using Ralrilor.Common;

namespace Ralrilor.Digest
{
	class VectorPDFConverter: PDFConverter
    {
        /// <summary>
        /// The default folders are Input and Output under CommonApplicationData\PDF Converter.
        /// </summary>
        static string dirpath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)
            , "PDF Converter");
        public static string DefaultInputPath = Path.Combine(dirpath, "Input");
        public static string DefaultOutputPath = Path.Combine(dirpath, "Output");
        public static string ErrorExtention = ".error";
        public override string ConverterName
        {
            get
            {
                return "NP Vector PDF Converter";
            }
        }

        public override bool OCR
        {
            get
            {
                return false;
            }
        }

        public VectorPDFConverter(string inputFolder, string outputFolder, int waitingForStartingInSec, int oldFilesInSec)
            : base(inputFolder, outputFolder, waitingForStartingInSec, oldFilesInSec)
        {
        }

        protected override ResultInfo MonitorResult()
        {
            // The error file lives in the output folder, named by ID plus .error.
            string errorPath = Path.Combine(outputFolder, ID + ErrorExtention);
            while (!File.Exists(outputPath) && !File.Exists(errorPath))
            {
                Thread.Sleep(100);
            }
            // When both files exist, the output wins.
            if (File.Exists(outputPath))
            {
                while (!FileUtilities.CanRead(outputPath))
                {
                    Thread.Sleep(100);
                }
                ResultInfo result = new ResultInfo(false, FileUtilities.ReadStringData(outputPath));
                try
                {
                    File.Delete(outputPath);
                }
                catch (System.Exception)
                {
                }
                return result;
            }
            if (File.Exists(errorPath))
            {
                while (!FileUtilities.CanRead(errorPath))
                {
                    Thread.Sleep(100);
                }
                ResultInfo result = new ResultInfo(true, FileUtilities.ReadStringData(errorPath));
                try
                {
                    File.Delete(errorPath);
                }
                catch (System.Exception)
                {
                }
                return result;
            }

            // Reached only when the file that ended the wait was removed before these checks;
            // callers then get null.
            return null;//nothing
        }

	}
}
