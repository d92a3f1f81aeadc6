/*
 * Checks the static Log: Open writes a header and Close a footer and releases the file, and each
 * message line carries a timestamp, a three-letter label, Px and Tx tags, and the calling method.
 * Levels follow System.Diagnostics.TraceLevel, and messages above the opened level are dropped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Logger.Tests
{
    // Log is static: the tests of one class never run in parallel with each other.
    public class NorthwindLogTests
    {
        private static string NewFile()
        {
            // A GUID name gives each test its own file, so nothing carries over from earlier runs.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
        }

        private static string[] MessageLines(string file)
        {
            // Only message lines start with '[', so the header and footer are left out of the
            // counts.
            return File.ReadAllLines(file).Where(line => line.StartsWith("[")).ToArray();
        }

        private static string LinePattern(string label, string caller, string text)
        {
            // Text is inserted into the regex as is, so callers escape metacharacters, as with
            // 1\+2; Px and Tx must be followed by at least four uppercase hex digits.
            return @"^\[\d\d\.\d\d\.\d\d,\d\d:\d\d:\d\d,\d{3}\]\[" + label + @"\]\[Px[0-9A-F]{4,}\]\[Tx[0-9A-F]{4,}\] "
                + caller + "::" + text + @" \(\*Logger\.Tests\.NorthwindLogTests\." + caller + @"\*\)$";
        }

        [Fact]
        public void OpenWritesTheHeaderAndCloseTheFooter()
        {
            string file = NewFile();
            Log.Open(file);
            Log.Verbose("everything is logged");
            Log.Close();

            string text = File.ReadAllText(file);
            Assert.Contains("Subject:   Northwind Log File", text);
            Assert.Matches(@"BeginTime: \d{4}/\d\d/\d\d,\d\d:\d\d:\d\d,\d{3}", text);
            Assert.Contains("MainApp:   ", text);
            Assert.Contains("Version:   ", text);
            // The id appears in decimal and as four hex digits, for example 1234(0x04D2).
            Assert.Contains(String.Format("ProcessID: {0}(0x{0:X4})", Process.GetCurrentProcess().Id), text);
            Assert.Matches(@"\[VEB\].*::everything is logged", text);
            // The file must end with EndTime and a run of '=' closed by '*'.
            Assert.Matches(@"EndTime:   \d{4}/\d\d/\d\d,\d\d:\d\d:\d\d,\d{3}\s+=+\*\s*$", text);
            // Closed, the file is let go and can be opened for writing alone.
            new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void OpenWithoutArgumentsReadsTheLoggerSection()
        {
            // tests/App.config: logName="configured.log" level="2" (Warning).
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configured.log");
            // Deleting first keeps lines from earlier runs out of the single-line check.
            File.Delete(file);
            Log.Open();
            Log.Warning("kept");
            Log.Info("dropped");
            Log.Close();

            string[] lines = MessageLines(file);
            Assert.Single(lines);
            Assert.Matches(LinePattern("WAN", "OpenWithoutArgumentsReadsTheLoggerSection", "kept"), lines[0]);
        }

        [Fact]
        public void LevelMethodsWriteOneLineNamingTheirCaller()
        {
            // Throwing and catching gives the exception a stack trace that names this method,
            // which is checked at the end.
            Exception boom;
            try { throw new InvalidOperationException("boom"); }
            catch (Exception ex) { boom = ex; }

            string file = NewFile();
            // TraceLevel.Info is 3, so Error, Warning and Info are written and Verbose (4) is
            // dropped.
            Log.Open(file, (int)TraceLevel.Info);
            Log.Error("plain");
            Log.Warning("{0}+{1}", 1, 2);
            Log.Info("info");
            Log.Verbose("dropped");
            // An exception alone logs only its message, and with text the two are joined by ':';
            // the stack trace lands in the file outside the message lines.
            Log.Error(boom);
            Log.Error("with ex", boom);
            Log.Close();

            string[] lines = MessageLines(file);
            const string caller = "LevelMethodsWriteOneLineNamingTheirCaller";
            Assert.Equal(5, lines.Length);
            Assert.Matches(LinePattern("ERR", caller, "plain"), lines[0]);
            Assert.Matches(LinePattern("WAN", caller, @"1\+2"), lines[1]);
            Assert.Matches(LinePattern("INF", caller, "info"), lines[2]);
            Assert.EndsWith(caller + "::boom", lines[3]);
            Assert.EndsWith(caller + "::with ex:boom", lines[4]);
            Assert.Contains("at Logger.Tests.NorthwindLogTests." + caller, File.ReadAllText(file));
        }

        [Fact]
        public void UserDefinedMessageWritesTheCallersKeyword()
        {
            string file = NewFile();
            Log.Open(file, (int)TraceLevel.Warning);
            // The caller's keyword replaces the level label; at file level Warning, the Warning
            // call is written and the Info call is dropped.
            Log.UserDefinedMessage("mine", (int)TraceLevel.Warning, "USR");
            Log.UserDefinedMessage("too verbose", (int)TraceLevel.Info, "USR");
            Log.Close();

            string[] lines = MessageLines(file);
            Assert.Single(lines);
            Assert.Matches(LinePattern("USR", "UserDefinedMessageWritesTheCallersKeyword", "mine"), lines[0]);
        }
    }
}
