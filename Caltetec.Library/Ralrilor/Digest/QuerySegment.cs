/*
 * Carries a query payload as raw bytes inside a transport segment tagged with a segment type. On
 * the wire the payload follows a size value: Write emits SegmentSize and then the bytes, and Read
 * takes a 64-bit length and then that many bytes.
 */
using System;
using System.IO;

namespace Ralrilor.Digest
{
    public class QuerySegment : DigestTransportSegment
    {
        #region members
        private byte[] queryAsBinary = null;
        #endregion
        
        #region properties
        public byte[] QueryAsBinary { get { return queryAsBinary; } }
        #endregion

        #region constructors
        public QuerySegment(SegmentType type) : base((UInt16)type) { }
        public QuerySegment(SegmentType type, byte[] query) : base((UInt16)type)
        {
            queryAsBinary = query;
        }
        #endregion

        #region override methods
        public override void Write(BinaryWriter bw)
        {
            bw.Write(SegmentSize);
            bw.Write(queryAsBinary);
            bw.Flush();
        }
        public override void Read(BinaryReader br)
        {
            UInt64 size = br.ReadUInt64();
            // BinaryReader.ReadBytes takes an Int32 count, so lengths above Int32.MaxValue are
            // rejected before the cast.
            if (size > Int32.MaxValue)
            {
                throw new DataSizeException("Too large size of segment: " + size + "bytes");
            }
            queryAsBinary = br.ReadBytes((Int32)size);
        }
        /// <summary>
        /// Needs a payload set by the two-argument constructor or by Read; after the type-only
        /// constructor with no Read, the array is null and this throws.
        /// </summary>
        public override ulong NeedSizeOfMemory()
        {
            return (UInt64)queryAsBinary.Length;
        }
        #endregion

        #region static
        /// <summary>
        /// Returns null for a null argument instead of building a segment with no payload.
        /// </summary>
        public static QuerySegment CreateAutentificationSegment(Autentification autentification)
        {
            if (autentification == null)
            {
                return null;
            }
            return new QuerySegment(SegmentType.Autentification, autentification.ToArray());
        }
        #endregion
    }
}
