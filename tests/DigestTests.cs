/*
 * Exercises the digest library end to end through xUnit facts. Text goes through
 * DigestProcessor.ProcessText into a Document, and the tests check its keywords, key sentences,
 * entities, warnings and errors. Documents and TextProcessingResults are written to XML and read
 * back, framed into DigestTransportProtocol byte arrays and parsed again, and a TaskDispatcher
 * runs queued tasks. DigestProcessorTests holds the shared English sample and the Digest helper,
 * which DigestXmlTests reuses. The logging test changes process-wide state and resets it in a
 * finally block. The transport tests use Frame and Parse as a pair, because Parse reads back only
 * the first segment that Frame writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Ralrilor.Digest;
using Xunit;

namespace Caltetec.Tests
{
    /// <summary>
    /// Facts about what ProcessText extracts from plain text, and how its parameters and processor
    /// switches change the result.
    /// </summary>
    public class DigestProcessorTests
    {
        /// <summary>
        /// Four CRLF-separated paragraphs in which 'solar power', 'battery storage' and
        /// 'electricity' repeat often. The third paragraph carries one each of a date, URL, phone
        /// number, time and IP address, and the last carries a year. The field is internal so that
        /// DigestXmlTests can reuse it.
        /// </summary>
        internal const string English =
            "Solar power is growing fast across Europe. Every year more homes install solar panels on their roofs, and solar power now covers a large share of the electricity demand on sunny days. The price of solar panels fell by 80 percent during the last decade.\r\n\r\n" +
            "Grid operators must balance solar power with storage. Battery storage keeps the electricity produced at noon for the evening hours. Large battery storage plants were built near Berlin and Madrid, and new battery storage projects start every month.\r\n\r\n" +
            "The European energy agency published its report on 12/03/2021. You can read it at http://www.energy-agency.example.org/report. For questions call the press office at +49 30 1234 5678 before 10:30 am. The agency's data server runs at 192.168.10.25 and serves the storage statistics.\r\n\r\n" +
            "Experts expect that solar power and battery storage together will cover half of the electricity demand by 2040. Electricity prices may fall when solar panels and battery storage become cheaper.";

        /// <summary>
        /// Runs a fresh DigestProcessor on the text under the document name "test". The two counts
        /// become the keyword number and digest size of TextProcessParams, so Digest(English, ...,
        /// 10, 3) asks for up to ten keywords and three key sentences.
        /// </summary>
        internal static Document Digest(string text, Requisitions requisitions, int keywords, int sentences)
        {
            return new DigestProcessor().ProcessText("test", text, new TextProcessParams(requisitions, keywords, sentences));
        }

        /// <summary>
        /// Returns the texts of all entities of one type in GetEntities order, lower-cased with the
        /// invariant culture. This way assertions such as "battery storage" depend neither on case
        /// in the source nor on the current culture.
        /// </summary>
        private static List<string> Texts(Document document, EntityType type)
        {
            return document.GetEntities(type).ConvertAll(delegate(Entity e) { return e.Text.ToLowerInvariant(); });
        }

        [Fact]
        public void EnglishArticleGivesKeywordsKeySentencesAndEntities()
        {
            // AllRequisitions asks for keywords, digest and entities together, so this one run
            // feeds every assertion below.
            Document document = Digest(English, Document.AllRequisitions, 10, 3);

            Assert.Empty(document.Errors);
            Assert.Equal("en", document.MostPopularLanguage.TwoLetterISOLanguageName);
            List<string> keywords = Texts(document, EntityType.Keyword);
            Assert.Contains("battery storage", keywords);
            Assert.Contains("solar power", keywords);
            Assert.Contains("electricity", keywords);
            // A very common word such as 'the' must be filtered out, although it occurs far more
            // often than any keyword.
            Assert.DoesNotContain("the", keywords);
            // Each keyword's weight must equal the number of its entries, that is, how often it
            // was found.
            Assert.All(document.GetEntities(EntityType.Keyword), delegate(Entity e) { Assert.Equal(e.Entries.Count, e.Weight); });
            Assert.Equal(3, document.Digest.Sentences.Count);
            // The last sentence of the text is among the three chosen, so selection is not simply
            // the opening sentences.
            Assert.Contains("Electricity prices may fall when solar panels and battery storage become cheaper.", document.Digest.Sentences.ConvertAll(delegate(ITextSource t) { return t.Text; }));
            List<string> uris = Texts(document, EntityType.Uri);
            Assert.Contains("http://www.energy-agency.example.org/report", uris);
            // The IP address is reported as a Uri entity, just like the http link.
            Assert.Contains("192.168.10.25", uris);
            // Exactly one phone is found, and its entity text differs in spacing and punctuation
            // from how it is written in the source.
            Assert.Equal(new List<string> { "+49301 234-56-78" }, Texts(document, EntityType.PhoneNumber));
            // The time is listed before the date, although the date comes first in the text.
            Assert.Equal(new List<string> { "10:30 am", "12/03/2021" }, Texts(document, EntityType.DateTime));
            // The year 2040 is expected among the Number entities.
            Assert.Contains("2040", Texts(document, EntityType.Number));
        }

        [Fact]
        public void GermanTextIsDigestedInGermanAndLanguagesAreListed()
        {
            // German sample in which 'Solaranlagen' and 'Speicher' recur across sentences.
            string german = "Die Sonnenenergie wächst in Deutschland sehr schnell. Jedes Jahr installieren mehr Familien Solaranlagen auf ihren Dächern. " +
                "Die Solaranlagen liefern an sonnigen Tagen einen großen Teil des Stroms. Die Netzbetreiber müssen den Strom aus den Solaranlagen mit Speichern ausgleichen. " +
                "Große Speicher halten den Strom vom Mittag für den Abend bereit. In vielen Städten werden neue Speicher gebaut.";
            Document document = Digest(german, Document.AllRequisitions, 10, 2);

            Assert.Equal("de", document.MostPopularLanguage.TwoLetterISOLanguageName);
            List<string> keywords = Texts(document, EntityType.Keyword);
            Assert.Contains("solaranlagen", keywords);
            Assert.Contains("speicher", keywords);
            // Assert.Subset checks that the second set lies inside the first, so English, German
            // and Russian must all be among the supported languages.
            List<string> languages = DigestProcessor.GetSupportedLanguages().ConvertAll(delegate(CultureInfo c) { return c.TwoLetterISOLanguageName; });
            Assert.Subset(new HashSet<string>(languages), new HashSet<string> { "en", "de", "ru" });
        }

        [Fact]
        public void TooShortTextGivesNoKeywordsAndWarns()
        {
            // A two-word text is too short for language detection, keywords or three sentences,
            // yet it yields no error.
            Document document = Digest("Short note.", Document.AllRequisitions, 10, 3);

            Assert.Empty(document.Errors);
            Assert.Empty(document.GetEntities(EntityType.Keyword));
            // The single sentence is still returned as the digest, though three were asked for.
            Assert.Equal("Short note.", document.Digest.Sentences[0].Text);
            List<int> codes = document.Warnings.ConvertAll(delegate(LogMessage m) { return m.Code; });
            // Exactly these three warnings are expected, in this order: language, then keywords,
            // then sentences.
            Assert.Equal(new List<int> { (int)WarningCodes.TextInUnknownOrUnsupportedLanguage, (int)WarningCodes.InsufficientKeywords, (int)WarningCodes.InsufficientSentences }, codes);
        }

        [Fact]
        public void KeywordsNeedThreeOccurrencesAndStopAtTheAskedNumber()
        {
            // Only keywords are requested, so no Number entity appears although the text contains
            // numbers, and the keyword list is cut at two.
            Document two = Digest(English, Requisitions.Keywords, 2, 0);
            Assert.Equal(2, two.GetEntities(EntityType.Keyword).Count);
            Assert.Empty(two.GetEntities(EntityType.Number));

            // "grid" and "decade" occur once: never keywords, however many are asked for
            List<string> all = Texts(Digest(English, Requisitions.Keywords, 50, 0), EntityType.Keyword);
            Assert.DoesNotContain("grid", all);
            Assert.DoesNotContain("decade", all);
        }

        [Fact]
        public void DigestSkipsRepeatedAndNumberedSentences()
        {
            // The first sentence is repeated word for word, and the third is a numbered list. The
            // expected digest holds the first sentence once plus the last sentence, so duplicates
            // and the list sentence are dropped.
            string text = "Battery storage keeps power for the night hours. Battery storage keeps power for the night hours. " +
                "1. Battery storage 2. battery storage 3. battery storage list. Cheap battery storage helps every home with its solar roof.";
            Document document = Digest(text, Requisitions.Keywords | Requisitions.Digest, 10, 2);

            List<string> digest = document.Digest.Sentences.ConvertAll(delegate(ITextSource t) { return t.Text; });
            Assert.Equal(new List<string> { "Battery storage keeps power for the night hours.", "Cheap battery storage helps every home with its solar roof." }, digest);

            // A digest as long as the text keeps every sentence in order
            Document whole = Digest("One two three four five six. Seven eight nine ten eleven twelve.", Requisitions.Digest, 10, 5);
            // Asking for five sentences from a two-sentence text returns the two that exist.
            Assert.Equal(2, whole.Digest.Sentences.Count);

            // A digest of no sentences is empty
            Document none = Digest(English, Requisitions.Keywords | Requisitions.Digest, 10, 0);
            Assert.Empty(none.Errors);
            // A digest size of zero yields an empty sentence list and no error.
            Assert.Empty(none.Digest.Sentences);
            // A digest size in percent is kept through the query's XML
            TextProcessParams percent = new TextProcessParams(Requisitions.Digest, 10, -53);
            // Clone must copy a negative DigestSize unchanged; the constructor neither rejects nor
            // clamps it.
            Assert.Equal(-53, percent.Clone().DigestSize);
        }

        [Fact]
        public void DosFormattingJoinsEveryWrappedLineUnlessTheProcessorIsSetNotTo()
        {
            // Only the Source requisition is asked for, so the result's Text shows what
            // preprocessing did to the input.
            TextProcessParams parameters = new TextProcessParams(Requisitions.Source);
            parameters.PreprocessDosFormatting = true;
            // With the parameter set, each CRLF line break becomes a single space, even around the
            // one-letter line.
            Assert.Equal("One b three", new DigestProcessor().ProcessText("1", "One\r\nb\r\nthree", parameters).Text);
            DigestProcessor processor = new DigestProcessor();
            // The processor-level switch wins over the parameter. The same parameters still ask
            // for DOS preprocessing, yet the CRLF breaks now stay in place.
            processor.PreprocessDOSFormatting = false;
            Assert.Equal("One\r\nb\r\nthree", processor.ProcessText("1", "One\r\nb\r\nthree", parameters).Text);
        }

        [Fact]
        public void EntityFindersRejectWhatOnlyLooksLikeDatesAndPhones()
        {
            // Decoys next to real entities: 13/14 cannot be read as both a day and a month, 25:99
            // is not a valid time, and 12-3 must not be taken as a phone. Only the dotted date and
            // the bracketed number should be found.
            Document document = Digest("Order 13/14/2020 was sent at 25:99 to room 12-3 and the call went to (812) 555 0199 on 31.12.2020.",
                Requisitions.NamedEntities, 10, 0);

            Assert.Equal(new List<string> { "31.12.2020" }, Texts(document, EntityType.DateTime));
            // Only the count is checked here; the phone's formatted text is not.
            Assert.Single(document.GetEntities(EntityType.PhoneNumber));
        }

        [Fact]
        public void FullLogWritesReceivedDataBesideTheLogFile()
        {
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = CommonTests.TempDir();
            LogStream.LogDetailization = LogDetailization.FullLevel;
            // LogStream.LogDetailization and Environment.CurrentDirectory are process-wide, so the
            // finally block sets them back even when an assertion fails.
            try
            {
                LogStream.AddStringAsRecieved(MessageCategory.Action, "query", new byte[] { 1, 2, 3 });
                // The first file in RecievedDataDirectory must hold exactly the bytes passed in,
                // with nothing added.
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Directory.GetFiles(LogStream.RecievedDataDirectory)[0]));
            }
            finally
            {
                LogStream.LogDetailization = LogDetailization.IncompleteLevel;
                Environment.CurrentDirectory = cwd;
            }
        }
    }

    /// <summary>
    /// Round trips of Document and TextProcessingResult through their XML strings.
    /// </summary>
    public class DigestXmlTests
    {
        [Fact]
        public void DocumentAndResultRoundTripThroughXml()
        {
            Document document = DigestProcessorTests.Digest(DigestProcessorTests.English, Document.AllRequisitions, 10, 3);
            string xml = document.ToXmlString();

            Document read = new Document(xml);
            // Reading the XML and writing it again must give the identical string, so nothing is
            // lost or reordered.
            Assert.Equal(xml, read.ToXmlString());
            Assert.Equal(document.Words.Count, read.Words.Count);
            // Word texts inside sentences survive the round trip, not only the counts.
            Assert.Equal(document.Sentences[2].Words[1].Text, read.Sentences[2].Words[1].Text);
            Assert.Equal(document.Entities.Count, read.Entities.Count);
            Assert.Equal("en", read.MostPopularLanguage.TwoLetterISOLanguageName);
            // A null language string maps to the shared InvariantCultureInfo instance itself.
            Assert.Same(InvariantCultureInfo.Instance, LanguagesUtilites.XmlStringToLanguage(null));

            // The result carries its file list and query parameters along with its documents, and
            // both survive the round trip.
            TextProcessingResult result = new TextProcessingResult(new List<string> { "a.txt" }, new TextProcessParams(Document.AllRequisitions, 10, 3));
            result.Documents.Add(document);
            string resultXml = result.ToXMLString();
            TextProcessingResult readResult = new TextProcessingResult(resultXml);
            Assert.Equal(resultXml, readResult.ToXMLString());
            Assert.Equal("a.txt", readResult.Files[0]);
        }

        [Fact]
        public void LargeSourceIsNotSavedInResult()
        {
            // Only the LargeSizeWarning marks this document; its text itself is short.
            Document document = new Document();
            document.Text = "Some source text.";
            document.Warnings.Add(new LogMessage((int)WarningCodes.LargeSizeWarning, "large"));
            TextProcessingResult result = new TextProcessingResult(new List<string>(), new TextProcessParams(Document.AllRequisitions));
            result.Documents.Add(document);

            TextProcessingResult read = new TextProcessingResult(result.ToXMLString());
            // The source text is read back as an empty string, not null.
            Assert.Equal("", read.Documents[0].Text);
            // A root element carrying only MinVer="2" must be refused with IOException instead of
            // being read as an empty result.
            Assert.Throws<IOException>(() => new TextProcessingResult("<RalrilorDigest MinVer=\"2\"/>"));
        }
    }

    /// <summary>
    /// Framing tests for DigestTransportProtocol, in which segments are written into one byte array
    /// and parsed back.
    /// </summary>
    public class DigestTransportTests
    {
        /// <summary>
        /// Wraps the response bytes as the only segment, of type Response, in a new frame.
        /// </summary>
        private static byte[] Frame(DigestResponse response)
        {
            QuerySegment segment = new QuerySegment(SegmentType.Response, response.ToArray());
            return new DigestTransportProtocol(new List<DigestTransportSegment> { segment }).AsByteArray();
        }

        /// <summary>
        /// Reads the first segment of a frame as a QuerySegment and rebuilds the response from its
        /// bytes, so it fits only frames built by Frame.
        /// </summary>
        private static DigestResponse Parse(byte[] frame)
        {
            DigestTransportProtocol protocol = new DigestTransportProtocol(frame);
            return new DigestResponse(((QuerySegment)protocol.Segments[0]).QueryAsBinary);
        }

        [Fact]
        public void FrameWithAuthenticationQueryAndDataRoundTrips()
        {
            TextProcessParams query = new TextProcessParams(Requisitions.Keywords | Requisitions.Digest, 7, 3);
            // Authentication goes first, then the query, then two texts, giving four segments in
            // this order.
            QuerySegment auth = QuerySegment.CreateAutentificationSegment(new Autentification("ann", "secret"));
            // This segment holds only the UTF-8 XML of the TextProcessParams. DigestQuery still
            // reads it below as an ANNOTATE query whose parameters are that XML.
            QuerySegment querySegment = new QuerySegment(SegmentType.Query, System.Text.Encoding.UTF8.GetBytes(query.ToXmlString()));
            List<TextSegment> texts = new List<TextSegment>
            {
                TextSegment.CreatePlainTextSegment("a.txt", "Plain text, ünïcode."),
                TextSegment.CreateBinaryTextSegment("b.bin", new byte[] { 0, 1, 2, 255 })
            };
            byte[] frame = new DigestTransportProtocol(auth, querySegment, texts).AsByteArray();

            // GetStreamSize reads the total length from the frame bytes, and it must equal the
            // array's length.
            Assert.Equal((ulong)frame.Length, DigestTransportProtocol.GetStreamSize(frame));
            DigestTransportProtocol read = new DigestTransportProtocol(frame);
            Assert.Equal(4, read.Segments.Count);
            Assert.Equal("ann", new Autentification(((QuerySegment)read.Segments[0]).QueryAsBinary).User);
            DigestQuery digestQuery = new DigestQuery(read.GetQuerySegment().QueryAsBinary);
            Assert.Equal(DigestQueryType.ANNOTATE, digestQuery.QueryType);
            TextProcessParams readQuery = new TextProcessParams(digestQuery.QueryParams);
            Assert.Equal(Requisitions.Keywords | Requisitions.Digest, readQuery.Requisitions);
            Assert.Equal(7, readQuery.KeywordsNumber);
            // ExtractTextData returns only the text segments, in the order they were added.
            List<TextSegment> readTexts = read.ExtractTextData();
            Assert.Equal("Plain text, ünïcode.", ((PlaneTextSegment)readTexts[0]).Text);
            Assert.Equal("a.txt", readTexts[0].TextSettings.Name);
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, readTexts[1].TextAsBinary);
            // The binary segment keeps every byte, zero and 255 included, and is tagged BINARY.
            Assert.Equal(TextType.BINARY, readTexts[1].TextSettings.TypeOfText);
            // The server reads the query from the first block even when authentication comes first.
            Assert.Equal(querySegment.QueryAsBinary, DigestTransportProtocol.LoadQuery(frame).QueryAsBinary);
        }

        [Fact]
        public void FrameWithBadLabelIsRejected()
        {
            // A minimal frame holding one GETPROGRESS query.
            byte[] frame = new DigestTransportProtocol(new QuerySegment(SegmentType.Query, new DigestQuery(DigestQueryType.GETPROGRESS).ToArray())).AsByteArray();
            // Overwrites one byte of the frame. The constructor, GetStreamSize and LoadQuery must
            // each throw a plain Exception.
            frame[7] = (byte)'1';
            Assert.Throws<Exception>(() => new DigestTransportProtocol(frame));
            Assert.Throws<Exception>(() => DigestTransportProtocol.GetStreamSize(frame));
            Assert.Throws<Exception>(() => DigestTransportProtocol.LoadQuery(frame));
        }

        [Fact]
        public void EachResponseTypeIsParsed()
        {
            // Each block below builds one response type, frames it, parses it and reads its
            // parameters back.
            DigestResponse started = new DigestResponse(DigestResponseType.SessionStart);
            new ProcessingStartedResponse("s-1").FillXmlElement(started.ResponseParams);
            DigestResponse read = Parse(Frame(started));
            Assert.Equal(DigestResponseType.SessionStart, read.ResponseType);
            Assert.Equal("s-1", new ProcessingStartedResponse(read.ResponseParams).SessionID);

            DigestResponse progress = new DigestResponse(DigestResponseType.SessionProgress);
            new ProgressResponse(0.25F, "Parsing.").FillXmlElement(progress.ResponseParams);
            ProgressResponse readProgress = new ProgressResponse(Parse(Frame(progress)).ResponseParams);
            // The float 0.25 must round-trip exactly.
            Assert.Equal(0.25F, readProgress.Done);
            Assert.Equal("Parsing.", readProgress.Description);

            Document document = new Document();
            document.Text = "Some text.";
            document.Name = "a.txt";
            DigestResponse result = new DigestResponse(DigestResponseType.SessionResult);
            // The finished response writes files, query parameters and documents together into
            // ResponseParams.
            new ProcessingFinishedResponse(new List<Document> { document })
                .FillXmlElement(new List<string> { "a.txt" }, new TextProcessParams(), result.ResponseParams, Document.AllRequisitions);
            read = Parse(Frame(result));
            Assert.Equal(DigestResponseType.SessionResult, read.ResponseType);
            ProcessingFinishedResponse finished = new ProcessingFinishedResponse(read.ResponseParams);
            Assert.Equal("a.txt", finished.Files[0]);
            Assert.Equal("Some text.", finished.Documents[0].Text);
            Assert.NotNull(finished.QueryParams);

            DigestResponse parameters = new DigestResponse(DigestResponseType.Parameters);
            // A parameter set with a version and one language; MaxTextSize is set separately
            // afterwards.
            GlobalParam global = new GlobalParam(new GlobalParam.DigestVersion(), new List<CultureInfo> { new CultureInfo("en") });
            global.MaxTextSize = 1000;
            // Only Version and Languages are requested, yet MaxTextSize and a PDF Format element
            // are read back below, so those are written whatever the flags say.
            global.FillXmlElement(parameters.ResponseParams, GlobalParam.Params.Version | GlobalParam.Params.Languages);
            read = Parse(Frame(parameters));
            Assert.Equal(DigestResponseType.Parameters, read.ResponseType);
            GlobalParam readGlobal = new GlobalParam(read.ResponseParams);
            // The name comes from a default-constructed DigestVersion.
            Assert.Equal("Digest Server Services", readGlobal.Version.Name);
            Assert.Equal("en", readGlobal.Languages[0].TwoLetterISOLanguageName);
            Assert.Equal(1000, readGlobal.MaxTextSize);
            Assert.NotNull(read.ResponseParams.SelectSingleNode("Format[@Type='PDF']"));
            // only the asked parameters are written, and a parameter set without a version writes its languages
            XmlElement languagesOnly = new DigestResponse(DigestResponseType.Parameters).ResponseParams;
            // A GlobalParam built from languages alone and asked only for its languages writes no
            // Version element.
            new GlobalParam(new List<CultureInfo> { new CultureInfo("de") }).FillXmlElement(languagesOnly, GlobalParam.Params.Languages);
            Assert.Null(languagesOnly["Version"]);
            Assert.Equal("de", new GlobalParam(languagesOnly).Languages[0].TwoLetterISOLanguageName);
            XmlElement versionOnly = new DigestResponse(DigestResponseType.Parameters).ResponseParams;
            global.FillXmlElement(versionOnly, GlobalParam.Params.Version);
            // Asking only for the version leaves out the Languages element.
            Assert.Null(versionOnly["Languages"]);

            // Errors travel as LogMessage code and text, here with an empty warnings list.
            DigestResponse error = new DigestResponse(DigestResponseType.CommonError,
                new List<LogMessage> { new LogMessage(3, "Session not found") }, new List<LogMessage>());
            read = Parse(Frame(error));
            Assert.Equal(DigestResponseType.CommonError, read.ResponseType);
            Assert.Equal(3, read.Errors[0].Code);
            Assert.Equal("Session not found", read.Errors[0].Text);

            DigestResponse terminated = new DigestResponse(DigestResponseType.SessionTerminate);
            // A terminate response is built with no parameters, and only its type is checked.
            Assert.Equal(DigestResponseType.SessionTerminate, Parse(Frame(terminated)).ResponseType);
        }
    }

    /// <summary>
    /// Checks that TaskDispatcher queues tasks up to a limit, runs them, and accepts new ones once
    /// they finish.
    /// </summary>
    public class TaskDispatcherTests
    {
        /// <summary>
        /// A task that finishes as soon as it starts: base.Start runs first, then
        /// SuccessfulFinished, so its state should reach Done.
        /// </summary>
        private class CountingTask : TaskProcessor
        {
            public override void Start()
            {
                base.Start();
                SuccessfulFinished();
            }
        }

        [Fact]
        public void DispatcherRunsQueuedTasksAndRefusesPastItsLimit()
        {
            // With these arguments two tasks are accepted and the third is refused, as the asserts
            // below show.
            TaskDispatcher dispatcher = new TaskDispatcher(1, 2);
            CountingTask first = new CountingTask();
            CountingTask second = new CountingTask();
            Assert.True(dispatcher.TryAddTask(first));
            Assert.True(dispatcher.TryAddTask(second));
            Assert.False(dispatcher.TryAddTask(new CountingTask()));

            dispatcher.Start();
            DateTime deadline = DateTime.Now.AddSeconds(10);
            // Polls every 20 ms until both tasks finish or ten seconds pass. A hung dispatcher
            // then fails the asserts instead of blocking the test run.
            while ((!first.IsFinished() || !second.IsFinished()) && DateTime.Now < deadline)
            {
                Thread.Sleep(20);
            }
            Assert.Equal(ProcessorState.Done, first.State);
            Assert.Equal(ProcessorState.Done, second.State);
            // Finished tasks leave the queue, so a new task is accepted again.
            Assert.Equal(0, dispatcher.CountAnticipantTasks);
            Assert.True(dispatcher.TryAddTask(new CountingTask()));
            // After Stop the dispatcher must report itself finished.
            dispatcher.Stop();
            Assert.True(dispatcher.IsFinished());
        }
    }
}
