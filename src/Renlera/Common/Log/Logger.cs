/*
 * Appends formatted log lines to one text file per system name and day, reopens the file when the
 * date changes, and flushes after every line.
 */
using System;
using System.IO;
using System.Text;

namespace Renlera.Common.Log {
	internal class Logger {
		private static string domainPath;
		private static string logPath;
		
		private static string sideFlag;

		private string sysName = string.Empty;
		private FileInfo fileInfo = null;
		private StreamWriter logStream = null;

		static Logger() {
			// Lines are marked S when a Web.config exists in the application base directory and C
			// otherwise.
			sideFlag = "S";

			domainPath = AppDomain.CurrentDomain.BaseDirectory;
			logPath = domainPath + "../log/";
			string cfgName = domainPath + "Web.config";
			if ( !File.Exists(cfgName) )
				sideFlag = "C";
		}

		public Logger( string SysName ) {
			sysName = SysName;
		}

		public void Log(string LogPrefix,string LogInfo) {
			try {
				lock( this ) {
					// The "u" pattern begins with yyyy-MM-dd, so its first ten characters name the
					// day's file.
					string date = DateTime.Now.ToString("u").Substring(0,10);
					string fileName = logPath + sysName + "/ULOG" + date + ".txt";

					if ( logStream == null ) {
						fileInfo = new FileInfo( fileName );
						// Open does not create folders, so the sysName folder under log must
						// already exist; otherwise the exception is swallowed, logStream stays
						// null, and the next call retries.
						logStream = new StreamWriter(fileInfo.Open( FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.GetEncoding("gb2312") );
					} else if ( !fileInfo.FullName.Equals( fileName ) ) {
						logStream.Close();
						fileInfo = new FileInfo( fileName );
						logStream = new StreamWriter(fileInfo.Open( FileMode.Append, FileAccess.Write, FileShare.ReadWrite ), Encoding.GetEncoding("gb2312") );
					}
					logStream.WriteLine(LogPrefix + "[" + sideFlag + "] " + LogInfo );
					logStream.Flush();
				}
			} catch {}
		}
	}
}
