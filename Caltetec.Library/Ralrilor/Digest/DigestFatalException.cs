/*
 * Exception type for digest errors whose constructors pass a message, an inner exception or
 * serialization data to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Ralrilor.Digest
{
    public class DigestFatalException : Exception
    {
        public DigestFatalException() : base() { }
        public DigestFatalException(string message) : base(message) { }
        public DigestFatalException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Serialization constructor, used when a serialized instance is rebuilt.
        /// </summary>
        public DigestFatalException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        
    }
}
