/*
 * Checks the instance RspLog logger: level filtering below a header, size-based rolling to
 * numbered files, the default log.log in the working folder, and setters that reject values out of
 * range by throwing NotImplementedException.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using RspLog = ixvevo.alberix.rsp.Logger.Log;

namespace Logger.Tests
{
    public class RspLogTests
    {
        private static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void WritesLevelsUpToLogLevelBelowTheHeaderInANewFolder()
        {
            // The "sub" folder does not exist yet, so the logger has to create the missing
            // folders.
            string file = Path.Combine(NewFolder(), "sub", "app.log");
            // At LEVEL_WARN the fatal, error and warn calls pass and info and debug are dropped;
            // logMesg with an explicit level is filtered the same way.
            RspLog log = new RspLog(file, RspLog.LEVEL_WARN);
            log.fatal("f");
            log.error("e");
            log.warn("w");
            log.info("i");
            log.debug("d");
            log.logMesg(RspLog.LEVEL_ERROR, "m");

            string[] lines = File.ReadAllLines(file);
            // Every file begins with a header line and a blank line.
            Assert.Equal(new[] { "$Header: 2008/02/01 $ RSPS logger", "" }, lines.Take(2));
            // The timestamp is cut off at " [", and the level sits padded to five characters in
            // brackets, as in "[WARN ]".
            Assert.Equal(new[] { "[FATAL] f", "[ERROR] e", "[WARN ] w", "[ERROR] m" },
                lines.Skip(2).Select(line => line.Substring(line.IndexOf(" [") + 1)));
            // Parse throws unless the text before " [" is a date, so this line acts as an
            // assertion.
            DateTime.Parse(lines[2].Substring(0, lines[2].IndexOf(" [")));
        }

        [Fact]
        public void RollsAFullFileKeepingAtMostMaxRolledLogs()
        {
            string folder = NewFolder();
            RspLog log = new RspLog(Path.Combine(folder, "app.log"), RspLog.LEVEL_DEBUG, 60, 2);
            for (int i = 1; i <= 5; i++)
                log.info("line " + i);

            Assert.Equal(new[] { "app.log", "app1.log", "app2.log" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name));
            Assert.EndsWith("line 5", File.ReadAllLines(Path.Combine(folder, "app.log")).Last());
            Assert.EndsWith("line 4", File.ReadAllLines(Path.Combine(folder, "app1.log")).Last());
            Assert.EndsWith("line 3", File.ReadAllLines(Path.Combine(folder, "app2.log")).Last());

            // The default log.log, in a working folder of its own, rolls the same way.
            string working = Directory.GetCurrentDirectory();
            // The default log.log is relative to the current directory, which is process-wide, so
            // it is pointed at an empty folder and restored in finally.
            string own = Directory.CreateDirectory(NewFolder()).FullName;
            Directory.SetCurrentDirectory(own);
            try
            {
                RspLog plain = new RspLog();
                plain.MaxLogFileSize = 60;
                plain.info("line 1");
                plain.info("line 2");
            }
            finally
            {
                Directory.SetCurrentDirectory(working);
            }
            Assert.Equal(new[] { "log.log", "log1.log" }, Directory.GetFiles(own).Select(Path.GetFileName).OrderBy(name => name));
        }

        [Fact]
        public void SettersRefuseValuesOutOfRange()
        {
            RspLog log = new RspLog(Path.Combine(NewFolder(), "app.log"));
            // The accepted ranges are LEVEL_FATAL to LEVEL_DEBUG for the level, 1 to 104857599 for
            // the size and 1 to 99 for rolled logs.
            Assert.Throws<NotImplementedException>(() => log.LogLevel = RspLog.LEVEL_FATAL - 1);
            Assert.Throws<NotImplementedException>(() => log.LogLevel = RspLog.LEVEL_DEBUG + 1);
            Assert.Throws<NotImplementedException>(() => log.MaxLogFileSize = 0);
            Assert.Throws<NotImplementedException>(() => log.MaxLogFileSize = 104857600);
            Assert.Throws<NotImplementedException>(() => log.MaxRolledLogs = 0);
            Assert.Throws<NotImplementedException>(() => log.MaxRolledLogs = 100);

            log.LogLevel = RspLog.LEVEL_FATAL;
            log.MaxLogFileSize = 104857599;
            log.MaxRolledLogs = 99;
            // LEVEL_FATAL is expected to equal 1.
            Assert.Equal(new[] { 1, 104857599, 99 }, new[] { log.LogLevel, log.MaxLogFileSize, log.MaxRolledLogs });
        }
    }
}
