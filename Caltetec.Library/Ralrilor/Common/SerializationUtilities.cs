/*
 * Writes objects to XML files or strings with XmlSerializer and reads them back, optionally
 * validating against an XML schema. Each public Deserilize overload wraps its source in a
 * StreamReader and passes it to _Deserilize. _Deserilize builds the reader, checks that the root
 * element fits the type, then deserializes; schema validation problems become exceptions through
 * ValidationCallBack. CanDeserialize and CanDeserializeString only test whether the root fits, and
 * return false on any failure instead of throwing.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Xml.Schema;

namespace Ralrilor.Common
{
    public class ObjectSerializer
    {
        public static void SerializeToShareFile(String fileName, object objectToSerialize)
        {
            // The file is written first and only then passed to
            // FileUtilities.SetAllPermitionsToFile, so that call acts on the finished file.
            Serialize(fileName, objectToSerialize);
            FileUtilities.SetAllPermitionsToFile(fileName);
        }

        public static void Serialize(String fileName, object objectToSerialize)
        {
            var dir = Path.GetDirectoryName(fileName);
            // GetDirectoryName gives an empty string for a bare file name, hence the check.
            // Missing directories are created so the StreamWriter below does not throw
            // DirectoryNotFoundException.
            if(!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // The serializer is built from the runtime type, so members of a derived class are
            // written too; a null object throws NullReferenceException here.
            XmlSerializer xmlSerializer = new XmlSerializer(objectToSerialize.GetType());

            // StreamWriter overwrites any existing file and writes UTF-8 by default.
            using (StreamWriter streamWriter = new StreamWriter(fileName))
            {
                xmlSerializer.Serialize(streamWriter, objectToSerialize);
            }
        }

        public static string SerializeToString(object objectToSerialize)
        {
            XmlSerializer s = new XmlSerializer(objectToSerialize.GetType());
            MemoryStream ms = new MemoryStream();
            s.Serialize(ms, objectToSerialize);
            // Rewinding is required: without it ReadToEnd would start at the end of the stream and
            // return an empty string.
            ms.Position = 0;
            return new StreamReader(ms).ReadToEnd();
        }

        public static bool CanDeserialize(String fileName, Type type)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(type);
                using (StreamReader streamReader = new StreamReader(fileName))
                {
                    // A null XmlResolver stops the reader from fetching external resources such as
                    // a DTD referenced by the file.
                    using (XmlReader reader = new XmlTextReader(streamReader) { XmlResolver = null })
                    {
                        // This only checks that the first element matches the root the serializer
                        // expects; the rest of the document is not examined.
                        return serializer.CanDeserialize(reader);
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public static bool CanDeserializeString(string xmlData, Type type)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(type);
                // The string is encoded as UTF-8 so it can be read through a stream like a file.
                using (StreamReader streamReader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xmlData))))
                {
                    using (XmlReader reader = new XmlTextReader(streamReader) { XmlResolver = null })
                    {
                        return serializer.CanDeserialize(reader);
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public static object DeserilizeFromString(string xmlData, Type type)
        {
            using (StreamReader streamReader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xmlData))))
            {
                
                return _Deserilize(streamReader, null, null, type);
            }
        }

        /// <summary>
        /// scheme is passed to Schemas.Add as the schema location and nmspace as its target
        /// namespace; a null scheme turns validation off.
        /// </summary>
        public static object DeserilizeFromString(string xmlData, string scheme, string nmspace, Type type)
        {
            using (StreamReader streamReader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xmlData))))
            {
                return _Deserilize(streamReader, scheme, nmspace, type);
            }
        }

        public static object Deserilize(String fileName, Type type)
        {
            using (StreamReader streamReader = new StreamReader(fileName))
            {
                return _Deserilize(streamReader, null, null, type);
            }
        }

        public static object Deserilize(String fileName, string scheme, string nmspace, Type type)
        {
            using (StreamReader streamReader = new StreamReader(fileName))
            {
                return _Deserilize(streamReader, scheme, nmspace, type);
            }
        }

        /// <summary>
        /// Throwing from the handler ends deserialization at the first reported validation problem,
        /// and the message is carried in the exception.
        /// </summary>
        private static void ValidationCallBack(object sender, ValidationEventArgs args)
        {
            throw new Exception("ValidationCallBack: " + args.Message);
        }

        private static object _Deserilize(StreamReader xmlStream, string scheme, string nmspace, Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            // When no schema is given, null settings give XmlReader.Create its defaults, with no
            // validation.
            XmlReaderSettings readerSettings = null;
            if (scheme != null)
            {
                readerSettings = new XmlReaderSettings();
                readerSettings.ValidationType = ValidationType.Schema;
                readerSettings.Schemas.Add(nmspace, scheme);
                readerSettings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
            }

            // Only the XmlReader is disposed here; the StreamReader belongs to the calling
            // overload's using block.
            using (XmlReader reader = XmlReader.Create(xmlStream, readerSettings))
            {
                // The root is checked first, so a mismatch surfaces as this generic Exception
                // rather than the serializer's own error.
                if (serializer.CanDeserialize(reader))
                {
                    return serializer.Deserialize(reader);
                }
                else
                {
                    throw new Exception("Bad xml format. Deserialization is impossible");
                }
            }
        }
    }
}
