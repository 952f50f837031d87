// Stand-in for ASCnvLib, the proprietary converter library (a native Windows DLL with a .NET wrapper)
// that FormatConverter, StorageExtractor, MsgExtractor, Formats and ErrorProcessor call.
// Only the members the callers use. It does the work with .NET's own zip and XML classes for the
// formats FileUtilities.SupportedHubbleExtensions names: plain text, HTML and XML (text without markup),
// ZIP containers (walked through the callbacks) and Office Open XML documents (their text).
// PDF, Outlook mail and anything else are recognised, not converted: the error comes back in ErrorInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Isv738.ASCnvLib
{
    public static class ASCnvLibDll
    {
        /// <summary>What to do with an item before it is read from its container.</summary>
        public enum ExtractActions
        {
            GoNext,
            Extract = GoNext,
            Skip,
            Ignore = Skip
        }

        /// <summary>What to do with an item read from its container: GoNext and Skip leave it
        /// unconverted (a container is still walked), ConvertToText converts it, Ignore drops it.</summary>
        public enum ProcessActions
        {
            GoNext,
            ConvertToText,
            Convert = ConvertToText,
            Skip,
            Ignore
        }

        public enum DataKinds
        {
            Other,
            _docpackage,
            Text,
            Html,
            Word,
            Excel,
            PowerPoint,
            Pdf,
            Mail
        }
    }

    public static class Converter
    {
        private const int UnsupportedFormatError = 1;
        private const int DamagedDataError = 2;

        public class SourceInfo
        {
            public string FormatId = "";
            public bool IsTextDocument;
            public bool IsMailMessage;
            internal ASCnvLibDll.DataKinds Kind;
            internal Encoding TextEncoding;
        }

        public class ErrorInfo
        {
            public int Code;
            public string Message;

            public ErrorInfo(int code, string message)
            {
                Code = code;
                Message = message;
            }
        }

        public class ItemInfo
        {
            public long Size;
        }

        public class FileData
        {
            public char[] Data;
            public byte[] RawData;
        }

        public delegate ASCnvLibDll.ExtractActions BeforeExtractCallback(string itemName, ItemInfo itemInfo,
            ref string outFileName, object context);

        public delegate ASCnvLibDll.ProcessActions ExtractedCallback(string itemName, ItemInfo itemInfo,
            ASCnvLibDll.DataKinds dataKind, FileData rawFileData, SourceInfo sourceInfo, ErrorInfo errorInfo,
            ref string outFileName, object context);

        public delegate bool ConvertedCallback(string itemName, ItemInfo itemInfo, FileData outText,
            SourceInfo sourceInfo, ErrorInfo errorInfo, object context);

        #region Format detection

        /// <summary>Tells the format of the data; isContainer is true for an archive whose items are walked.</summary>
        public static void ConvertIsMemorySupported(string fileName, byte[] data, ref bool isContainer,
            ref SourceInfo sourceInfo, ref ErrorInfo errorInfo)
        {
            ConvertIsMemorySupported(data, ref sourceInfo, ref errorInfo);
            isContainer = sourceInfo.Kind == ASCnvLibDll.DataKinds._docpackage;
        }

        public static void ConvertIsMemorySupported(byte[] data, ref SourceInfo sourceInfo, ref ErrorInfo errorInfo)
        {
            sourceInfo = Detect(null, data);
            errorInfo = null;
            if (sourceInfo.Kind == ASCnvLibDll.DataKinds.Other)
            {
                errorInfo = new ErrorInfo(UnsupportedFormatError, "Unsupported format.");
            }
        }

        private static SourceInfo Detect(string name, byte[] data)
        {
            SourceInfo info = new SourceInfo();
            string ext = name == null ? "" : Path.GetExtension(name.Replace('\\', '/')).ToLowerInvariant();
            if (data == null || data.Length == 0)
            {
                info.FormatId = "TXT";
                info.Kind = ASCnvLibDll.DataKinds.Text;
                info.TextEncoding = Encoding.UTF8;
                info.IsTextDocument = true;
            }
            else if (StartsWith(data, 0x25, 0x50, 0x44, 0x46, 0x2D))
            {
                info.FormatId = "PDF";
                info.Kind = ASCnvLibDll.DataKinds.Pdf;
                info.IsTextDocument = true;
            }
            else if (StartsWith(data, 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1))
            {
                info.FormatId = ext == ".msg" ? "MSG" : "OLE";
                info.Kind = ext == ".msg" ? ASCnvLibDll.DataKinds.Mail : ASCnvLibDll.DataKinds.Other;
                info.IsMailMessage = ext == ".msg";
            }
            else if (StartsWith(data, 0x50, 0x4B, 0x03, 0x04) || StartsWith(data, 0x50, 0x4B, 0x05, 0x06))
            {
                DetectZip(data, info);
            }
            else
            {
                DetectText(ext, data, info);
            }
            return info;
        }

        private static bool StartsWith(byte[] data, params int[] head)
        {
            if (data.Length < head.Length)
                return false;
            for (int i = 0; i < head.Length; i++)
            {
                if (data[i] != head[i])
                    return false;
            }
            return true;
        }

        private static void DetectZip(byte[] data, SourceInfo info)
        {
            info.FormatId = "ZIP";
            info.Kind = ASCnvLibDll.DataKinds._docpackage;
            try
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    if (zip.GetEntry("[Content_Types].xml") == null)
                        return;
                    string[] formats = { "word/document.xml", "DOCX", "xl/workbook.xml", "XLSX", "ppt/presentation.xml", "PPTX" };
                    ASCnvLibDll.DataKinds[] kinds = { ASCnvLibDll.DataKinds.Word, ASCnvLibDll.DataKinds.Excel, ASCnvLibDll.DataKinds.PowerPoint };
                    for (int i = 0; i < kinds.Length; i++)
                    {
                        if (zip.GetEntry(formats[2 * i]) != null)
                        {
                            info.FormatId = formats[2 * i + 1];
                            info.Kind = kinds[i];
                            info.IsTextDocument = true;
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                info.Kind = ASCnvLibDll.DataKinds.Other;
            }
        }

        private static void DetectText(string ext, byte[] data, SourceInfo info)
        {
            info.TextEncoding = GuessEncoding(data);
            string text = Decode(data, info.TextEncoding);
            int controls = 0;
            foreach (char c in text)
            {
                if (c < ' ' && c != '\t' && c != '\r' && c != '\n' && c != '\f')
                    controls++;
            }
            if (controls > 0 && (controls * 20 > text.Length || text.IndexOf('\0') >= 0 && text.IndexOf('\0') < text.Length - 1))
            {
                info.FormatId = "BIN";
                info.Kind = ASCnvLibDll.DataKinds.Other;
                return;
            }
            string head = text.Substring(0, Math.Min(text.Length, 1024)).TrimStart().ToLowerInvariant();
            info.IsTextDocument = true;
            if (ext == ".htm" || ext == ".html" || head.StartsWith("<!doctype html") || head.Contains("<html") || head.StartsWith("<body"))
            {
                info.FormatId = "HTML";
                info.Kind = ASCnvLibDll.DataKinds.Html;
            }
            else if (ext == ".xml" || head.StartsWith("<?xml"))
            {
                info.FormatId = "XML";
                info.Kind = ASCnvLibDll.DataKinds.Html;
            }
            else
            {
                info.FormatId = "TXT";
                info.Kind = ASCnvLibDll.DataKinds.Text;
            }
        }

        /// <summary>BOM first; then UTF-16LE when most odd bytes are zero; UTF-8 when valid; else Windows-1252.</summary>
        private static Encoding GuessEncoding(byte[] data)
        {
            if (StartsWith(data, 0xEF, 0xBB, 0xBF))
                return Encoding.UTF8;
            if (StartsWith(data, 0xFF, 0xFE))
                return Encoding.Unicode;
            if (StartsWith(data, 0xFE, 0xFF))
                return Encoding.BigEndianUnicode;
            int oddZeros = 0;
            int evenZeros = 0;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == 0)
                {
                    if (i % 2 == 1)
                        oddZeros++;
                    else
                        evenZeros++;
                }
            }
            if (data.Length > 1 && oddZeros * 4 > data.Length && evenZeros * 10 < oddZeros)
                return Encoding.Unicode;
            try
            {
                new UTF8Encoding(false, true).GetString(data);
                return Encoding.UTF8;
            }
            catch (ArgumentException)
            {
                return Encoding.GetEncoding(1252);
            }
        }

        private static string Decode(byte[] data, Encoding encoding)
        {
            string text = encoding.GetString(data);
            if (text.Length > 0 && text[0] == '\uFEFF')
                text = text.Substring(1);
            int end = text.IndexOf('\0');
            return end == text.Length - 1 ? text.Substring(0, end) : text;
        }

        #endregion

        #region Conversion

        /// <summary>Converts a document to text; the text ends with a line break.</summary>
        public static void ConvertMemoryToMemory(byte[] data, out string text, out SourceInfo sourceInfo, out ErrorInfo errorInfo)
        {
            sourceInfo = Detect(null, data);
            text = ToText(data, sourceInfo, out errorInfo);
        }

        /// <summary>Walks a container through the callbacks, or converts a single document
        /// (then OnConverted gets a null item name). Office Open XML files are documents
        /// (ProcessOpenXmlAsDocuments = 1, the only option callers pass).</summary>
        public static void ConvertFilesInMemoryContainer(string fileName, byte[] data, string options,
            BeforeExtractCallback beforeExtract, ExtractedCallback extracted, ConvertedCallback converted,
            out SourceInfo sourceInfo, out ErrorInfo errorInfo, object context)
        {
            sourceInfo = Detect(fileName, data);
            errorInfo = null;
            if (sourceInfo.Kind == ASCnvLibDll.DataKinds._docpackage)
            {
                try
                {
                    WalkZip("", data, beforeExtract, extracted, converted, context);
                }
                catch (InvalidDataException e)
                {
                    errorInfo = new ErrorInfo(DamagedDataError, e.Message);
                }
                return;
            }
            string text = ToText(data, sourceInfo, out errorInfo);
            if (errorInfo == null)
            {
                ItemInfo itemInfo = new ItemInfo();
                itemInfo.Size = data.Length;
                converted(null, itemInfo, TextData(text), sourceInfo, null, context);
            }
        }

        private static void WalkZip(string prefix, byte[] data, BeforeExtractCallback beforeExtract,
            ExtractedCallback extracted, ConvertedCallback converted, object context)
        {
            using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.FullName.EndsWith("/"))
                        continue;
                    string itemName = prefix + entry.FullName;
                    ItemInfo itemInfo = new ItemInfo();
                    itemInfo.Size = entry.Length;
                    string outFileName = null;
                    if (beforeExtract(itemName, itemInfo, ref outFileName, context) != ASCnvLibDll.ExtractActions.Extract)
                        continue;
                    FileData raw = new FileData();
                    using (Stream s = entry.Open())
                    {
                        MemoryStream ms = new MemoryStream();
                        s.CopyTo(ms);
                        raw.RawData = ms.ToArray();
                    }
                    SourceInfo info = Detect(itemName, raw.RawData);
                    ErrorInfo error = null;
                    if (info.Kind == ASCnvLibDll.DataKinds.Other)
                        error = new ErrorInfo(UnsupportedFormatError, "Unsupported format: " + itemName);
                    ASCnvLibDll.ProcessActions action = extracted(itemName, itemInfo, info.Kind, raw, info, error, ref outFileName, context);
                    if (action == ASCnvLibDll.ProcessActions.ConvertToText)
                    {
                        string text = ToText(raw.RawData, info, out error);
                        converted(itemName, itemInfo, error == null ? TextData(text) : null, info, error, context);
                    }
                    else if (action != ASCnvLibDll.ProcessActions.Ignore && info.Kind == ASCnvLibDll.DataKinds._docpackage)
                    {
                        WalkZip(itemName + "/", raw.RawData, beforeExtract, extracted, converted, context);
                    }
                }
            }
        }

        private static FileData TextData(string text)
        {
            FileData result = new FileData();
            result.Data = text.ToCharArray();
            result.RawData = Encoding.UTF8.GetBytes(text);
            return result;
        }

        private static string ToText(byte[] data, SourceInfo info, out ErrorInfo errorInfo)
        {
            errorInfo = null;
            try
            {
                switch (info.Kind)
                {
                    case ASCnvLibDll.DataKinds.Text:
                        return Decode(data, info.TextEncoding) + "\r\n";
                    case ASCnvLibDll.DataKinds.Html:
                        return MarkupToText(Decode(data, info.TextEncoding)) + "\r\n";
                    case ASCnvLibDll.DataKinds.Word:
                    case ASCnvLibDll.DataKinds.Excel:
                    case ASCnvLibDll.DataKinds.PowerPoint:
                        return OpenXmlToText(data, info.Kind) + "\r\n";
                }
            }
            catch (Exception e)
            {
                if (!(e is InvalidDataException || e is XmlException || e is IOException))
                    throw;
                errorInfo = new ErrorInfo(DamagedDataError, e.Message);
                return null;
            }
            errorInfo = new ErrorInfo(UnsupportedFormatError, "Conversion of format " + info.FormatId + " is not supported.");
            return null;
        }

        private static readonly Regex _hiddenElements = new Regex(@"<(script|style|head)\b.*?</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex _blockTags = new Regex(@"<(/?(p|div|br|li|tr|h[1-6]|title|table|ul|ol)\b[^>]*)>", RegexOptions.IgnoreCase);
        private static readonly Regex _tags = new Regex(@"<!--.*?-->|<!\[CDATA\[|\]\]>|<[^>]*>", RegexOptions.Singleline);

        /// <summary>HTML or XML to text: no markup, entities decoded, a line break for each block.</summary>
        private static string MarkupToText(string markup)
        {
            string text = _hiddenElements.Replace(markup, " ");
            text = _blockTags.Replace(text, "\n");
            text = WebUtility.HtmlDecode(_tags.Replace(text, " "));
            StringBuilder sb = new StringBuilder();
            foreach (string line in text.Split('\n'))
            {
                string clean = Regex.Replace(line, @"\s+", " ").Trim();
                if (clean.Length > 0)
                    sb.Append(clean).Append("\r\n");
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>The text of the document's parts: the runs of each paragraph (w:p, a:p, si) on a line.</summary>
        private static string OpenXmlToText(byte[] data, ASCnvLibDll.DataKinds kind)
        {
            StringBuilder sb = new StringBuilder();
            using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
            {
                List<string> parts = new List<string>();
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string name = entry.FullName;
                    if (kind == ASCnvLibDll.DataKinds.Word && name == "word/document.xml"
                        || kind == ASCnvLibDll.DataKinds.Excel && name == "xl/sharedStrings.xml"
                        || kind == ASCnvLibDll.DataKinds.PowerPoint && Regex.IsMatch(name, @"^ppt/slides/slide\d+\.xml$"))
                        parts.Add(name);
                }
                parts.Sort(delegate(string a, string b)
                {
                    return a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
                });
                foreach (string part in parts)
                {
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    using (Stream s = zip.GetEntry(part).Open())
                    {
                        document.Load(s);
                    }
                    AppendText(document.DocumentElement, sb);
                }
            }
            return sb.ToString().TrimEnd();
        }

        private static void AppendText(XmlNode node, StringBuilder sb)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element)
                    continue;
                if (child.LocalName == "t")
                    sb.Append(child.InnerText);
                else if (child.LocalName == "tab")
                    sb.Append('\t');
                else if (child.LocalName == "br")
                    sb.Append("\r\n");
                else
                {
                    AppendText(child, sb);
                    if (child.LocalName == "p" || child.LocalName == "si")
                        sb.Append("\r\n");
                }
            }
        }

        #endregion
    }
}
