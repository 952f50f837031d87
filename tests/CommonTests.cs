using System;
using System.Diagnostics;
using System.IO;
using Ralrilor.Common;
using Xunit;

namespace Caltetec.Tests
{
    public class CommonTests
    {
        private static string TempFile(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "caltetec-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        [Fact]
        public void FileLoggerWritesCaptionAndRecords()
        {
            string log = TempFile("a.log");
            FileLogger logger = new FileLogger(log, LoggerBase.LevelDebug.Full, typeof(CommonTests).Assembly);
            logger.AddRecord("hello {0}", (object)"world");
            string text = File.ReadAllText(log);
            Assert.Contains("Log created. For assembly", text);
            Assert.Contains("hello world", text);
        }
    }
}
