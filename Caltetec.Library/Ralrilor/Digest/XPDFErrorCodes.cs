/*
 * Maps a fixed set of error codes to messages: the static constructor fills Errors with one
 * LogMessage per ErrorCodes value, and GetError looks a code up by linear scan.
 */
using System.Collections.Generic;

namespace Ralrilor.Digest
{
	static class XPDFErrorCodes
	{
		public enum ErrorCodes {NoError   = 0,
							 OpeningPdfError  =1,
							 OpeningOutputFileError =2,
							 PdfPermissionsError =3,
							 OtherError = 99}
		
		public static List<LogMessage> Errors;
		public static string NoErrorMessage;
		public static string OpeningPdfErrorMessage;
		public static string OpeningOutputFileErrorMessage;
		public static string PdfPermissionsErrorMessage;
		public static string OtherErrorMessage;

		static XPDFErrorCodes()
		{
			Errors = new List<LogMessage>();
			NoErrorMessage  = "No error.";
			OpeningPdfErrorMessage = "Error opening a PDF file.";
			OpeningOutputFileErrorMessage = "Error opening an output file.";
			PdfPermissionsErrorMessage   = "Error related to PDF permissions." ;
			OtherErrorMessage = "Other error.";
			// Codes 4 to 98 get no entry.
			Errors.Add(new LogMessage((int)ErrorCodes.NoError       , NoErrorMessage));
			Errors.Add(new LogMessage((int)ErrorCodes.OpeningPdfError, OpeningPdfErrorMessage));
			Errors.Add(new LogMessage((int)ErrorCodes.OpeningOutputFileError, OpeningOutputFileErrorMessage));
			Errors.Add(new LogMessage((int)ErrorCodes.PdfPermissionsError  , PdfPermissionsErrorMessage));
			Errors.Add(new LogMessage((int)ErrorCodes.OtherError, OtherErrorMessage));
		}

        /// <summary>
        /// Returns the first entry with the code, or null for unlisted codes: GetError(3) gives the
        /// permissions message, and GetError(5) gives null.
        /// </summary>
        public static LogMessage GetError(int code)
        {
            foreach (LogMessage item in Errors)
            {
                if (item.Code == code)
                {
                    return item;
                }
            }
            return null;
        }
	}
}
