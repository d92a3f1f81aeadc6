/*
 * Checks LogMgr's output by writing inside a separate AppDomain set up like a program's and then
 * reading the day's ULOG file from <base>/../log/<subsystem>/. The first test covers level
 * filtering, line layout and gb2312 text; the second covers the obsolete overloads that take an
 * Assembly. Each test empties its folders first, so the line counts cover only its own writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using Renlera.Common.Log;
using Xunit;

namespace Logger.Tests
{
    public class LogMgrTests
    {
        // Makes an empty <base folder>/../log/<sysName>/, as a caller's deployment does.
        private static string LogFolder(string sysName)
        {
            // Deleting and recreating the folder discards files from earlier runs, which would
            // otherwise add lines to the counts asserted below.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../log/" + sysName);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string[] Lines(string folder)
        {
            // The name carries today's date, so it only matches a file written on the same day as
            // the read.
            string file = Path.Combine(folder, "ULOG" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
            // ReadWrite sharing lets the file be opened even if the writer still holds it open.
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("gb2312")))
                return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        // Under Mono the test host's base folder has no trailing separator, where a program's own
        // has one, and LogMgr appends "../log/" to it: the writes run in a domain like a program's.
        private static void RunInProgramDomain(CrossAppDomainDelegate writes)
        {
            AppDomainSetup setup = new AppDomainSetup();
            // Trimming and then adding one '/' leaves exactly one trailing separator, whichever
            // form the host gave.
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
            AppDomain domain = AppDomain.CreateDomain("program", null, setup);
            // Unloading in finally frees the domain even when a write throws.
            try { domain.DoCallBack(writes); }
            finally { AppDomain.Unload(domain); }
        }

        private static void WriteEveryLevelFromWarning()
        {
            // With Warning as the minimum, the fatal, error and warning calls are written and
            // info, trace and debug are dropped, giving the three lines checked below.
            LogMgr.LogLevel = LogLevel.Warning;
            LogMgr.WriteFatal("Renlera", "致命错误");
            LogMgr.WriteError("Renlera", "error");
            LogMgr.WriteWarning("Renlera", "warning");
            LogMgr.WriteInfo("Renlera", "info");
            LogMgr.WriteTrace("Renlera", "trace");
            LogMgr.WriteDebug("Renlera", "debug");
        }

        [Fact]
        public void WritesLevelsFromTheMinimumUpInGb2312()
        {
            string folder = LogFolder("renlera");
            RunInProgramDomain(WriteEveryLevelFromWarning);

            string[] lines = Lines(folder);
            Assert.Equal(3, lines.Length);
            // The subsystem column is padded to 8 characters, the assembly column to 20
            // ("Logger.Tests" plus 8 spaces) and the level to 7; the non-ASCII message only
            // survives if it was written in gb2312.
            Assert.Matches(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\]\[Renlera \]\[Logger\.Tests {8}\]\[FATAL  \]\[C\] 致命错误$", lines[0]);
            Assert.EndsWith("[ERROR  ][C] error", lines[1]);
            Assert.EndsWith("[WARNING][C] warning", lines[2]);
        }

#pragma warning disable 618
        /// <summary>
        /// Warning 618 is suppressed because the overloads called here are marked obsolete.
        /// </summary>
        private static void WriteThroughAssemblies()
        {
            // A run-only dynamic assembly gives an assembly name that no file on disk carries.
            Assembly erpOrders = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ErpOrders"), AssemblyBuilderAccess.Run);
            LogMgr.WriteInfo("from erp", erpOrders);
            LogMgr.WriteError("from logger", typeof(LogMgr).Assembly);
            LogMgr.WriteWarning("Given", "given", erpOrders);
        }
#pragma warning restore 618

        [Fact]
        public void ObsoleteOverloadsTakeTheSubsystemFromTheAssembly()
        {
            // The folders are lowercase forms of the subsystems the assertions expect: Erp from
            // ErpOrders, Pub from LogMgr's own assembly, and a given name taking precedence.
            string erp = LogFolder("erp"), pub = LogFolder("pub"), given = LogFolder("given");
            RunInProgramDomain(WriteThroughAssemblies);

            Assert.EndsWith("][Erp     ][ErpOrders           ][INFO   ][C] from erp", Lines(erp).Single());
            Assert.EndsWith("][Pub     ][Logger              ][ERROR  ][C] from logger", Lines(pub).Single());
            // A given subsystem sets the folder and first column, while the assembly still fills
            // the second column.
            Assert.EndsWith("][Given   ][ErpOrders           ][WARNING][C] given", Lines(given).Single());
        }
    }
}
