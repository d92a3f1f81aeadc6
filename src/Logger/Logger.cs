/*
 * Writes a timestamped log file through a static Trace listener. Open sets it up in one of three
 * ways: from an explicit file and level, from a file with the Verbose level, or from the
 * application config's "Logger" section with the file placed next to the config file. Open also
 * writes a header block, and Close writes a footer and detaches the listener. Open must run before
 * any message or Close, because both use the listener it creates. The Error, Warning, Info and
 * Verbose helpers funnel through MsgAll into UserDefinedMessage. That method drops messages above
 * the threshold and writes one line tagged with the time, keyword, process and thread ids, and the
 * calling method parsed from stack-trace text.
 */
using System;
using System.Diagnostics;
using System.Configuration;
using System.IO;

namespace Logger
{
    //ConfigurationSection
    public sealed class LoggerSection : ConfigurationSection
    {
        public static readonly string SectionName = "Logger";

        /// <summary>
        /// The required key attribute rejects spaces and each listed character, and allows 1 to 60
        /// characters.
        /// </summary>
        [ConfigurationProperty("logName", DefaultValue = "logger.log", IsRequired = true, IsKey = true)]
        [StringValidator(InvalidCharacters = " ~!@#$%^&*()[]{}/;'\"|", MinLength = 1, MaxLength = 60)]
        public string LogName
        {
            get { return (String)this["logName"]; }
            set { this["logName"] = value; }
        }

        /// <summary>
        /// Stored as an int from TraceLevel.Off (0) through Verbose (4) inclusive, defaulting to
        /// Info (3).
        /// </summary>
        [ConfigurationProperty("level", DefaultValue = (int)TraceLevel.Info, IsRequired = true)]
        [IntegerValidator(MinValue = (int)TraceLevel.Off, MaxValue = (int)TraceLevel.Verbose, ExcludeRange = false)]
        public Int32 Level
        {
            get { return (Int32)this["level"]; }
            set { this["level"] = value; }
        }
    }
    
    public sealed class Log
    {
        public const int UPPER_INVOKER_INDEX = 2;
        /// <summary>
        /// Indexed by TraceLevel value, so Off=0 maps to "OFF" and Warning=2 maps to "WAN".
        /// </summary>
        private static readonly string[] LevelStrs = new string[] { "OFF", "ERR", "WAN", "INF", "VEB" };
   
        private static TextWriterTraceListener _Listener;
        /// <summary>
        /// Threshold: any message whose level number is greater than this is dropped.
        /// </summary>
        private static int _Level;

        public static void Open(string logFile, int level)
        {
            _Listener = new TextWriterTraceListener(logFile);
            _Level = level;
            // Because the listener joins the global Trace.Listeners collection, other Trace output
            // in the process also lands in this file.
            Trace.Listeners.Add(_Listener);
            WriteHead();
        }

        public static void Open(string logFile)
        {
            // Verbose is the highest level, so every message passes the threshold.
            Open(logFile, (int)TraceLevel.Verbose);
        }

        public static void Open()
        {
            ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
            // The log file goes in the same directory as the current app domain's config file.
            configFile.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            Configuration cfg = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
            // If the section is absent, the as-cast yields null and reading section.LogName below
            // throws.
            LoggerSection section = cfg.GetSection(LoggerSection.SectionName) as LoggerSection;

            string logFile = Path.Combine(
                Path.GetDirectoryName(configFile.ExeConfigFilename), section.LogName);

            Open(logFile, section.Level);
        }

        public static void Close()
        {
            // The footer must be written before Close, after which the listener can no longer
            // write.
            WriteTail();
            _Listener.Close();
            Trace.Listeners.Remove(_Listener);
        }

        private static void WriteHead()
        {
            Process p = Process.GetCurrentProcess();
            _Listener.WriteLine("*============================================================");
            _Listener.WriteLine("Subject:   Northwind Log File");
            _Listener.WriteLine("BeginTime: " + DateTime.Now.ToString("yyyy/MM/dd,HH:mm:ss,fff"));
            _Listener.WriteLine("MainApp:   " + p.MainModule.FileName);
            _Listener.WriteLine("Version:   " + p.MainModule.FileVersionInfo.FileVersion);
            // Prints the same id twice, first as decimal and then as hex; for example, 1234
            // becomes "1234(0x04D2)".
            _Listener.WriteLine(String.Format("ProcessID: {0:D}(0x{0:X4})", p.Id));
            _Listener.WriteLine("=============================================================");
            _Listener.Flush();
        }

