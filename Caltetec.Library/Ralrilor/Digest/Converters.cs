/*
 * Holds the process-wide PDF and OCR options that the converters read, and the serializable
 * settings object those options come from. Converters keeps the options in static fields, and
 * InitPDFSettings copies one TextConverterSettings into them. Until InitPDFSettings runs, the
 * statics keep their own defaults: PDF on, OCR off, folders null and both times 0. Code that reads
 * the statics while building objects, such as the converter fields of RecursiveConverter, sees
 * only values set before that point, so InitPDFSettings belongs early in startup.
 * TextConverterSettings also builds the path of its options file once and caches it.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Ralrilor.Common;
using Ralrilor.Digest;

namespace Ralrilor.Digest
{
    public static class Converters
    {
        public static readonly string MailBodyMacros = ":BODY:";
        /// <summary>
        /// Format identifier that PDFConverter uses both as its FormatID and as the TypeID of every
        /// result it returns.
        /// </summary>
        public static readonly string PDFID = "PDF";

        private static bool pdfEnable = true;
        private static bool ocrEnable = false;
        private static string _OCRInput;
        private static string _OCROutput;
        private static string _OCRError;
        /// <summary>
        /// Seconds after which temporary converter files count as old. It is passed with
        /// WaitingForStartTime, also in seconds, into PDFConverter constructors, which turn both
        /// into TimeSpans.
        /// </summary>
        private static int autoDeletingTime;
        private static int waitingForStartTime;

        public static bool PDFEnable
        {
            get
            {
                return pdfEnable;
            }
            set
            {
                pdfEnable = value;
            }
        }

        public static bool OCREnable
        {
            get
            {
                  return ocrEnable;
            }
            set
            {
                ocrEnable = value;
            }
        }

        public static string OCRInput
        {
            get
            {
                return _OCRInput;
            }
            set
            {
                _OCRInput = value;
            }
        }

        public static string OCROutput
        {
            get
            {
                return _OCROutput;
            }
            set
            {
                _OCROutput = value;
            }
        }

        public static string OCRError
        {
            get
            {
                return _OCRError;
            }
            set
            {
                _OCRError = value;
            }
        }

        public static int AutoDeletingTime
        {
            get
            {
                return autoDeletingTime;
            }
            set
            {
                autoDeletingTime = value;
            }
        }

        public static int WaitingForStartTime
        {
            get
            {
                return waitingForStartTime;
            }
            set
            {
                waitingForStartTime = value;
            }
        }

        /// <summary>
        /// Assigns each value through its property, so a null folder in the settings overwrites the
        /// static with null; no folder or time is checked.
        /// </summary>
        public static void InitPDFSettings(TextConverterSettings settings)
        {
            PDFEnable = settings.PDFEnable;
            OCREnable = settings.OCREnable;
            OCRInput = settings.InputFolderOCR;
            OCROutput = settings.OutputFolderOCR;
            OCRError = settings.ErrorFolderOCR;
            AutoDeletingTime = settings.AutoDeletingTime;
            WaitingForStartTime = settings.WaitingForStartTime;
        }
    }

    [Serializable]
    [XmlRoot("TextConverterSettings")]
    public class TextConverterSettings : BaseSerializator
    {
        private static string optionsFilePath;
        private bool ocrEnable = false;

        protected string inputFolderOCR;

        protected string outputFolderOCR;

        protected string errorFolderOCR;

        /// <summary>
        /// Computed on first read and then cached for the process; the getter creates the folder as
        /// a side effect.
        /// </summary>
        public static string OptionsFilePath
        {
            get
            {
                if (optionsFilePath == null)
                {
                    Version vers = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    string programdata = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string folder = Path.Combine(programdata, "RalriLor Digest Server Services v." + vers.Major + "." + vers.Minor + "");
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    optionsFilePath = Path.Combine(folder, "Converters.settings");
                }
                return optionsFilePath;
            }
        }

        public bool OCREnable
        {
            get
            {
                return ocrEnable;
            }
            set
            {
                ocrEnable = value;
            }
        }

        private bool pdfEnable = true;
        public bool PDFEnable
        {
            get
            {
                return pdfEnable;
            }
            set
            {
                pdfEnable = value;
            }
        }

        public string InputFolderOCR
        {
            get
            {
                return inputFolderOCR;
            }
            set
            {
                inputFolderOCR = value;
            }
        }

        public string OutputFolderOCR
        {
            get
            {
                return outputFolderOCR;
            }
            set
            {
                outputFolderOCR = value;
            }
        }

        public string ErrorFolderOCR
        {
            get
            {
                return errorFolderOCR;
            }
            set
            {
                errorFolderOCR = value;
            }
        }
        /// <summary>
        /// Seconds; 3600 is one hour, the same as the PDFConverter field default.
        /// </summary>
        protected int autoDeletingTime = 3600;

        public int AutoDeletingTime
        {
            get
            {
                return autoDeletingTime;
            }
            set
            {
                autoDeletingTime = value;
            }
        }

        /// <summary>
        /// Seconds; once passed through Converters into a converter constructor, this becomes
        /// PDFConverter.WaitingForStartTime.
        /// </summary>
        protected int waitingForStartTime = 15;
        public int WaitingForStartTime
        {
            get
            {
                return waitingForStartTime;
            }
            set
            {
                waitingForStartTime = value;
            }
        }

        public TextConverterSettings()
        { }

        /// <summary>
        /// Sets only the OCR flag and the three folders; PDFEnable stays true and the two times
        /// keep their defaults of 3600 and 15.
        /// </summary>
        public TextConverterSettings(bool ocrEnable, string inputOCR, string outputOCR, string errorOCR)
        {
            this.ocrEnable = ocrEnable;
            this.inputFolderOCR = inputOCR;
            this.outputFolderOCR = outputOCR;
            this.errorFolderOCR = errorOCR;

        }
    }
}
