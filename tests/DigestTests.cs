using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using Ralrilor.Digest;
using Xunit;

namespace Caltetec.Tests
{
    public class DigestTransportTests
    {
        private static byte[] Frame(DigestResponse response)
        {
            QuerySegment segment = new QuerySegment(SegmentType.Response, response.ToArray());
            return new DigestTransportProtocol(new List<DigestTransportSegment> { segment }).AsByteArray();
        }

        private static DigestResponse Parse(byte[] frame)
        {
            DigestTransportProtocol protocol = new DigestTransportProtocol(frame);
            return new DigestResponse(((QuerySegment)protocol.Segments[0]).QueryAsBinary);
        }

        [Fact]
        public void FrameWithAuthenticationQueryAndDataRoundTrips()
        {
            TextProcessParams query = new TextProcessParams(Requisitions.Keywords | Requisitions.Digest, 7, 3);
            QuerySegment auth = QuerySegment.CreateAutentificationSegment(new Autentification("ann", "secret"));
            QuerySegment querySegment = new QuerySegment(SegmentType.Query, System.Text.Encoding.UTF8.GetBytes(query.ToXmlString()));
            List<TextSegment> texts = new List<TextSegment>
            {
                TextSegment.CreatePlainTextSegment("a.txt", "Plain text, ünïcode."),
                TextSegment.CreateBinaryTextSegment("b.bin", new byte[] { 0, 1, 2, 255 })
            };
            byte[] frame = new DigestTransportProtocol(auth, querySegment, texts).AsByteArray();

            Assert.Equal((ulong)frame.Length, DigestTransportProtocol.GetStreamSize(frame));
            DigestTransportProtocol read = new DigestTransportProtocol(frame);
            Assert.Equal(4, read.Segments.Count);
            Assert.Equal("ann", new Autentification(((QuerySegment)read.Segments[0]).QueryAsBinary).User);
            DigestQuery digestQuery = new DigestQuery(read.GetQuerySegment().QueryAsBinary);
            Assert.Equal(DigestQueryType.ANNOTATE, digestQuery.QueryType);
            TextProcessParams readQuery = new TextProcessParams(digestQuery.QueryParams);
            Assert.Equal(Requisitions.Keywords | Requisitions.Digest, readQuery.Requisitions);
            Assert.Equal(7, readQuery.KeywordsNumber);
            List<TextSegment> readTexts = read.ExtractTextData();
            Assert.Equal("Plain text, ünïcode.", ((PlaneTextSegment)readTexts[0]).Text);
            Assert.Equal("a.txt", readTexts[0].TextSettings.Name);
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, readTexts[1].TextAsBinary);
            Assert.Equal(TextType.BINARY, readTexts[1].TextSettings.TypeOfText);
            // The server reads the query from the first block even when authentication comes first.
            Assert.Equal(querySegment.QueryAsBinary, DigestTransportProtocol.LoadQuery(frame).QueryAsBinary);
        }

        [Fact]
        public void FrameWithBadLabelIsRejected()
        {
            byte[] frame = new DigestTransportProtocol(new QuerySegment(SegmentType.Query, new DigestQuery(DigestQueryType.GETPROGRESS).ToArray())).AsByteArray();
            frame[7] = (byte)'1';
            Assert.Throws<Exception>(() => new DigestTransportProtocol(frame));
            Assert.Throws<Exception>(() => DigestTransportProtocol.GetStreamSize(frame));
            Assert.Throws<Exception>(() => DigestTransportProtocol.LoadQuery(frame));
        }

        [Fact]
        public void EachResponseTypeIsParsed()
        {
            DigestResponse started = new DigestResponse(DigestResponseType.SessionStart);
            new ProcessingStartedResponse("s-1").FillXmlElement(started.ResponseParams);
            DigestResponse read = Parse(Frame(started));
            Assert.Equal(DigestResponseType.SessionStart, read.ResponseType);
            Assert.Equal("s-1", new ProcessingStartedResponse(read.ResponseParams).SessionID);

            DigestResponse progress = new DigestResponse(DigestResponseType.SessionProgress);
            new ProgressResponse(0.25F, "Parsing.").FillXmlElement(progress.ResponseParams);
            ProgressResponse readProgress = new ProgressResponse(Parse(Frame(progress)).ResponseParams);
            Assert.Equal(0.25F, readProgress.Done);
            Assert.Equal("Parsing.", readProgress.Description);

            Document document = new Document();
            document.Text = "Some text.";
            document.Name = "a.txt";
            DigestResponse result = new DigestResponse(DigestResponseType.SessionResult);
            new ProcessingFinishedResponse(new List<Document> { document })
                .FillXmlElement(new List<string> { "a.txt" }, new TextProcessParams(), result.ResponseParams, Document.AllRequisitions);
            read = Parse(Frame(result));
            Assert.Equal(DigestResponseType.SessionResult, read.ResponseType);
            ProcessingFinishedResponse finished = new ProcessingFinishedResponse(read.ResponseParams);
            Assert.Equal("a.txt", finished.Files[0]);
            Assert.Equal("Some text.", finished.Documents[0].Text);
            Assert.NotNull(finished.QueryParams);

            DigestResponse parameters = new DigestResponse(DigestResponseType.Parameters);
            GlobalParam global = new GlobalParam(new GlobalParam.DigestVersion(), new List<CultureInfo> { new CultureInfo("en") });
            global.MaxTextSize = 1000;
            global.FillXmlElement(parameters.ResponseParams, GlobalParam.Params.Version | GlobalParam.Params.Languages);
            read = Parse(Frame(parameters));
            Assert.Equal(DigestResponseType.Parameters, read.ResponseType);
            GlobalParam readGlobal = new GlobalParam(read.ResponseParams);
            Assert.Equal("Digest Server Services", readGlobal.Version.Name);
            Assert.Equal("en", readGlobal.Languages[0].TwoLetterISOLanguageName);
            Assert.Equal(1000, readGlobal.MaxTextSize);
            Assert.NotNull(read.ResponseParams.SelectSingleNode("Format[@Type='PDF']"));

            DigestResponse error = new DigestResponse(DigestResponseType.CommonError,
                new List<LogMessage> { new LogMessage(3, "Session not found") }, new List<LogMessage>());
            read = Parse(Frame(error));
            Assert.Equal(DigestResponseType.CommonError, read.ResponseType);
            Assert.Equal(3, read.Errors[0].Code);
            Assert.Equal("Session not found", read.Errors[0].Text);

            DigestResponse terminated = new DigestResponse(DigestResponseType.SessionTerminate);
            Assert.Equal(DigestResponseType.SessionTerminate, Parse(Frame(terminated)).ResponseType);
        }
    }

    public class TaskDispatcherTests
    {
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
            TaskDispatcher dispatcher = new TaskDispatcher(1, 2);
            CountingTask first = new CountingTask();
            CountingTask second = new CountingTask();
            Assert.True(dispatcher.TryAddTask(first));
            Assert.True(dispatcher.TryAddTask(second));
            Assert.False(dispatcher.TryAddTask(new CountingTask()));

            dispatcher.Start();
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while ((!first.IsFinished() || !second.IsFinished()) && DateTime.Now < deadline)
            {
                Thread.Sleep(20);
            }
            Assert.Equal(ProcessorState.Done, first.State);
            Assert.Equal(ProcessorState.Done, second.State);
            Assert.Equal(0, dispatcher.CountAnticipantTasks);
            Assert.True(dispatcher.TryAddTask(new CountingTask()));
            dispatcher.Stop();
        }
    }
}
