using System;
using System.IO;

namespace ixvevo.alberix.rsp.Logger
{
    public class Log
    {
        private string CM_HEADER = "$Header: 2008/02/01 $ RSPS logger" + System.Environment.NewLine;
        public const int LEVEL_FATAL = 1;
        public const int LEVEL_ERROR = 2;
        public const int LEVEL_WARN = 3;
        public const int LEVEL_INFO = 4;
        public const int LEVEL_DEBUG = 5;

        private const string LEVEL_FATAL_STR = "FATAL";
        private const string LEVEL_ERROR_STR = "ERROR";
        /// <summary>
        /// The trailing spaces pad every label to five characters so the message text lines up in
        /// the file.
        /// </summary>
        private const string LEVEL_WARN_STR = "WARN ";
        private const string LEVEL_INFO_STR = "INFO ";
        private const string LEVEL_DEBUG_STR = "DEBUG";
   
        /// <summary>
        /// This is the exclusive upper bound for MaxLogFileSize.
        /// </summary>
        private const int LOG_SIZE_MAX = 104857600; //bytes (100MB)
        private const int ROLLED_LOGS_MAX = 100;
        private const int MAX_SEMAPHORE_SNOOZE = 300; //seconds (5 Minutes)
        
        private string logFile;
        private int logLevel;
        private int maxLogFileSize;
        private int maxRolledLogs;

        private string logPath;
        private string logPrefix;
        private string logExtension;
        private string rollSemaphoreFile;

        public Log()
        {
            LogFile = "log.log";
            this.logLevel = LEVEL_DEBUG; //Setting to max will log everything
            this.maxLogFileSize = 1048576; //1MB
            this.maxRolledLogs = 10;
        }

        /// <summary>
        /// Size and roll count are stored directly, so the range checks in MaxLogFileSize and
        /// MaxRolledLogs do not apply here. LogLevel is still validated and throws outside 1 to 5.
        /// </summary>
        public Log(string filename, int level, int logSize, int logRolls)
        {
            LogFile = filename;
            LogLevel = level;
            this.maxLogFileSize = logSize;
            this.maxRolledLogs = logRolls;

        }
        public Log(string filename, int level)
        {
            LogFile = filename;
            LogLevel = level;
            this.maxLogFileSize = 1048576; //1MB
            this.maxRolledLogs = 10;
        }

        public Log(string filename)
        {
            LogFile = filename;
            this.logLevel = LEVEL_DEBUG; //Setting to max will log everything
            this.maxLogFileSize = 1048576; //1MB
            this.maxRolledLogs = 10;

        }

        public string LogFile
        {
            get
            {
                return logFile;
            }
            set
            {
                this.logFile = value;

                //Extract Path
                this.logPath = System.IO.Directory.GetParent(this.logFile) + @"\";
                if (!System.IO.Directory.Exists(logPath))
                {
                    // Folder creation happens when the file name is set, before any write, so the
                    // log folder exists by the first append.
                    mkFolder(this.logPath);
                }

                //Extract and Construct For Rolling
                this.logPrefix = Path.GetFileNameWithoutExtension(this.logFile);
                this.logExtension = Path.GetExtension(this.logFile);

                //Rolling Semaphore File
                this.rollSemaphoreFile = this.logPath + "ISEElogSemaphore";
            }
        }

        public int LogLevel
        {
            get
            {
                return logLevel;
            }
            set
            {
                //Validate
                if((value < LEVEL_FATAL) || (value > LEVEL_DEBUG))
                {
                    throw new System.NotImplementedException("Invalid Parameter recieved by put_logLevel.");
                }
                this.logLevel = value;
            }
        }

        public int MaxLogFileSize
        {
            get
            {
                return maxLogFileSize;
            }
            set
            {
                // The accepted range is 1 to LOG_SIZE_MAX - 1 bytes; LOG_SIZE_MAX itself is
                // rejected.
                if ((value <= 0) || (value >= LOG_SIZE_MAX))
                {
                    throw new System.NotImplementedException("Invalid Parameter received by put_maxLogFileSize.  Must be an int > 0 and < " + LOG_SIZE_MAX +"!");
                }
                else
                {
                    this.maxLogFileSize = value;
                }

            }
        }

        public int MaxRolledLogs
        {
            get
            {
                return maxRolledLogs;
            }
            set
            {
                // The accepted range is 1 to 99 backups, since ROLLED_LOGS_MAX itself is rejected.
                if ((value <= 0) || (value >= ROLLED_LOGS_MAX))
                {
                    throw new System.NotImplementedException("Invalid Parameter received by put_maxRolledLogs.  Must be an int > 0 and < " + ROLLED_LOGS_MAX + "!");
                }
                else
                {
                    this.maxRolledLogs = value;
                }
            }
        }

        public void fatal(string psMesg)
        {
            logMesg(LEVEL_FATAL, psMesg);
        }

        public void error(string psMesg) 
        {
            logMesg(LEVEL_ERROR, psMesg);
        }

        public void warn(string psMesg) 
        {
            logMesg(LEVEL_WARN, psMesg);
        }

        public void info(string psMesg) 
        {
            logMesg(LEVEL_INFO, psMesg);
        }

        public void debug(string psMesg) 
        {
            logMesg(LEVEL_DEBUG, psMesg);
        }

