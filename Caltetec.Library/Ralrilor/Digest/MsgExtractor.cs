/*
 * Pulls the body and attachments out of an Outlook .msg compound file as DataEntity items. Because
 * Storage opens a path, both IsMsgOutlook2007 and GetDataEntities first write the bytes to a
 * temporary file and delete it afterwards. GetDataEntities sets the unicode flag and the encodeStr
 * suffix from GetEncoding before calling extractAttaches, which reads both: the suffix builds the
 * names of attachment-name streams, and the flag decides whether GetUnicodeBytes converts those
 * names. extractAttaches adds the body entity, then each attachment, and recurses into embedded
 * messages with a longer name prefix.
 */
using System;
using System.IO;
using Edanmo.OleStorage;
using System.Collections.Generic;
using System.Text;
using Ralrilor.Converters;
using Ralrilor.Common;
using Isv738.ASCnvLib;

namespace Ralrilor.Digest
{
    class MsgExtractor : BaseExtractor
    {
        private bool unicode;
        private string encodeStr;
        private List<DataEntity> dataEntities;
        
        /// <summary>
        /// Name bytes already in UTF-16 are returned as is. Otherwise ASCnvLib converts them to a
        /// string, its last two characters are dropped (output shorter than two becomes CRLF), a
        /// reported error is logged, and the string is returned as UTF-16 bytes.
        /// </summary>
        private byte[] GetUnicodeBytes(byte[] bytes)
        {
            if (unicode)
                return bytes;
            string source;
            Isv738.ASCnvLib.Converter.SourceInfo srcInfo;
            Isv738.ASCnvLib.Converter.ErrorInfo errInfo;
            Isv738.ASCnvLib.Converter.ConvertMemoryToMemory(bytes, out source, out srcInfo, out errInfo);
            
            if (source == null || source.Length < 2)
                source = "\r" + '\n';
            else
                source = source.Substring(0, source.Length - 2);
            if (errInfo != null && errInfo.Code > 0)
            {
                LogStream.AddString(MessageCategory.Error, ErrorAsText("unknown", errInfo));
            }
            return Encoding.Convert(Encoding.UTF8, Encoding.Unicode, Encoding.UTF8.GetBytes(source));
        }

        private static readonly string _bodyName = Converters.MailBodyMacros;
        byte[] unknown = new byte[] { 63, 63, 63, 63, 63, 63, 63, 9, 0 };
        
        /// <summary>
        /// Returns 1 or 2 for the first matching stream name met in element order, and 0 when
        /// neither exists; GetDataEntities treats the 001E form as 8-bit and everything else as
        /// Unicode.
        /// </summary>
        private static int GetEncoding(Storage msg)
        {
            foreach (StatStg item in msg.Elements())
            {
                if (item.Name == "__substg1.0_001A001F")
                    return 1;
                if (item.Name == "__substg1.0_001A001E")
                    return 2;
            }
            return 0;
        }

        /// <summary>
        /// Cheap checks run first: data shorter than 8 bytes, or whose leading bytes differ from
        /// head, is rejected before any temporary file is written. Then the file must open as
        /// compound storage and contain one of the streams GetEncoding looks for.
        /// </summary>
        public static bool IsMsgOutlook2007(string filename, byte[] data)
        {
            if (data.Length < 8)
                return false;
            byte[] head = new byte[] { 0xd0, 0xcf, 0x11, 0xe0, 0xa1, 0xb1, 0x1a, 0xe1 };
            for (int i = 0; i < 7; i++)
            {
                if (data[i] != head[i])
                    return false;
            }
            string s = Path.GetTempFileName();
            File.WriteAllBytes(s, data);
            if (!Storage.IsCompoundStorageFile(s))
            {
                File.Delete(s);
                return false;
            }
            Storage msgFile = new Storage(s);
            int encoding = GetEncoding(msgFile);
            if (encoding == 0)
            {
                msgFile.Close();
                File.Delete(s);
                return false;
            }
            msgFile.Close();
            File.Delete(s);
            return true;
        }

