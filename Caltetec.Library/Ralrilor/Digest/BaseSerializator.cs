/*
 * Saves an object as XML through XmlSerializer and loads it back from a file or stream. Saving
 * uses the instance's runtime type, so a derived class writes its own public members. Loading uses
 * the type the caller names and checks the root element with CanDeserialize first, throwing a
 * general exception when it does not match.
 */
using System.IO;
using System.Xml.Serialization;

namespace Ralrilor.Digest
{

    [System.SerializableAttribute()]
    public class BaseSerializator
    {
        public void SaveToFile(string fileName)
        {
            string folder = Path.GetDirectoryName(fileName);

            // GetDirectoryName gives an empty string for a bare file name, so no folder is created
            // and the file lands in the current directory.
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder)) Directory.CreateDirectory(folder);

            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                SaveToStream(stream);
            }
        }

        public void SaveToStream(Stream stream)
        {
            XmlSerializer serializator = new XmlSerializer(GetType());
            serializator.Serialize(stream, this);
        }

        public static object LoadFromFile(string fileName, System.Type type)
        {
            return LoadFromStream(new FileStream(fileName, FileMode.Open, FileAccess.Read), type);
        }

        public static object LoadFromStream(Stream stream, System.Type type)
        {
            XmlSerializer serializator = new XmlSerializer(type);

            using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(stream))
            {
                // A null resolver stops the reader from fetching external DTDs or entities that
                // the document refers to.
                reader.XmlResolver = null;
                if (serializator.CanDeserialize(reader))
                {
                    return serializator.Deserialize(reader);
                }
                else
                {
                    throw new System.Exception("Bad file format. Deserialization is impossible");
                }
            }
        }
    }
}
