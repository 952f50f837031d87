/*
 * Base class for the parts of a transport message: it carries the UInt16 type code and supplies
 * do-nothing Read, Write and size members that subclasses override. The static CreateSegment
 * factory turns a type code read from the stream into the matching subclass and lets it consume
 * its own bytes.
 */
using System;

using System.IO;

namespace Ralrilor.Digest
{
    public class DigestTransportSegment : IDataInputOutput
    {
        protected ushort type;
        public ushort Type { get { return type; } }

        public UInt64 SegmentSize { get { return NeedSizeOfMemory(); } }
        
        public DigestTransportSegment(ushort type)
        {
            this.type = type;
        }

        #region IDataInputOutput Members

        public virtual void Write(BinaryWriter bw)
        {
        }

        public virtual void Read(BinaryReader br)
        {
        }

        #endregion         

        public virtual UInt64 NeedSizeOfMemory()
        {
            return 0;
        }

        /// <summary>
        /// Query, Response and Autentification all become QuerySegment objects that keep their own
        /// type code; Data is read as a TextSegment and then converted according to its text type.
        /// Other codes return null without reading anything.
        /// </summary>
        public static DigestTransportSegment CreateSegment(SegmentType type, BinaryReader br)
        {
            switch (type)
            {
                case (SegmentType.Query):
                    {
                        QuerySegment segment = new QuerySegment(type);                        
                        segment.Read(br);
                        return segment;
                    }
                case(SegmentType.Response):
                case(SegmentType.Autentification):
                {
                    QuerySegment segment = new QuerySegment(type);
                    segment.Read(br);
                    return segment;                        
                }
                case(SegmentType.Data):
                {
                    TextSegment segment = new TextSegment(br);
                    return segment.ConvertTextSegment();
                }
                default:
                    return null;
            }
        }
    }
}