        private static void WriteTail()
        {
            _Listener.WriteLine("=============================================================");
            _Listener.WriteLine("EndTime:   " + DateTime.Now.ToString("yyyy/MM/dd,HH:mm:ss,fff"));
            _Listener.WriteLine("============================================================*");
            _Listener.Flush();
        }

        /// <summary>
        /// Frame 0 of the new stack trace is this method and frame 1 is its caller. Trimming a line
        /// such as "at Ns.Cls.Run(Int32 x)" and splitting on ' ' and '(' gives tokens[1] =
        /// "Ns.Cls.Run", and the method returns "Run". If the stack is too shallow it returns ""
        /// and leaves fullMethodName untouched.
        /// </summary>
        public static String GetInvokerMethodName(int index, ref String fullMethodName)
        {
            StackTrace st = new StackTrace();
            string stackInfo = st.ToString();

            string[] ss = stackInfo.Split('\n');
            if (ss.Length <= index)
                return "";

            string invokeInfo = ss[index].Trim();
            string[] tokens = invokeInfo.Split(' ', '(');
            if (tokens.Length <= 1)
                return "";

            fullMethodName = tokens[1];
            string[] voc = fullMethodName.Trim().Split('.');
            return voc[voc.Length - 1];
        }

        public static void UserDefinedMessage(string message, int level, string keyword, int stackIndex)
        {
            // With _Level at Info (3), a Verbose (4) message returns here, while an Error (1)
            // message is written.
            if (_Level < level)
                return;

            string fullMethodName = "";
            // The format produces lines like "[yy.MM.dd,HH:mm:ss,fff][ERR][Px04D2][Tx000A]
            // Run::message (*Ns.Cls.Run*)".
            string temp = String.Format("[{0}][{1}][Px{2}][Tx{3}] {4}::{5} (*{6}*)",
                            DateTime.Now.ToString("yy.MM.dd,HH:mm:ss,fff"),
                            keyword,
                            Process.GetCurrentProcess().Id.ToString("X4"),
                            System.Threading.Thread.CurrentThread.ManagedThreadId.ToString("X4"),
                            GetInvokerMethodName(stackIndex, ref fullMethodName),
                            message,
                            fullMethodName);

            _Listener.WriteLine(temp);
            // Flushing after every line makes each entry reach the file immediately.
            _Listener.Flush();
        }

        public static void UserDefinedMessage(string message, int level, string keyword)
        {
            // Index 3 skips this overload's own frame, so the method reported is the one that
            // called this overload.
            UserDefinedMessage(message, level, keyword, 3);
        }

        private static void MsgAll(string message, TraceLevel level)
        {
            // Index 4 skips MsgAll and the public Error, Warning, Info or Verbose wrapper, so the
            // user's calling method is reported.
            UserDefinedMessage(message, (int)level, LevelStrs[(int)level], 4);
        }

        private static void MsgAll(string format, object[] args, TraceLevel level)
        {
            // Formatting happens before the level check, so it runs even for dropped messages and
            // throws FormatException if the placeholders outnumber the args.
            UserDefinedMessage(String.Format(format, args), (int)level, LevelStrs[(int)level], 4);
        }

        public static void Error(string format, params object[] args)
        {
            MsgAll(format, args, TraceLevel.Error);
        }

        public static void Error(string message)
        {
            MsgAll(message, TraceLevel.Error);
        }

        public static void Error(Exception ex)
        {
            // The message and stack trace are joined with CRLF, so one entry spans several lines
            // in the file.
            MsgAll(ex.Message + "\r\n" + ex.StackTrace, TraceLevel.Error);
        }

        public static void Error(string message, Exception ex)
        {
            MsgAll(message + ":" + ex.Message + "\r\n" + ex.StackTrace, TraceLevel.Error);
        }

        public static void Warning(string format, params object[] args)
        {
            MsgAll(format, args, TraceLevel.Warning);
        }

        public static void Warning(string message)
        {
            MsgAll(message, TraceLevel.Warning);
        }

        public static void Info(string format, params object[] args)
        {
            MsgAll(format, args, TraceLevel.Info);
        }

        public static void Info(string message)
        {
            MsgAll(message, TraceLevel.Info);
        }

        public static void Verbose(string format, params object[] args)
        {
            MsgAll(format, args, TraceLevel.Verbose);
        }

        public static void Verbose(string message)
        {
            MsgAll(message, TraceLevel.Verbose);
        }
    }
}
