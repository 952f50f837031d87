/*
 * Decompresses an LZ-compressed RTF body back into RTF text, using a 4096-byte sliding window that
 * starts preloaded with fixed RTF text. The 16-byte header is read as four 32-bit words, and only
 * the second, the uncompressed length, is used.
 */
using System;
using System.Text;

namespace Ralrilor.Digest
{
    internal class LZFuDecompessor
    {
        private uint Byte4Int(byte[] buf, long offset)
        {
            byte[] tmp = new byte[4];
            Array.Copy(buf, offset, tmp, 0, 4);
            return BitConverter.ToUInt32(tmp,0);
        }

        public byte[] Decompress(byte[] lzData)
        {
            long position = 0;
            Byte4Int(lzData, position);
            position += 4;
            uint dataLength = Byte4Int(lzData, position);
            position += 4;
            Byte4Int(lzData, position);
            position += 4;
            Byte4Int(lzData, position);
            position += 4;
            byte[] data = new byte[lzData.Length - 16];
            Array.Copy(lzData, 16, data, 0, (lzData.Length - 16));
            position = 0;
            // The preset text stays at the front of the output, so the returned array is
            // dataLength + 207 bytes with those 207 bytes first.
            byte[] output = new byte[dataLength + 207];
            long outOffset = 0;
            uint flags = 0;
            long flagCount = 0;
            string initS = @"{\rtf1\ansi\mac\deff0\deftab720{\fonttbl;}{\f0\fnil \froman \fswiss \fmodern \fscript \fdecor MS Sans SerifSymbolArialTimes New RomanCourier{\colortbl\red0\green0\blue0" + '\r' + '\n' + @"\par \pard\plain\f0\fs20\b\i\u\tab\tx";
            Array.Copy(Encoding.ASCII.GetBytes(initS), output, 207);
            outOffset = 207;

            while (outOffset < dataLength + 207)
            {
                // One flag byte precedes every 8 tokens. The low bit of the progressively shifted
                // byte tells whether the next token is a literal byte or a back-reference.
                flags = (flagCount++ % 8) == 0 ? data[position++] : flags >> 1;

                if ((flags & 1) == 1)
                {
                    int ref1 = data[position++] << 4 | data[position] >> 4;
                    int length = (data[position++] & 0xF) + 2;
                    // The 12-bit offset is placed within the 4096-byte block of the current output
                    // position and moved back one block if it is not behind that position. At
                    // outOffset 5000, offset 300 gives 4396, but offset 1000 gives 5096 and so
                    // 1000. Lengths run from 2 to 17.
                    ref1 = (int)(outOffset / 4096) * 4096 + ref1;
                    if (ref1 >= outOffset)
                    {
                        ref1 = ref1 - 4096;
                    }
                    int end = ref1 + length;
                    try
                    {
                        while (ref1 < end)
                        {
                            output[outOffset++] = output[ref1++];
                        }
                    }
                    catch 
                    {
                    }
                }
                else
                {
                    output[outOffset++] = data[position++];
                }
            }
            return output;
        }
    }
}