        public void logMesg(int Type, string psMesg)
        {
            // Every failure, including in writeLog, is swallowed, so logging never throws to the
            // caller.
            try
            {
                string sType;
                switch (Type)
                {
                    case LEVEL_FATAL: sType = LEVEL_FATAL_STR; break;
                    case LEVEL_ERROR: sType = LEVEL_ERROR_STR; break;
                    case LEVEL_WARN: sType = LEVEL_WARN_STR; break;
                    case LEVEL_INFO: sType = LEVEL_INFO_STR; break;
                    case LEVEL_DEBUG: sType = LEVEL_DEBUG_STR; break;
                    // An unknown level is labelled FATAL instead of being rejected.
                    default: sType = LEVEL_FATAL_STR; break;
                }

                // A lower number means a more severe level, so a message is written when its level
                // is at or below logLevel. The filter uses the raw Type, not sType: a Type below 1
                // is always written and labelled FATAL, and a Type above 5 is never written.
                if (Type <= this.logLevel)
                {
                    //
                    //  Get the time
                    //
                    DateTime time = System.DateTime.Now;
                    //
                    //  Build the log text string
                    // 
                    string logText = time + " [" + sType + "] " + psMesg;
                    //
                    //  Write To Log
                    //  
                    this.writeLog(logText);
                }
            }
            catch (Exception)   //Hide all issues for now
            { }
        }
        
        //
        //  Accepts a string and writes the string to a log file.
        //  Includes a mechanism to roll logs by taking the existing
        //  log and moving it to another file with a *.#
        //
        private void writeLog(string logText)
        {
            try
            {

                //
                //  Determine if we need to rollover the log file.
                //  Design decision.  The appending is a fairly 
                //  fast operation.  This getFileInfo operation
                //  requires looking at the disk and getting meta
                //  data on the file.  It is preferred that we take
                //  the current size on the disk (before appending 
                //  the log string) than reverse the order and output
                //  the log text and then test.
                //
                if (File.Exists(logFile))
                {
                    // Check Size first.  Should be faster to get 
                    // in go out with as little file-operations as possible
                    FileInfo fInfo = new FileInfo(logFile);
                    // The size is checked before appending, so the file can end up larger than
                    // maxLogFileSize by up to one message. Rolling happens on the next write after
                    // the limit is reached.
                    if (fInfo.Length >= this.maxLogFileSize)
                    {
                        rollLog();
                    }
                }

                // This is tested again after a possible roll. A successful roll moves the file
                // away, so the new file gets the header. If rollLog failed silently, the old file
                // is still here and keeps growing.
                if (!File.Exists(logFile))
                {
                    using (StreamWriter writer = File.AppendText(logFile))
                    {
                        // CM_HEADER already ends with a newline, so WriteLine leaves a blank line
                        // after it.
                        writer.WriteLine(this.CM_HEADER);
                        writer.WriteLine(logText);
                    }
                }
                else
                {
                    using (StreamWriter writer = File.AppendText(logFile))
                    {
                        writer.WriteLine(logText);
                    }
                }
            }
            catch (Exception) //Hide all issues for now
            { }
        }

        //
        //  Private utility to roll log files.
        //
        private void rollLog()
        {
            try
            {
                string rollFile;
                int iCntr = 0;

                //
                //  Roll through and clear everything off
                // 
                iCntr = this.maxRolledLogs + 1;
                // Backups are named prefix + number + extension in logPath; for example "app.log"
                // becomes "app1.log", "app2.log" and so on. Deletion starts just above the
                // retained range, so with maxRolledLogs = 10 it removes app11, app12 and onward.
                // It stops at the first missing number, so files past a gap stay.
                rollFile = this.logPath + this.logPrefix + iCntr + this.logExtension;
                while (File.Exists(rollFile))
                {
                    File.Delete(rollFile);
                    iCntr++;
                    rollFile = this.logPath + this.logPrefix + iCntr + this.logExtension;
                }

                //
                //  Roll the files...
                //  
                for (iCntr = this.maxRolledLogs; iCntr > 0; iCntr--)
                {
                    //
                    //  Construct filename
                    //
                    rollFile = this.logPath + this.logPrefix + iCntr + this.logExtension;
                    // The highest-numbered backup is dropped, not shifted, so at most
                    // maxRolledLogs backups remain after the original becomes number 1.
                    if (iCntr == this.maxRolledLogs)
                    {
                        //
                        //  Either this... while portion should destroy
                        //  all existing rolled logs or this here condition
                        //  will.  Preferable to use while condition in most
                        //  cases, but this is a fast operation and we've
                        //  already pulled the path and filename out. Inexpesive
                        //  operation though could use a reformation of the algo
                        //  to get this out of the for loop entirly and out of the
                        //  thread of execution.
                        //
                        if (File.Exists(rollFile))
                        {
                            File.Delete(rollFile);
                        }
                    }
                    else
                    {
                        if (File.Exists(rollFile))
                        {
                            File.Move(rollFile, this.logPath + this.logPrefix + (iCntr + 1) + this.logExtension);
                        }
                    }
                }

                //
                //  Roll the original
                //  
                File.Move(logFile, this.logPath + this.logPrefix + "1" + this.logExtension);
            }
            catch (Exception) //Hide all issues for now
            {}
        }


        //
        //  Private utility to create folders.
        //  Also, will crawl the directory to the root and create
        //  along the way.
        //
        //  Ensure the end of the path string has the included 
        //  "\" directory marker to complete the path, so as not
        //  to create the base folder of a path.  
        //
        //  Example: mkFolder("C:\Temp\DirektoryMahstah\");
        //      Vs.: mkFolder("C:\Temp\DirektoryMahstah" + "\");
        //
        private void mkFolder(string sPath)
        {
            try
            {
                if (!Directory.Exists(sPath))
                {
                    //Detect if this is a Valid Path or not
                    Path.GetDirectoryName(sPath);
                    // CreateDirectory creates every missing folder along the path, and it does
                    // nothing if the folder already exists.
                    Directory.CreateDirectory(sPath);
                }
            }
            catch (Exception) //Hide all issues for now
            { }
        }
    }

}
