/*
 * Frames a list of transport segments into one binary message and parses such a message back. A
 * message starts with the fixed 8-byte FormatLabel and a UInt64 body size, followed by each
 * segment as a UInt16 type code and the segment's own serialised form. AsByteArray writes that
 * layout and FromByteArray reads segments until the declared size is used up. The static helpers
 * read only the 16-byte header to learn the total length, or pull out the leading query segment.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;

namespace Ralrilor.Digest
{
    /// <summary>
    /// Raised when a declared size cannot be handled, as TextSegment.Read does for text blocks
    /// above Int32.MaxValue.
    /// </summary>
    class DataSizeException : Exception
    {
        public DataSizeException()
        {
        }
        public DataSizeException(string st)
            :
            base(st)
        {
        }
    } ;

    public class DigestTransportProtocol
    {
        /// <summary>
        /// Equals the header length: 8 bytes of FormatLabel plus 8 bytes of body size, which is
        /// what GetStreamSize needs to work out the full message length.
        /// </summary>
        public static readonly int CountBytesToDetectSize = 16;

        /// <summary>
        /// Each of the eight byte values is shifted into its own byte position, lowest first;
        /// BinaryWriter writes UInt64 little-endian, so the bytes appear in the message in the
        /// listed order.
        /// </summary>
        public static readonly UInt64 FormatLabel =  (((UInt64)68 << 0) +
                                                    ((UInt64)105 << 8) +
                                                    ((UInt64)103 << 16) +
                                                    ((UInt64)101 << 24) +
                                                    ((UInt64)115 << 32) +
                                                    ((UInt64)116 << 40) +
                                                    ((UInt64)48 << 48) +
                                                    ((UInt64)48 << 56));

        UInt64 allDataSize;                
        List<DigestTransportSegment> segments;

        #region SEGMENTS
        public List<DigestTransportSegment> Segments
        {
            get { return segments; }
        }        
        
        public QuerySegment GetQuerySegment()
        {
            foreach (DigestTransportSegment segment in segments)
            {
                // The type check is needed as well as the class check because CreateSegment also
                // builds QuerySegment objects for Response and Autentification segments.
                if (segment is QuerySegment && segment.Type == (ushort)SegmentType.Query)
                    return (QuerySegment)segment;
            }
            return null;
        }
        #endregion        
        
        public DigestTransportProtocol(Byte[] data)
        {
            FromByteArray(data);
        }        
        
        public DigestTransportProtocol(List<DigestTransportSegment> segments)        
        {            
            this.segments = segments;
        }

        public DigestTransportProtocol(QuerySegment querySegment, List<TextSegment> textSegments)
        {
            segments = new List<DigestTransportSegment>();
            segments.Add(querySegment);
            if (textSegments != null)
            {
                foreach (TextSegment textSegment in textSegments)
                {
                    segments.Add(textSegment);
                }
            }
        }

        /// <summary>
        /// A null authSegment is left out, so the query then comes first; when present, the
        /// authentication segment precedes the query, which is the order LoadQuery expects.
        /// </summary>
        public DigestTransportProtocol(QuerySegment authSegment, QuerySegment querySegment, List<TextSegment> textSegments)
        {
            segments = new List<DigestTransportSegment>();
            if(authSegment!=null)
                segments.Add(authSegment);
            segments.Add(querySegment);
            if (textSegments != null)
            {
                foreach (TextSegment textSegment in textSegments)
                {
                    segments.Add(textSegment);
                }
            }
        }

		public DigestTransportProtocol(QuerySegment querySegment)
        {
            segments = new List<DigestTransportSegment>();
            segments.Add(querySegment);
        }

        public DigestTransportProtocol(QuerySegment authSegment, QuerySegment querySegment)
        {
            segments = new List<DigestTransportSegment>();
            if (authSegment != null)
                segments.Add(authSegment);
            segments.Add(querySegment);
        }
                
        public Byte[] AsByteArray()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(DigestTransportProtocol.FormatLabel);

            //calv all data size;
            allDataSize = 0;
            
            foreach(DigestTransportSegment seg in segments)
            {
                // Each segment adds its payload size plus 2 bytes for the UInt16 type code and 8
                // bytes for a length prefix, such as the UInt64 that TextSegment.Write puts first.
                // Example: a text segment with 20 settings bytes and 100 text bytes adds 124 + 2 +
                // 8 = 134.
                allDataSize += seg.NeedSizeOfMemory()+(UInt64)sizeof(UInt16)+(UInt64)sizeof(UInt64);
            }

            writer.Write(allDataSize);

            foreach (DigestTransportSegment seg in segments)
            {
                writer.Write(seg.Type);
                seg.Write(writer);
            }

            writer.Flush();
            // Trimming Capacity to Length makes GetBuffer return an array of exactly the written
            // bytes instead of the stream's larger internal buffer.
            stream.Capacity = (int)stream.Length;
            
            return stream.GetBuffer();
        }               

        public bool IsSupportedFormat(byte[] data)
        {
            MemoryStream stream = new MemoryStream(data);
            BinaryReader reader = new BinaryReader(stream);
            UInt64 fl = reader.ReadUInt64();
            if (fl != DigestTransportProtocol.FormatLabel)
                return false;

            return true;
        }

        public static UInt64 GetStreamSize(Byte[] data)
        {
            UInt64 streamSize = 0;
            
            MemoryStream stream = new MemoryStream(data);
            BinaryReader reader = new BinaryReader(stream);
            UInt64 fl = reader.ReadUInt64();
            if (fl != DigestTransportProtocol.FormatLabel)
            {
                throw new Exception("This format is not supported");
            }

            streamSize = reader.ReadUInt64();

            // Adds the header back: body size plus 8 for the label plus 8 for the size field, so a
            // body of 100 bytes gives a total of 116. The array must hold at least these 16 bytes.
            return streamSize + (UInt64)Marshal.SizeOf(DigestTransportProtocol.FormatLabel) + 8;
        }
        
        public List<TextSegment> ExtractTextData()
        {
            List<TextSegment> retTextData = new List<TextSegment>();
            
            foreach(DigestTransportSegment segment in segments)
            {
                if (segment is TextSegment)
                {
                    retTextData.Add(segment as TextSegment);
                }
            }

            return retTextData;
        }

        void FromByteArray(Byte[] data)
        {
            MemoryStream stream = new MemoryStream(data);
            BinaryReader reader = new BinaryReader(stream);

            UInt64 fl = reader.ReadUInt64();
            if (fl != DigestTransportProtocol.FormatLabel)
            {
                throw new Exception("This format is not supported");
            }

            allDataSize = reader.ReadUInt64();
            // The border is an absolute stream position because reading started at offset 0 of the
            // array; segments are read while the position is below it.
            UInt64 readBorder = allDataSize + (UInt64)Marshal.SizeOf(allDataSize) + (UInt64)Marshal.SizeOf(fl);

            segments = new List<DigestTransportSegment>();

            while ((UInt64)reader.BaseStream.Position < readBorder)
            {
                UInt16 type = reader.ReadUInt16();
                // CreateSegment returns null for type codes it does not handle, and that null is
                // stored as is.
                segments.Add(DigestTransportSegment.CreateSegment((SegmentType)type, reader));
            }
        }

        public static QuerySegment LoadQuery(Byte[] firstBlock)
        {
            
            MemoryStream stream = new MemoryStream(firstBlock);
            BinaryReader reader = new BinaryReader(stream);
            
            UInt64 fl = reader.ReadUInt64();
            
            if (fl != DigestTransportProtocol.FormatLabel)
            {
                throw new Exception("This format is not supported");
            }

            UInt64 allDataSize = reader.ReadUInt64();
            UInt64 readBorder = allDataSize + (UInt64)Marshal.SizeOf(allDataSize) + (UInt64)Marshal.SizeOf(fl);

            UInt16 type = reader.ReadUInt16();
            // An authentication segment in front of the query is parsed only to move the reader
            // past it, then discarded.
            if (type == (UInt16)SegmentType.Autentification)
            {
                DigestTransportSegment.CreateSegment((SegmentType)type, reader);
                type = reader.ReadUInt16();
            }
            if (type != (UInt16)SegmentType.Query)
                throw new Exception("First segment must be query segment.");

            return (QuerySegment)DigestTransportSegment.CreateSegment((SegmentType)type, reader);
        }        
    }
}
