/*
 * Base for converter classes. It formats a conversion failure as a fixed message naming the file,
 * followed by details on a new line. It also offers an overridable Stop that does nothing by
 * default.
 */
using System;
using Isv738.ASCnvLib;

namespace Ralrilor.Digest
{
    public abstract class ErrorProcessor : BaseResponse
    {
        protected const string converterErrorComment = "File $file$ cannot be converted (text data can not be extracted from it). File was damaged or has unsupported version.  ";

        protected string ErrorAsText(string filename, Converter.ErrorInfo errorInfo)
        {
            string result = "";
            // A zero code means success and yields an empty string. For example, code 5 for a.doc
            // gives the template naming a.doc, a newline, then " Code = 5 Message = " and the
            // message.
            if (errorInfo.Code != 0)
            {
                result = converterErrorComment.Replace("$file$", filename);
                result += Environment.NewLine;
                result += " Code = " + errorInfo.Code + " Message = " + errorInfo.Message;
            }
            return result;
        }

        protected string ErrorAsText(string filename, string message)
        {
            string result = "";
            result = converterErrorComment.Replace("$file$", filename);
            result += Environment.NewLine;
            result += message;
            return result;
        }

        public virtual void Stop()
        { 
        }
    }
}
