/*
 * Implements the Data transport segment, which holds a serialised settings block and a raw byte
 * payload. In the message it is a UInt64 size, a UInt32 settings length, the settings bytes and
 * the payload bytes; Read and Write follow that order, and NeedSizeOfMemory gives the size value.
 * After reading, ConvertTextSegment turns plain-text segments into PlaneTextSegment, which keeps
 * the payload decoded as a UTF-8 string, while binary ones stay as they are.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace Ralrilor.Digest
{
    public class TextSegment : DigestTransportSegment
    {
        internal byte[]       textAsBinary;
        public byte[]       TextAsBinary
        {
            get { return textAsBinary; }
        }
        
        TextDataSettings    textSettings;
        byte[]       textSettingsAsBinary;

        public TextDataSettings TextSettings
        {
            get { return textSettings; }
            // Setting the property serialises the settings at once, keeping textSettingsAsBinary
            // in step with textSettings for size calculation and writing.
            set 
            {
                textSettings = value; 
                textSettingsAsBinary = textSettings.AsBinaryArray();
            }
        }

        public UInt32 SizeOfTextSettings   {   get { return NeedSizeOfTextSettings(); }      }

        

        public TextSegment(BinaryReader br) :
            base((ushort)SegmentType.Data)
        {
            Read(br);
        }

        /// <summary>
        /// Leaves settings and payload null, so a subclass must set both before the size or Write
        /// is used.
        /// </summary>
        public TextSegment()
            : base((ushort)SegmentType.Data)
        {
        }
        public TextSegment(string name, byte[] text)
            : base((ushort)SegmentType.Data)
        {
            this.TextSettings = new TextDataSettings(name, TextType.BINARY);
            this.textAsBinary = text;            
        }

        public TextSegment(TextDataSettings textDataSettings)
            : base((ushort)SegmentType.Data)
        {
            this.TextSettings = textDataSettings;
        }

        UInt32 NeedSizeOfTextSettings()
        {
            return (UInt32)textSettingsAsBinary.Length;                
        }

        public override void Read(BinaryReader br)
        {
            UInt64 dataSize = br.ReadUInt64();            

            UInt32 sizeOfSettings = br.ReadUInt32();
            this.textSettingsAsBinary = br.ReadBytes((int)sizeOfSettings);
            this.textSettings = new TextDataSettings(this.textSettingsAsBinary);

            // The size counts the 4-byte settings length, the settings and the payload, so the
            // payload length is what remains: with 20 settings bytes and 100 payload bytes the
            // size is 124, and 124 - 4 - 20 = 100.
            UInt64 helpBlockSize = dataSize - 4 - sizeOfSettings;
            
            // for text 
            if (helpBlockSize > Int32.MaxValue)
            {
                // ReadBytes takes an int length, so payloads above Int32.MaxValue bytes cannot be
                // read in one piece.
                throw new DataSizeException("Too large size of segment: " + helpBlockSize+"bytes");
            }

            textAsBinary = br.ReadBytes((int)helpBlockSize);
        }

        public override void Write(BinaryWriter bw)
        {            
            // The size written first is NeedSizeOfMemory, which excludes this 8-byte field itself;
            // Read relies on that when it subtracts.
            bw.Write(NeedSizeOfMemory());
            bw.Write(SizeOfTextSettings);
            bw.Write(this.textSettingsAsBinary);
            bw.Write(textAsBinary);

            bw.Flush();
        }

        public static TextSegment CreatePlainTextSegment(string text)
        {            
            return new PlaneTextSegment(text);
        }

        public static TextSegment CreatePlainTextSegment(string name, string text)
        {
            return new PlaneTextSegment(name, text);
        }

        public static TextSegment CreateBinaryTextSegment(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return (CreateBinaryTextSegment(Path.GetFileName(path), stream));
            }
        }

        public static TextSegment CreateBinaryTextSegment(Stream stream)
        {
            return CreateBinaryTextSegment("noname", stream);
        }

        public static TextSegment CreateBinaryTextSegment(string name, Stream stream)
        {
            // Reads stream.Length bytes from the current position, so the stream must support
            // Length; closing the reader also closes the passed stream.
            BinaryReader reader = new BinaryReader(stream);
            Byte[] data = reader.ReadBytes((int)stream.Length);
            reader.Close();
            return new TextSegment(name, data);
        }

        public static TextSegment CreateBinaryTextSegment(string name, byte[] data)
        {
            return new TextSegment(name, data);
        }

        public override ulong NeedSizeOfMemory()
        {
            UInt64 size = 0;
            
            // Marshal.SizeOf of the UInt32 settings length is 4, so the result is 4 + settings
            // bytes + payload bytes.
            size += (UInt64)Marshal.SizeOf(SizeOfTextSettings) + SizeOfTextSettings;
     
            size += (UInt64)textAsBinary.Length;
            
            return size;
        }

        public TextSegment ConvertTextSegment()
        {
            // Any text type other than PLAIN or BINARY causes an exception, which propagates out
            // of CreateSegment and the message parse.
            switch (TextSettings.TypeOfText)
            {
                case (TextType.PLAIN):
                    return new PlaneTextSegment(this);                    
                case (TextType.BINARY):
                    return this;                    
                default:
                    throw new Exception("Text type is not suppported");
            }
        }
    }

    public class PlaneTextSegment : TextSegment
    {
        string text;
        public string Text
        {
            get { return text; }
        }

        /// <summary>
        /// The payload is set before TextSettings, so both are ready when construction ends and the
        /// string and its UTF-8 bytes describe the same text.
        /// </summary>
        public PlaneTextSegment(string text)
        {
            this.text = text;
            //create UTF8-byte array of it;            
            textAsBinary = System.Text.Encoding.UTF8.GetBytes(Text);
            TextSettings = new TextDataSettings(TextType.PLAIN);            
        }

        /// <summary>
        /// Shares the source segment's settings object and byte array rather than copying them, and
        /// decodes the bytes as UTF-8 to fill Text.
        /// </summary>
        public PlaneTextSegment(TextSegment textSegment)            
        {
            TextSettings = textSegment.TextSettings;
            textAsBinary = textSegment.textAsBinary;

            text = System.Text.Encoding.UTF8.GetString(textAsBinary);            
        }

        public PlaneTextSegment(string name, string text)
        {
            this.text = text;
            //create UTF8-byte array of it;            
            textAsBinary = System.Text.Encoding.UTF8.GetBytes(Text);
            TextSettings = new TextDataSettings(name, TextType.PLAIN);
        }
    }    
}
