/*
 * Declares the segment and text type codes, a delegate that derives a size from a first data
 * block, and an interface for writing, reading and sizing data.
 */
using System;
using System.IO;

namespace Ralrilor.Digest
{
    public enum SegmentType
    {
        Query = 0,
        Response = 1,
        Data = 2,
        Autentification = 3
    }
    public enum TextType
    {
        PLAIN = 0,
        XML = 1,
        BINARY = 2,
        URL = 3,
        Unknown = 4
    }
    public delegate UInt64 DataPassedSizeHandler(Byte[] firstBlock);

    interface IDataInputOutput
    {
        void Write(BinaryWriter bw);
        void Read(BinaryReader br);
        ulong NeedSizeOfMemory();
    }
};
