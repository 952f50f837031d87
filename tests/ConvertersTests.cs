/*
 * Drives the Ralrilor.Digest converters and processors with documents built in memory: a minimal
 * PDF, an RTF with encapsulated HTML, DOCX and ZIP packages made with ZipArchive, and .msg
 * compound files made with OpenMcdf whose body is LZFu-compressed RTF. RecursiveConverter, reached
 * through Convert, turns input into TextEntity objects, opening archives and mail attachments into
 * entities of their own and reporting bad input as an entity with errors. Internal parsers and the
 * LZFu decompressor are reached by reflection on the Digest assembly. Further tests cover digest
 * round-trips, single and asynchronous processors, and format sniffing in Formats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Ralrilor.Digest;
using Xunit;

namespace Caltetec.Tests
{
    public class ConvertersTests
    {
        /// <summary>
        /// One page whose content stream draws "Hello PDF world" in a standard font; the text tests
        /// expect exactly this string back.
        /// </summary>
        private const string Pdf = "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n"
            + "3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 300 100]/Contents 4 0 R/Resources<</Font<</F1 5 0 R>>>>>>endobj\n"
            + "4 0 obj<</Length 47>>stream\nBT /F1 18 Tf 20 40 Td (Hello PDF world) Tj ET\nendstream endobj\n"
            + "5 0 obj<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n";

        /// <summary>
        /// RTF made from HTML: htmltag groups carry the HTML markup, text between \htmlrtf and
        /// \htmlrtf0 belongs to the RTF only, and \'e9 in code page 1252 is the é the mail test
        /// expects.
        /// </summary>
        private const string HtmlRtf = @"{\rtf1\ansi\ansicpg1252\fromhtml1 \deff0{\fonttbl{\f0\fswiss\fcharset0 Arial;}}"
            + "\r\n" + @"{\*\htmltag19 <html>}{\*\htmltag34 <body>}\htmlrtf {\htmlrtf0 Caf\'e9 meeting notes"
            + @"{\*\htmltag64 <p>}\htmlrtf RTF only\htmlrtf0 Quarterly budget{\*\htmltag72 </p>}{\*\htmltag38 </body>}{\*\htmltag27 </html>}}";

        static ConvertersTests()
        {
            // Being a static constructor, this sets the converter's exe directory once, before any
            // test of the class converts a PDF.
            XPDFConverter.SetApplicationExeDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        private static byte[] Utf8(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Arguments alternate an entry name and its byte data, e.g. ("a.txt", bytes, "b.txt",
        /// bytes).
        /// </summary>
        private static byte[] Zip(params object[] namesAndData)
        {
            MemoryStream ms = new MemoryStream();
            // With leaveOpen set, ms stays usable; ToArray is taken only after the archive is
            // disposed, once its central directory has been written.
            using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                for (int i = 0; i < namesAndData.Length; i += 2)
                {
                    using (Stream s = zip.CreateEntry((string)namesAndData[i]).Open())
                    {
                        byte[] data = (byte[])namesAndData[i + 1];
                        s.Write(data, 0, data.Length);
                    }
                }
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Holds only [Content_Types].xml and word/document.xml with two paragraphs; the converter
        /// is expected to join them with CRLF.
        /// </summary>
        private static byte[] Docx(string paragraph1, string paragraph2)
        {
            string ns = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            return Zip("[Content_Types].xml", Utf8("<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"/>"),
                "word/document.xml", Utf8("<w:document xmlns:w=\"" + ns + "\"><w:body><w:p><w:r><w:t>" + paragraph1
                    + "</w:t></w:r></w:p><w:p><w:r><w:t xml:space=\"preserve\">" + paragraph2 + "</w:t></w:r></w:p></w:body></w:document>"));
        }

        /// <summary>LZFu compressed RTF: header (sizes, "LZFu" magic, no CRC) and the payload.</summary>
        private static byte[] Lzfu(int rawSize, byte[] payload)
        {
            MemoryStream result = new MemoryStream();
            BinaryWriter w = new BinaryWriter(result);
            // The first field counts the bytes that follow it: the three remaining 4-byte header
            // fields (12 bytes) plus the payload, e.g. 16 for a 4-byte payload.
            w.Write((uint)payload.Length + 12);
            w.Write((uint)rawSize);
            // Written as an int, so it takes four little-endian bytes like the other fields.
            w.Write(0x75465A4C);
            w.Write(0u);
            w.Write(payload);
            return result.ToArray();
        }

        /// <summary>The data as literals only: a flag byte 0 before each 8 bytes.</summary>
        private static byte[] LzfuLiterals(byte[] raw)
        {
            MemoryStream payload = new MemoryStream();
            // For example, 10 raw bytes give 0, eight bytes, 0, two bytes: a 12-byte payload whose
            // last group is shorter than 8.
            for (int i = 0; i < raw.Length; i += 8)
            {
                payload.WriteByte(0);
                payload.Write(raw, i, Math.Min(8, raw.Length - i));
            }
            return Lzfu(raw.Length, payload.ToArray());
        }

        private static void AddStream(OpenMcdf.Storage storage, string name, byte[] data)
        {
            using (Stream s = storage.CreateStream(name))
            {
                s.Write(data, 0, data.Length);
            }
        }

        /// <summary>An Outlook (Unicode) .msg: HTML body in compressed RTF and one attached text file, its name in the given stream (none: null).</summary>
        private static byte[] Msg(string rtf, string attachName, byte[] attachment, string nameStream = "__substg1.0_3707001F")
        {
            MemoryStream ms = new MemoryStream();
            // LeaveOpen keeps ms open after root is disposed, so ToArray returns the finished
            // compound file.
            using (OpenMcdf.RootStorage root = OpenMcdf.RootStorage.Create(ms, OpenMcdf.Version.V3, OpenMcdf.StorageModeFlags.LeaveOpen))
            {
                // Writes the message class stream and the compressed RTF body, then one attachment
                // storage with a data stream and a name stream whose id the caller chooses.
                AddStream(root, "__substg1.0_001A001F", Encoding.Unicode.GetBytes("IPM.Note"));
                AddStream(root, "__substg1.0_10090102", LzfuLiterals(Encoding.ASCII.GetBytes(rtf)));
                OpenMcdf.Storage attach = root.CreateStorage("__attach_version1.0_#00000000");
                AddStream(attach, "__substg1.0_37010102", attachment);
                // A null nameStream writes no attachment name, as the nameless-mail case needs.
                if (nameStream != null)
                    AddStream(attach, nameStream, Encoding.Unicode.GetBytes(attachName));
            }
            return ms.ToArray();
        }

        private static TextEntity Single(List<TextEntity> entities)
        {
            Assert.Single(entities);
            return entities[0];
        }

        private static List<TextEntity> Convert(string name, byte[] data)
        {
            // With PreferVector the small PDF yields its text directly; the OCROnly test below
            // builds its converter with the other setting.
            return new RecursiveConverter(TextProcessParams.OcrConverterSelectionParams.PreferVector, true).GetTextEntities(name, data);
        }

        [Fact]
        public void RecursiveConverterTurnsFilesArchivesAndMailIntoTexts()
        {
            Assert.Contains("Plain words", Single(Convert("a.txt", Utf8("Plain words\r\n"))).Text);
            // Title and script content are expected to vanish and &amp; to be decoded, leaving
            // only the paragraph text.
            TextEntity html = Single(Convert("b.html", Utf8("<html><head><title>T</title><script>var x;</script></head><body><p>Fish &amp; chips</p></body></html>")));
            Assert.Equal("HTML", html.SourceInfo.TypeID);
            Assert.Equal("Fish & chips", html.Text.Trim());
            Assert.Equal("First paragraph\r\nSecond one", Single(Convert("c.docx", Docx("First paragraph", "Second one"))).Text.Trim());
            TextEntity pdf = Single(Convert("d.pdf", Encoding.ASCII.GetBytes(Pdf)));
            Assert.False(pdf.HaveErrors());
            Assert.Equal("PDF", pdf.SourceInfo.TypeID);
            Assert.Equal("Hello PDF world", pdf.Text.Trim());

            // Three entries: a text in a subfolder, an HTML fragment and bytes that are not text;
            // the binary entry still yields an entity, marked with errors, so the count stays 3.
            List<TextEntity> zipped = Convert("e.zip", Zip("in/x.txt", Utf8("zipped text"), "y.htm", Utf8("<b>bold</b> words"), "z.bin", new byte[] { 1, 0, 2, 0, 0 }));
            Assert.Equal(3, zipped.Count);
            // Entity names join the archive name and the entry path with Path.Combine.
            Assert.Equal(Path.Combine("e.zip", "in/x.txt"), zipped[0].Name);
            Assert.Equal("zipped text", zipped[0].Text.Trim());
            Assert.Equal("bold words", zipped[1].Text.Trim());
            Assert.True(zipped[2].HaveErrors());

            List<TextEntity> mail = Convert("f.msg", Msg(HtmlRtf, "note.txt", Utf8("attached note")));
            // The body and the one attachment become two entities, the body's name ending with
            // Converters.MailBodyMacros.
            Assert.Equal(2, mail.Count);
            Assert.EndsWith(Converters.MailBodyMacros, mail[0].Name);
            // The body text comes from the HTML inside the RTF: RTF-only text is dropped and the
            // paragraph break becomes CRLF.
            Assert.Equal("Caf\u00e9 meeting notes\r\nQuarterly budget", mail[0].Text.Trim());
            Assert.EndsWith("note.txt", mail[1].Name);
            Assert.Equal("attached note", mail[1].Text.Trim());

            // A PDF that is only a header yields one error entity with this message instead of an
            // exception.
            TextEntity brokenPdf = Single(Convert("g.pdf", Encoding.ASCII.GetBytes("%PDF-1.4 broken")));
            Assert.True(brokenPdf.HaveErrors());
            Assert.Contains("Error opening a PDF file.", brokenPdf.Errors[0].Text);
            // Bytes in no known text format give an entity with errors.
            TextEntity binary = Single(Convert("h.bin", new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13 }));
            Assert.True(binary.HaveErrors());
            // An empty text file becomes an entity with empty text.
            Assert.Equal(string.Empty, Single(Convert("empty.txt", new byte[0])).Text.Trim());
        }

        [Fact]
        public void MailAttachmentWithAShortNameIsReadAndNoMailLeavesATempFile()
        {
            // The name is stored under the other name stream id, and the converter still finds
            // short.txt.
            List<TextEntity> mail = Convert("s.msg", Msg(HtmlRtf, "short.txt", Utf8("short named"), "__substg1.0_3704001F"));
            Assert.EndsWith("short.txt", mail[1].Name);
            Assert.Equal("short named", mail[1].Text.Trim());

            // Snapshot of the temp .tmp files, so that only files left behind by this test count.
            string[] before = Directory.GetFiles(Path.GetTempPath(), "*.tmp");
            // A .msg of twelve bytes that cannot be read as mail.
            Convert("bad.msg", new byte[] { 0xd0, 0xcf, 0x11, 0xe0, 0xa1, 0xb1, 0x1a, 0xe1, 1, 2, 3, 4 });
            // Record.Exception swallows whatever the nameless mail throws; only the temp files
            // matter here.
            Record.Exception(() => Convert("nameless.msg", Msg(HtmlRtf, "n.txt", Utf8("no name"), null))); // an attachment with no name fails the mail
            // No new .tmp file may remain after either failed mail.
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "*.tmp").Except(before));
        }

        [Fact]
        public void DigestFileIsReadBackAsItsSentences()
        {
            List<TextSegment> segments = new List<TextSegment>();
            segments.Add(new PlaneTextSegment("plain", "The river flows to the sea. The sea is wide and deep."));
            // Processes one plain segment and keeps only the digest part of the result, as bytes.
            TextProcessingResult saved = new SingleProcessor("1").ProcessText("1", segments, new TextProcessParams());
            byte[] digestOnly = saved.ToArray(Requisitions.Digest);
            // A .digest file goes through the converter like any other document and gives back the
            // original sentences.
            TextEntity read = Single(Convert("saved.digest", digestOnly));
            Assert.False(read.HaveErrors());
            Assert.Contains("The river flows to the sea.", read.Text);
            // Read back as a processing result, the digest-only bytes give a document with empty
            // Text and no keyword entities.
            Document savedDocument = new TextProcessingResult(new MemoryStream(digestOnly)).Documents[0];
            Assert.Equal("", savedDocument.Text);
            Assert.Empty(savedDocument.GetEntities(EntityType.Keyword));
        }

        [Fact]
        public void AsyncProcessorEndsAndIsFreeWhenItsEndSubscriberThrows()
        {
            SingleDigestProcessorAsync processor = new SingleDigestProcessorAsync();
            // The end-event handler throws; the processor must still finish and stop being busy.
            processor.ProcessingEndAsync += delegate { throw new InvalidOperationException("subscriber"); };
            processor.BeginProcessText("1", new List<TextSegment> { new PlaneTextSegment("plain", "The river flows to the sea.") }, new TextProcessParams());
            // Waits until Busy turns false; LastProcessingResult must then be set despite the
            // handler's exception.
            IndexerRun.WaitFor(() => !processor.Busy());
            Assert.NotNull(processor.LastProcessingResult);
        }

        [Fact]
        public void MailBodyParserCopiesBoldTextAndSwitchesToTheFontsCodePage()
        {
            // the mail body stream: 207 bytes before the RTF text
            string rtf = new string(' ', 207) + @"{\rtf1\ansi\ansicpg1252 \deff0{\fonttbl{\f0\fswiss\fcharset0 Arial;}{\f1\fswiss\fcharset204 Arial;}}"
                + @"{\htmlrtf0 \b Bold\b0  text \f1 \'cf\'f0\'e8\'e2\'e5\'f2 \htmlrtf hidden\htmlrtf0  shown}}";
            // MsgMainStreamParser is internal, so it is looked up by name and built through its
            // non-public constructor with Activator.
            Type parser = typeof(TextEntity).Assembly.GetType("Ralrilor.Digest.MsgMainStreamParser");
            // GetSource takes the raw stream bytes and returns UTF-16 text, as the decoding below
            // assumes.
            byte[] text = (byte[])parser.GetMethod("GetSource").Invoke(Activator.CreateInstance(parser, true), new object[] { Encoding.ASCII.GetBytes(rtf) });
            // Bold text is copied plainly, \f1 switches the decoding of \'xx bytes to the code
            // page of that font's charset, and text between \htmlrtf and \htmlrtf0 is left out.
            Assert.EndsWith("Bold text \u041f\u0440\u0438\u0432\u0435\u0442  shown", Encoding.Unicode.GetString(text));
        }

        [Fact]
        public void SingleProcessorDigestsEachTextOfPlainAndArchiveSegments()
        {
            List<TextSegment> segments = new List<TextSegment>();
            segments.Add(new PlaneTextSegment("plain", "Rivers carry water to the sea. The water of rivers is fresh."));
            // CreateBinaryTextSegment hands the zip bytes to the converters, which split them into
            // the two files.
            segments.Add(TextSegment.CreateBinaryTextSegment("docs.zip", Zip("a.txt", Utf8("Mountains are high. Mountains are cold."), "b.txt", Utf8("Forests are green. Forests are old."))));
            TextProcessingResult result = new SingleProcessor("id").ProcessText("id", segments, new TextProcessParams());
            // The failure message shows the first error text, if there is one.
            Assert.True(result.Errors.Count == 0, result.Errors.Count > 0 ? result.Errors[0].Text : "");
            // One document for the plain segment and one for each zip entry, in input order.
            Assert.Equal(3, result.Documents.Count);
            Assert.Equal("plain", result.Documents[0].Name);
            Assert.EndsWith("b.txt", result.Documents[2].Name);
            Assert.Contains("Forests", result.Documents[2].Text);
        }

        [Fact]
        public void AsyncProcessorRaisesItsEventsWithoutAForm()
        {
            SingleDigestProcessorAsync processor = new SingleDigestProcessorAsync();
            // No form or synchronization context exists here, so whether the events are raised is
            // checked with the reset event and a progress counter.
            ManualResetEvent ended = new ManualResetEvent(false);
            int progress = 0;
            processor.ProcessingProgressAsync += delegate { progress++; };
            processor.ProcessingEndAsync += delegate { ended.Set(); };
            List<TextSegment> segments = new List<TextSegment>();
            segments.Add(new PlaneTextSegment("plain", "Short text about cats. Cats sleep a lot."));
            processor.BeginProcessText("id", segments, new TextProcessParams());
            // Waits at most 60 seconds for the end event.
            Assert.True(ended.WaitOne(60000));
            Assert.True(progress > 0);
            Assert.Single(processor.LastProcessingResult.Documents);
        }

        [Fact]
        public void FormatsSniffContainersPdfDigestAndTiff()
        {
            // A zip counts as a container whose entries are converted one by one.
            Assert.True(Formats.IsContainer("x.zip", Zip("a.txt", Utf8("a"))));
            // A DOCX is a zip package too, but it counts as a single document, not a container.
            Assert.False(Formats.IsContainer("x.docx", Docx("a", "b")));
            Assert.True(Formats.IsContainer("x.msg", Msg(HtmlRtf, "n.txt", Utf8("n"))));
            // Text that begins with the letters PK is not taken for a zip.
            Assert.False(Formats.IsContainer("x.txt", Utf8("PK is not a zip")));
            // PDF detection goes by content: a name with no extension still passes, while a .pdf
            // name with other content fails.
            Assert.True(Formats.IsPDF("no-extension", Encoding.ASCII.GetBytes(Pdf)));
            Assert.False(Formats.IsPDF("x.pdf", Utf8("not a pdf")));
            // Digest detection here needs only the name, since the data passed is null.
            Assert.True(Formats.IsDIGEST("a.digest", null));
            Assert.False(Formats.IsDIGEST("a.txt", null));
            // TIFF detection goes by the leading bytes, not by the .tif name, which both calls
            // share.
            Assert.True(Formats.IsTiff("scan.tif", new byte[] { 0x49, 0x49, 0x2A, 0 }));
            Assert.False(Formats.IsTiff("scan.tif", new byte[] { 0x25, 0x50, 0x44 }));
        }

        [Fact]
        public void OcrOnlyWithoutOcrServerGivesPdfErrorEntity()
        {
            // OCROnly forbids reading the PDF's text layer; with no OCR server available, the PDF
            // comes back as one error entity coded OcrUsedError.
            List<TextEntity> list = new RecursiveConverter(TextProcessParams.OcrConverterSelectionParams.OCROnly, true)
                .GetTextEntities("scan.pdf", Encoding.ASCII.GetBytes(Pdf));
            TextEntity error = Single(list);
            Assert.Equal("PDF", error.SourceInfo.TypeID);
            Assert.Equal((int)ErrorCodes.OcrUsedError, error.Errors[0].Code);
        }

        [Fact]
        public void LzfuBackReferenceIntoInitialDictionaryGivesCrLf()
        {
            // LZFuDecompessor is internal and is reached by reflection under that name.
            Type type = typeof(RecursiveConverter).Assembly.GetType("Ralrilor.Digest.LZFuDecompessor");
            object lzfu = Activator.CreateInstance(type, true);
            MethodInfo decompress = type.GetMethod("Decompress");
            // flags 0x02: a literal 'A', then a reference to offset 168 of the initial dictionary ("\r\n\par "), length 2+4
            byte[] compressed = Lzfu(7, new byte[] { 0x02, (byte)'A', 168 >> 4, (168 & 0xF) << 4 | 4 });
            // Worked bytes: 168 >> 4 = 10 and (168 & 0xF) << 4 | 4 = 132, which encode a 12-bit
            // offset of 168 and a 4-bit length field of 4, meaning 6 bytes.
            byte[] output = (byte[])decompress.Invoke(lzfu, new object[] { compressed });
            // The decompressed text is read from index 207, after the initial dictionary: 7 bytes,
            // the literal 'A' plus the six copied characters.
            Assert.Equal("A\r\n\\par", Encoding.ASCII.GetString(output, 207, 7));
        }

        [Fact]
        public void RtfDeEncapsulationKeepsHtmlAndDropsRtfOnlyText()
        {
            // MsgRTFParser is internal; its GetSource extracts the HTML from the RTF and returns
            // UTF-16 bytes.
            Type type = typeof(RecursiveConverter).Assembly.GetType("Ralrilor.Digest.MsgRTFParser");
            object parser = Activator.CreateInstance(type, true);
            byte[] html = (byte[])type.GetMethod("GetSource").Invoke(parser, new object[] { Encoding.ASCII.GetBytes(HtmlRtf) });
            string text = Encoding.Unicode.GetString(html);
            // The output starts with the first htmltag's markup, and text marked with htmlrtf,
            // such as "RTF only", is not carried over.
            Assert.StartsWith("<html>", text);
            Assert.Contains("Caf\u00e9 meeting notes", text);
            Assert.Contains("<p>Quarterly budget</p>", text);
            Assert.DoesNotContain("RTF only", text);
        }
    }
}
