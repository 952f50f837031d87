/*
 * Exercises Ralrilor.Common helpers: file, system and event-viewer loggers, product lookup in the
 * registry, XML object serialization and the activation code utilities. Each file-based test works
 * in a fresh folder from TempDir, and tests that change process-wide state (an environment
 * variable, the current directory, a registry key) restore it in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Ralrilor.Common;
using Ralrilor.Digest;
using Xunit;

namespace Caltetec.Tests
{
    /// <summary>
    /// Plain settings type with public fields for the XML round-trip tests.
    /// </summary>
    public class SettingsSample
    {
        public string Name;
        public int Priority;
    }

    public class CommonTests
    {
        internal static string TempDir()
        {
            // A new GUID in "N" form for each call, so tests never share a folder or see each
            // other's log files.
            string dir = Path.Combine(Path.GetTempPath(), "caltetec-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void FileLoggerWritesCaptionAndRecords()
        {
            string log = Path.Combine(TempDir(), "a.log");
            // The logger writes a caption naming the assembly ahead of the records, which is
            // checked below.
            FileLogger logger = new FileLogger(log, LoggerBase.LevelDebug.Full, typeof(CommonTests).Assembly);
            // The object argument fills the {0} of the format string.
            logger.AddRecord("hello {0}", (object)"world");
            logger.AddRecord(new InvalidOperationException("boom"));
            string text = File.ReadAllText(log);
            Assert.Contains("Log created. For assembly", text);
            Assert.Contains("hello world", text);
            Assert.Contains("boom", text);
        }

        [Fact]
        public void FileLoggerKeepsLogUnderMaxSize()
        {
            string dir = TempDir();
            string cropped = Path.Combine(dir, "crop.log");
            // 2000 is the maximum log size in bytes; this logger crops old text to stay under it,
            // while the next one is given ArchivingLog and moves old text into .gz archives beside
            // the log.
            FileLogger crop = new FileLogger(cropped, 2000, LoggerBase.LevelDebug.Full, typeof(CommonTests).Assembly);
            string archived = Path.Combine(dir, "arch.log");
            FileLogger arch = new FileLogger(archived, 2000, LoggerBase.LevelDebug.Full, typeof(CommonTests).Assembly,
                FileLogger.MethodsOverLog.ArchivingLog);
            for (int i = 0; i < 100; i++)
            {
                crop.AddRecord("record number " + i);
                arch.AddRecord("record number " + i);
            }
            // After 100 records both files are at most 2000 bytes, and the newest record survives
            // the crop.
            Assert.True(new FileInfo(cropped).Length <= 2000);
            Assert.Contains("record number 99", File.ReadAllText(cropped));
            Assert.True(new FileInfo(archived).Length <= 2000);
            Assert.NotEmpty(Directory.GetFiles(dir, "arch*.log.gz"));

            // each part of a log many times too large gets an archive of its own
            string large = Path.Combine(TempDir(), "large.log");
            File.WriteAllBytes(large, new byte[10000]);
            // ArchivingLog can also be called directly: 10000 bytes with a limit of 2000 leave
            // 2000 in the log and put the other 8000 into four archives of 2000 each.
            FileLogger.MethodsOverLog.ArchivingLog(large, 2000);
            Assert.Equal(4, Directory.GetFiles(Path.GetDirectoryName(large), "large*.log.gz").Length);
            Assert.Equal(2000, new FileInfo(large).Length);
        }

        [Fact]
        public void LoggerFiltersByDebugLevel()
        {
            string log = Path.Combine(TempDir(), "short.log");
            // At the Short level the plain information record is left out while an Error entry is
            // written.
            FileLogger logger = new FileLogger(log, LoggerBase.LevelDebug.Short, typeof(CommonTests).Assembly);
            logger.AddRecord("plain information");
            logger.AddRecord(EventLogEntryType.Error, "an error");
            string text = File.ReadAllText(log);
            Assert.DoesNotContain("plain information", text);
            Assert.Contains("an error", text);
        }

        [Fact]
        public void EventLogLoggersWriteToLocalEventLog()
        {
            string store = TempDir();
            // With MONO_EVENTLOG_TYPE set to "local:" plus a folder, Mono's event log stores
            // entries as files in that folder, so both loggers are checked by reading every file
            // under it.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + store);
            try
            {
                new SystemEventLogger(typeof(CommonTests).Assembly, LoggerBase.LevelDebug.Full).AddRecord("system event record");
                new EventViewerLogger(LoggerBase.LevelDebug.Full, typeof(CommonTests).Assembly).AddRecord("viewer event record");
                string all = string.Join("\n", Directory.GetFiles(store, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
                Assert.Contains("system event record", all);
                Assert.Contains("viewer event record", all);
            }
            finally
            {
                // Clears the variable again so other tests use the default event log.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }
        }

        [Fact]
        public void ProductsManagerFindsRegisteredProduct()
        {
            const string key = @"SOFTWARE\RalriLor Technologies GmbH\CaltetecTestProduct";
            // Creates the registry entry WhoAmI reads, with the exe path and version it reports;
            // the finally block deletes the whole key even when an assertion fails.
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(key))
            {
                rk.SetValue("MainExeFilePath", "/opt/caltetec/test.exe");
                rk.SetValue("Version", "1.2.0.0");
            }
            try
            {
                Product product = ProductsManager.Instance.WhoAmI("CaltetecTestProduct");
                Assert.Equal("/opt/caltetec/test.exe", product.ExeName);
                Assert.Equal("1.2.0.0", product.Version);
                // An unregistered product name gives null, not an exception.
                Assert.Null(ProductsManager.Instance.WhoAmI("NoSuchProduct"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void ObjectSerializerRoundTripsThroughFileAndString()
        {
            string file = Path.Combine(TempDir(), "sub", "settings.xml");
            // The sub folder does not exist yet, so Serialize is expected to create it.
            ObjectSerializer.Serialize(file, new SettingsSample { Name = "storage", Priority = 3 });
            SettingsSample back = (SettingsSample)ObjectSerializer.Deserilize(file, typeof(SettingsSample));
            Assert.Equal("storage", back.Name);
            Assert.Equal(3, back.Priority);
            string xml = ObjectSerializer.SerializeToString(back);
            // CanDeserializeString accepts XML of the type and refuses XML whose root element
            // belongs to another.
            Assert.True(ObjectSerializer.CanDeserializeString(xml, typeof(SettingsSample)));
            Assert.False(ObjectSerializer.CanDeserializeString("<Other/>", typeof(SettingsSample)));
        }

        [Fact]
        public void SettingsAreSavedUnderAPlainFileNameInTheCurrentFolder()
        {
            string cwd = Environment.CurrentDirectory;
            // A bare file name resolves against the current directory, so that directory is
            // pointed at a temp folder here and restored afterwards.
            Environment.CurrentDirectory = TempDir();
            try
            {
                ObjectSerializer.Serialize("settings.xml", new SettingsSample { Name = "plain" });
                Assert.Equal("plain", ((SettingsSample)ObjectSerializer.Deserilize("settings.xml", typeof(SettingsSample))).Name);
                new TextConverterSettings().SaveToFile("converters.xml");
                Assert.IsType<TextConverterSettings>(BaseSerializator.LoadFromFile("converters.xml", typeof(TextConverterSettings)));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void ActivationStaysInForceWithoutALicence()
        {
            // No licence is present here, so IsActivated reports false.
            Assert.False(AUtils.IsActivated(ProductsID.CaltetecDesktop, true));
            // SignCode adds a checksum to the hex code, and StringToCode still reads the four
            // bytes back from the signed string.
            string signed = AUtils.SignCode("0A1B2C3D");
            Assert.True(AUtils.CheckCodeCheckSum(signed));
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0x2C, 0x3D }, AUtils.StringToCode(signed));
            char last = signed[signed.Length - 1];
            // Replacing the last character with a different digit ('0' becomes '1', anything else
            // becomes '0') must break the checksum.
            Assert.False(AUtils.CheckCodeCheckSum(signed.Substring(0, signed.Length - 1) + (last == '0' ? '1' : '0')));
            // Three hex digits are refused as an unsigned code.
            Assert.False(AUtils.IsValidUnsignedCode("0A1"));
        }
    }
}