        public override List<DataEntity> GetDataEntities(string filename, byte[] data)
        {
            dataEntities = new List<DataEntity>();
            string s = Path.GetTempFileName();
            File.WriteAllBytes(s, data);
            Storage msgFile = new Storage(s);
            int encoding = GetEncoding(msgFile);
            // Any result other than 2, including 0, is treated as Unicode.
            if (encoding == 2)
            {
                unicode = false;
                encodeStr = "001E";
            }
            else
            {
                unicode = true;
                encodeStr = "001F";
            }
            try
            {
                // The top level starts with an empty name prefix, so its body entity is named just
                // _bodyName.
                extractAttaches(msgFile, dataEntities,"");
            }
            finally
            {
                msgFile.Close();
                File.Delete(s);
            }
            return dataEntities;
        }

        public void extractAttaches(Storage msgFile, List<DataEntity> datasList, string filename)
        {
            try
            {
                // A missing body stream raises COMException, caught below, so such a message gets
                // no body entity and its attachments are still read.
                Edanmo.OleStorage.Stream s = msgFile.OpenStream("__substg1.0_10090102");

                StreamReader sr = new StreamReader(s);

                byte[] rtfData = new byte[s.Length];
                s.Read(rtfData, 0, (int)s.Length);

                LZFuDecompessor luf = new LZFuDecompessor();

                byte[] data = luf.Decompress(rtfData);

                byte[] result;

                // Decompressed RTF that carries the htmltag control word is turned back into HTML
                // by MsgRTFParser; any other body is taken as the bytes after a fixed 207-byte
                // prefix.
                if (Encoding.ASCII.GetString(data).Contains("{\\*\\htmltag"))
                {
                    MsgRTFParser mp = new MsgRTFParser();
                    result = mp.GetSource(data);
                }
                else
                {
                    // Example: 1000 decompressed bytes give a 793-byte body, and 150 bytes give an
                    // empty one instead of a negative length.
                    int bodyLength = Math.Max(data.Length - 207, 0);
                    result = new byte[bodyLength];
                    if (bodyLength > 0)
                        Array.Copy(data, 207, result, 0, bodyLength);
                }
                datasList.Add(new DataEntity(filename + _bodyName, result));
            }
            catch(System.Runtime.InteropServices.COMException)
            {}
            byte[] Content;
            byte[] FileName;
            foreach (StatStg element in msgFile.Elements())
            {
                if (element.Type == StatStg.ElementType.storage)
                {
                    // Only storages whose names begin with __attach are walked; inside each, an
                    // embedded-message storage triggers recursion and a binary content stream
                    // becomes an entity.
                    if (element.Name.Substring(0, 8) == "__attach")
                    {
                        Storage attachStor = msgFile.OpenStorage(element.Name);
                        foreach (StatStg attach in attachStor.Elements())
                        {
                            if (attach.Type == StatStg.ElementType.storage)
                            {
                                if (attach.Name == "__substg1.0_3701000D")
                                {
                                    Edanmo.OleStorage.Stream attName = attachStor.OpenStream("__substg1.0_3001" + encodeStr);
                                    FileName = new byte[attName.Length];
                                    attName.Read(FileName, 0, (int)attName.Length);

                                    Storage sourceMSG = attachStor.OpenStorage("__substg1.0_3701000D");
                                    // The nested prefix appends the attachment name plus .msg and
                                    // a backslash, so file a.txt inside embedded message Fwd is
                                    // named Fwd.msg\a.txt.
                                    extractAttaches(sourceMSG, datasList, filename + System.Text.Encoding.Unicode.GetString(GetUnicodeBytes(FileName)) + ".msg" + "\\");
                                }
                            }
                            if (attach.Type == StatStg.ElementType.stream)
                            {
                                if (attach.Name == "__substg1.0_37010102")
                                {
                                    Edanmo.OleStorage.Stream content = attachStor.OpenStream("__substg1.0_37010102");
                                    Content = new byte[content.Length];
                                    content.Read(Content, 0, (int)content.Length);

                                    Edanmo.OleStorage.Stream attName;
                                    try
                                    {
                                        // The name comes from the 3707 stream, falling back to the
                                        // 3704 stream when that one is absent.
                                        attName = attachStor.OpenStream("__substg1.0_3707" + encodeStr);
                                    }
                                    catch (System.Runtime.InteropServices.COMException)
                                    {
                                        attName = attachStor.OpenStream("__substg1.0_3704" + encodeStr);
                                    }
                                    FileName = new byte[attName.Length];
                                    attName.Read(FileName, 0, (int)attName.Length);

                                    datasList.Add(new DataEntity(filename + System.Text.Encoding.Unicode.GetString(GetUnicodeBytes(FileName)), Content));

                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
