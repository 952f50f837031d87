/*
 * Static tests that classify an input by its name and bytes so callers can pick a conversion
 * route: container, PDF, TIFF or digest file. Container and PDF detection ask the external
 * converter library to identify the bytes. TIFF and digest detection look at the file extension,
 * and the TIFF test also checks the first two bytes.
 */
using System;
using System.IO;
using Isv738.ASCnvLib;

namespace Ralrilor.Digest
{
    public static class Formats
    {
        private static readonly string pdfID = "PDF";
        private static readonly string pdfExtention = (".pdf").ToLowerInvariant();
        private static readonly string tifExtention = (".tif").ToLowerInvariant();
        private static readonly string digestExtention = (".digest").ToLowerInvariant();
        private static readonly string digExtention = (".dig").ToLowerInvariant();

        public static bool IsContainer(string filename, byte[] data)
        {
            Converter.SourceInfo info = default(Converter.SourceInfo);
            Converter.ErrorInfo error = default(Converter.ErrorInfo);
            bool supported = false;
            Converter.ConvertIsMemorySupported(filename, data, ref supported, ref info, ref error);
            // An Outlook 2007 MSG counts as a container even when the library reports it
            // unsupported; the library call runs first either way.
            if (MsgExtractor.IsMsgOutlook2007(filename, data))
            {
                return true;
            }
            return supported;
        }

        public static bool IsDIGEST(string fileName, byte [] data)
        {
            string ext = GetExtentionInLowerCase(fileName);
            // This is a substring match, so .dig also matches .digest, .digx or any extension
            // containing it.
            if ( ext.IndexOf(Formats.digExtention) > -1 | ext.IndexOf(Formats.digestExtention) > -1)
                return true;
            else
                return false;
        }

        private static string GetExtentionInLowerCase(string filename)
        {
            try
            {
                return Path.GetExtension(filename).ToLowerInvariant();
            }
            catch
            {
                // Fallback used when Path.GetExtension throws: returns the text from the last dot
                // on, not lowercased.
                return filename.Substring(filename.LastIndexOf('.'));
            }
        }

        public static bool IsPDF(string filename, byte[] data)
        {
            Converter.SourceInfo info = default(Converter.SourceInfo);
            Converter.ErrorInfo error = default(Converter.ErrorInfo);
            Converter.ConvertIsMemorySupported(data, ref info, ref error);
            return string.Compare(pdfID, info.FormatId, true) == 0;
        }

        public static bool IsTiff(string filename, byte[] data)
        {
            string ext = GetExtentionInLowerCase(filename);
            // Bytes II (0x49 0x49) and MM (0x4D 0x4D) are the TIFF byte-order marks; the extension
            // test also accepts .tiff.
            return ext.IndexOf(Formats.tifExtention) > -1 && data != null && data.Length > 2 && ((data[0] == 0x49 && data[1] == 0x49) || (data[0] == 0x4d && data[1] == 0x4d));
        }
    }
}
