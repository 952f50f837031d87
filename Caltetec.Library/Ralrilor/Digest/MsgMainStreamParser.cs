/*
 * Extracts readable text from RTF held in a byte buffer and returns it as UTF-16 bytes. GetSource
 * first maps each font tag to its \fcharset number, then processTags walks the text recursively,
 * one call per brace group, splitting it into control words and text runs at separator characters.
 * tagProcessor turns each token into bytes in the current code page and tracks whether copying is
 * on. tagConvert re-encodes the collected bytes to UTF-16 and appends them to procOut. procOut and
 * charSets live on the instance, so one parser serves one GetSource call. TextEntity, the result
 * type, is also declared here.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ralrilor.Digest
{
    internal class MsgMainStreamParser
    {
        private int par = 0;
        private Dictionary<string, int> charSets = new Dictionary<string, int>();
        /// <summary>
        /// Maps an RTF \fcharset value to a Windows code page: for example, 204 maps to 1251 and
        /// 128 to 932, while charset 1 maps to 0.
        /// </summary>
        private Dictionary<int, int> codePages = new Dictionary<int, int>();
        private Dictionary<string, string> tagCompares = new Dictionary<string, string>();
        /// <summary>
        /// Any of these characters ends a token. The writable ones are also passed on as
        /// one-character tokens, while newlines and braces are never written.
        /// </summary>
        private string separators = @"\{}<>" + '\n' + '\r' + " \"";
        private string writableSeparators = "<> \"";
        private string nonWritableSeparators = "{}" + '\n' + '\r';
        /// <summary>
        /// A control word listed here turns copying on; one listed in closetags turns it off until
        /// the next open tag.
        /// </summary>
        private string opentags = @"\htmlrtf0,\plain,\fldrslt";
        private string closetags = @"\htmlrtf,\pict,\bkmkstart,\field,\bkmkend,\webhidden,\fdecor";

        private MemoryStream procOut = new MemoryStream();

        public MsgMainStreamParser()
        {
            codePages.Add(0x0000, 1252);
            codePages.Add(0x0001, 0x0000);
            codePages.Add(0x0002, 1252);
            codePages.Add(0x004D, 10000);
            codePages.Add(0x004E, 10001);
            codePages.Add(0x004F, 10003);
            codePages.Add(0x0053, 10005);
            codePages.Add(0x0054, 10004);
            codePages.Add(0x0055, 10006);
            codePages.Add(0x0056, 10081);
            codePages.Add(0x0057, 10021);
            codePages.Add(0x0058, 10029);
            codePages.Add(0x0059, 10007);
            codePages.Add(0x0080, 932);
            codePages.Add(0x0081, 949);
            codePages.Add(0x0082, 1361);
            codePages.Add(0x0086, 936);
            codePages.Add(0x0088, 950);
            codePages.Add(0x00A1, 1253);
            codePages.Add(0x00A2, 1254);
            codePages.Add(0x00A3, 1258);
            codePages.Add(0x00B1, 1255);
            codePages.Add(0x00B2, 1256);
            codePages.Add(0x00BA, 1257);
            codePages.Add(0x00CC, 1251);
            codePages.Add(0x00DE, 874);
            codePages.Add(0x00EE, 1250);
            codePages.Add(0x00FE, 437);
            codePages.Add(0x00FF, 850);

            tagCompares.Add(@"\par", "" + '\r' + '\n');
            tagCompares.Add(@"\tab", " ");
        }

        public byte[] GetSource(byte[] RtfData)
        {
            // Parsing begins at index 208, so RtfData must hold more than 208 bytes; the top-level
            // call then runs until a closing brace at its own level.
            int processPosition = 208;
            bool mayCopy = true;

            string data = Encoding.ASCII.GetString(RtfData);
            // For example, {\f1\fswiss\fcharset204 Arial;} stores charSets[\f1] = 204; a later
            // match for the same font overwrites the earlier entry.
            foreach (Match font in Regex.Matches(data, @"(\\f\d+)[^;{}]*\\fcharset(\d+)"))
                charSets[font.Groups[1].Value] = int.Parse(font.Groups[2].Value);

            processTags(ref data, ref processPosition, ref mayCopy);

            return this.procOut.ToArray();
        }

        private byte[] processTags(ref string data, ref int position, ref bool mayCopy)
        {
            par++;
            int curCP;
            // Every group starts at code page 1252, the entry for charset 0, whatever font its
            // parent group used.
            codePages.TryGetValue(0x0000, out curCP);
            int outCP = curCP;
            StringBuilder buffer = new StringBuilder();
            MemoryStream tagOut = new MemoryStream();
            bool spaceCopy = false;
            bool bisClose = false;

            while (!bisClose)
            {
                // A backslash starts a token even though it is a separator, so \par stays one
                // token. Text then runs up to the next separator, so \'e9t becomes one token that
                // tagProcessor splits into byte 0xE9 and t.
                if (!separators.Contains(data[position].ToString()) | (data[position] == '\\' & buffer.Length == 0))
                {
                    do
                    {
                        buffer.Append(data[position]);
                        position++;
                    }
                    while (!separators.Contains(data[position].ToString()));
                }
                if (buffer.Length != 0)
                {
                    byte[] buff = this.tagProcessor(buffer.ToString(), ref mayCopy, ref spaceCopy, ref curCP);
                    buffer.Remove(0, buffer.Length);
                    tagOut.Write(buff, 0, buff.Length);
                }

                // Bytes gathered before a font switch are in the old code page, so they are
                // flushed with outCP before the new code page takes over.
                if (curCP != outCP)
                {
                    byte[] buff = tagConvert(tagOut, outCP);
                    procOut.Write(buff, 0, buff.Length);
                    outCP = curCP;
                }

                if (writableSeparators.Contains(data[position].ToString()))
                {
                    byte[] buff = this.tagProcessor(data[position].ToString(), ref mayCopy, ref spaceCopy, ref curCP);
                    tagOut.Write(buff, 0, buff.Length);
                    position++;
                }
                else if ((data[position].ToString() == "}" | data[position].ToString() == "{") & data[position - 1].ToString() == @"\")
                {
                    // A brace right after a backslash is an escaped literal, so it is written as
                    // text instead of opening or closing a group.
                    byte[] buff = this.tagProcessor(data[position].ToString(), ref mayCopy, ref spaceCopy, ref curCP);
                    tagOut.Write(buff, 0, buff.Length);
                    position++;
                }
                else
                {
                    byte[] buff;
                    if (data[position] == '{')
                    {
                        // The parent's pending bytes go out before recursing, so procOut keeps
                        // document order. mayCopy is shared by reference, so a change of copying
                        // state inside a nested group stays in force after that group closes.
                        buff = tagConvert(tagOut, curCP);
                        procOut.Write(buff, 0, buff.Length);
                        position++;
                        processTags(ref data, ref position, ref mayCopy);
                    }
                    else if (data[position] == '}')
                    {
                        par--;
                        bisClose = true;
                        break;
                    }
                    else if (nonWritableSeparators.Contains(data[position].ToString()))
                    {
                        position++;
                    }
                }
            }
            // Steps past the closing brace before the caller resumes, then flushes what this group
            // collected.
            position++;
            byte[]buf = tagConvert(tagOut, curCP);
            procOut.Write(buf, 0, buf.Length);
            return new byte[0];
        }

        private byte[] tagConvert(MemoryStream tagOut, int tagEncode)
        {
            Encoding dosMail = Encoding.GetEncoding(tagEncode);
            // Only bytes up to Position are read, and Position is reset to 0 so the stream is
            // reused and later writes overwrite the old bytes. Encoding.Unicode yields UTF-16
            // little-endian.
            byte[] buff = new byte[tagOut.Position];
            int len = (int)tagOut.Position;
            tagOut.Position = 0;
            tagOut.Read(buff, 0, len);
            tagOut.Position = 0;
            return Encoding.Convert(dosMail, Encoding.Unicode, buff);
        }

        private byte[] tagProcessor(string tag, ref bool mayCopy, ref bool spaceCopy, ref int curCP)
        {
            Encoding dosMail = Encoding.GetEncoding(curCP);
            // The order of tests matters: \fldrslt must match the open tags before the \f branch,
            // and \' escapes must be caught before the catch-all backslash branch would drop them.
            if (Array.IndexOf(opentags.Split(','), tag) >= 0)
            {
                mayCopy = true;
                spaceCopy = false;
                return new byte[0];
            }
            else if (Array.IndexOf(closetags.Split(','), tag) >= 0)
            {
                mayCopy = false;
                spaceCopy = false;
                return new byte[0];
            }
            else if (tagCompares.ContainsKey(tag))
            {
                string s;
                tagCompares.TryGetValue(tag, out s);
                spaceCopy = false;
                // \par becomes CR LF and \tab becomes a space, even while copying is off.
                return Encoding.Convert(Encoding.ASCII, dosMail, Encoding.ASCII.GetBytes(s));
            }
            else if (tag.StartsWith(@"\'") & mayCopy)
            {
                spaceCopy = true;
                MemoryStream result = new MemoryStream();
                // The two hex digits already form a byte in the current code page and are written
                // as is; any letters after them are treated as text.
                result.WriteByte(Byte.Parse(tag.Substring(2, 2), System.Globalization.NumberStyles.HexNumber));
                if (tag.Length>4)
                {
                    byte[] buff = Encoding.Convert(Encoding.ASCII, dosMail, Encoding.ASCII.GetBytes(tag.Substring(4)));
                    result.Write(buff, 0, buff.Length);
                }
                return result.ToArray();
            }
            else if (tag.StartsWith(@"\f"))
            {
            	int iCP;
                // Only font tags found in charSets change the code page. Other \f words such as
                // \fs20 find nothing and leave it as it is. A charset missing from codePages makes
                // TryGetValue set curCP to 0.
                charSets.TryGetValue(tag, out iCP);
                if (iCP != 0)
                {
                    codePages.TryGetValue(iCP, out curCP);
                }
                spaceCopy = false;
                return new byte[0];
            }
            else if (tag.StartsWith(@"\"))
            {
                spaceCopy = false;
                return new byte[0];
            }
            else if (tag.StartsWith(" "))
            {
                // The first space after a control word is its delimiter and is dropped, so \b
                // Hello world yields Hello world with a single space.
                if (spaceCopy)
                {
                    return Encoding.Convert(Encoding.ASCII, dosMail, Encoding.ASCII.GetBytes(" "));
                }
                else
                {
                    spaceCopy = true;
                    return new byte[0];
                }
            }
            else if (mayCopy)
            {
                spaceCopy = true;
                return Encoding.Convert(Encoding.ASCII, dosMail, Encoding.ASCII.GetBytes(tag));
            }
            else
            {
                return new byte[0];
            }
        }        
    }

    public class TextEntity : BaseResponse
    {
        /// <summary>
        /// SourceInfo is a reference type, so the constructors that take one store the caller's
        /// instance, and later changes to it show in this entity.
        /// </summary>
        private SourceInfo sourceInfo;
        public SourceInfo SourceInfo
        {
            get
            {
                return sourceInfo;
            }
            set
            {
                sourceInfo = value;
            }
        }

        /// <summary>
        /// Public field that callers may rewrite; ToString returns it.
        /// </summary>
        public string Name = "";
        public readonly string Text;

        /// <summary>
        /// Leaves Text null, as in the exception path of PDFConverter.Convert.
        /// </summary>
        public TextEntity(string typeID, string name, string converter, bool ocr)
        {
            this.sourceInfo = new SourceInfo();
            this.Name = name;
            this.SourceInfo.FileName = name;
            this.SourceInfo.OCR = ocr;
            this.SourceInfo.Converter = converter;
            this.SourceInfo.TypeID = typeID;
        }

        public TextEntity(string typeID, string name, string text, string converter, bool ocr, int pages, int sizeInBytes)
        {
            this.sourceInfo = new SourceInfo();
            this.Name = name;
            this.Text = text;
            this.SourceInfo.Converter = converter;
            this.SourceInfo.FileName = name;
            this.SourceInfo.OCR = ocr;
            this.SourceInfo.Pages = pages;
            this.SourceInfo.Size = sizeInBytes;
            this.SourceInfo.TypeID = typeID;
        }

        public TextEntity(string typeID, string name, string text, string converter, int sizeInBytes)
        {
            this.sourceInfo = new SourceInfo();
            this.Name = name;
            this.Text = text;
            this.SourceInfo.Converter = converter;
            this.SourceInfo.FileName = name;
            this.SourceInfo.Size = sizeInBytes;
            this.SourceInfo.TypeID = typeID;
        }

        public TextEntity(SourceInfo sourceInfo, string text)
        {
            this.Name = sourceInfo.FileName;
            this.sourceInfo = sourceInfo;
            this.Text = text;
        }

        public TextEntity(SourceInfo sourceInfo, string name, string text)
        {
            this.Name = name;
            this.sourceInfo = sourceInfo;
            this.Text = text;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
