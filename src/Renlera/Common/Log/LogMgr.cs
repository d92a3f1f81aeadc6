/*
 * Static logging front end: each public Write method tags a message with a severity and the
 * caller's assembly. WriteLog drops the message if its severity is below the shared LogLevel
 * threshold, builds a fixed-width prefix of time, system name, caller and level, and hands both to
 * the Logger for that system name. Loggers are created on first use and cached by lowercase system
 * name, so every writer under one name shares a single Logger. The obsolete overloads take the
 * assembly explicitly, and the two-argument ones among them derive the system name from the
 * assembly's name.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;

namespace Renlera.Common.Log
{
	public class LogMgr
	{
		/// <summary>
		/// Private so the class is used only through its static members.
		/// </summary>
		private LogMgr()	{}

		/// <summary>
		/// Threshold shared by all calls; All, the lowest level, lets everything through, and None
		/// suppresses every write because no method logs at None.
		/// </summary>
		private static LogLevel logLevel = LogLevel.All;
		/// <summary>
		/// Maps a lowercase system name to its Logger, and also serves as the lock guarding lookups
		/// and inserts.
		/// </summary>
		private static Hashtable LoggerList = new Hashtable();

		public static LogLevel LogLevel 
		{
			get { return logLevel; }
			set { logLevel = value; }
		}

		/// <summary>
		/// Returns the cached Logger for the lowercased name, creating and caching it under the
		/// lock on first use. If construction throws, null is returned and nothing is cached, so
		/// the next call tries again. A null sysName throws at ToLower, which the caller's try
		/// swallows.
		/// </summary>
		private static Logger GetLogger( string sysName )
		{
			Logger logger;

			lock ( LoggerList)
			{
				if(!LoggerList.Contains(sysName.ToLower()))
				{
					try
					{
						logger = new Logger( sysName.ToLower() );
						LoggerList.Add( sysName.ToLower(), logger);
					}
					catch
					{
						logger = null;
					}
				}
				else
				{
					logger = (Logger)LoggerList[sysName.ToLower()];
				}
			}
			return logger;
		}

		/// <summary>
		/// Takes the leading word of a name by scanning from index 1 for the first uppercase letter
		/// followed by a lowercase one. If that letter sits at index 3 to 5, everything before it
		/// is returned; otherwise the result is "Pub". For example, "AbcDef, Version=..." finds 'D'
		/// at 3 and gives "Abc", "MyLib" finds 'L' at 2 and gives "Pub", and a name with no such
		/// pair keeps pos 0 and gives "Pub".
		/// </summary>
		private static string GetSysName(string call)
		{
			int i;
			int pos = 0;
			
			// Stops one short of the end so that index i + 1 is always in range.
			for(i=1;i<call.Length -1;i++)
				if (Char.IsUpper(call,i) && Char.IsLower(call,i + 1))
				{
					pos = i;
					break;
				}

			if(pos >= 3 && pos <= 5) 
				return call.Substring(0,pos);
			else
				return "Pub";
		}

		[Obsolete("Please use the interface [private static void WriteLog(LogLevel Level, string SysName,string Msg,string Call)] to output your log")]
		private static void WriteLog( LogLevel Level ,string Msg ,string Call )
		{
			// Enum order is severity order, so any level below the threshold is filtered out here
			// before any work is done.
			if ( Level < logLevel )
				return;
			try
			{
				string SysName = GetSysName(Call);

				Logger logger = GetLogger(SysName);
				if(logger == null)
					return;

				DateTime dt = DateTime.Now;
				// An assembly FullName has the form "Name, Version=..., ...", so this keeps only
				// the simple name. A string with no comma makes Substring throw, which the catch
				// swallows, and nothing is logged.
				Call = Call.Substring(0 , Call.IndexOf(","));

				StringBuilder LogPrefix = new StringBuilder(1024);
				// Fixed widths keep the columns aligned: a 19-character timestamp, milliseconds
				// zero-padded to three digits (7 becomes 007), then system name, caller and
				// upper-case level left-aligned in 8, 20 and 7 characters. Longer values are not
				// cut.
				LogPrefix.AppendFormat("[{0,-19}.{1,-3:D3}][{2,-8}][{3,-20}][{4,-7}]",
					    dt.ToString("yyyy-MM-dd HH:mm:ss"), dt.Millisecond,
						SysName, 
						Call,
						Level.ToString().ToUpper());

				logger.Log(LogPrefix.ToString(),Msg);
			}
			catch { }
		}

		/// <summary>
		/// Same steps as the overload above, but the system name is supplied rather than derived
		/// from Call; the Logger lookup still ignores case.
		/// </summary>
		private static void WriteLog( LogLevel Level , string SysName , string Msg , string Call )
		{
			if ( Level < logLevel )
				return;
			try
			{
				Logger logger = GetLogger(SysName);
				if(logger == null)
					return;

				DateTime dt = DateTime.Now;
				Call = Call.Substring(0 , Call.IndexOf(","));

				StringBuilder LogPrefix = new StringBuilder(1024);
				LogPrefix.AppendFormat("[{0,-19}.{1,-3:D3}][{2,-8}][{3,-20}][{4,-7}]",
					dt.ToString("yyyy-MM-dd HH:mm:ss"), dt.Millisecond,
					SysName, 
					Call,
					Level.ToString().ToUpper());

				logger.Log(LogPrefix.ToString(),Msg);
			}
			catch { }
		}

		public static void WriteFatal( string SysName , string Msg )
		{
			// GetCallingAssembly here yields the assembly whose code called this method, which
			// fills the caller column; the five shorthand methods below do the same at their own
			// levels.
			WriteLog( Renlera.Common.Log.LogLevel.Fatal , SysName , Msg ,Assembly.GetCallingAssembly().FullName);
		}
		public static void WriteError( string SysName , string Msg )
		{
			WriteLog( Renlera.Common.Log.LogLevel.Error , SysName , Msg  ,Assembly.GetCallingAssembly().FullName);
		}
		public static void WriteWarning( string SysName , string Msg )
		{
			WriteLog( Renlera.Common.Log.LogLevel.Warning , SysName , Msg  ,Assembly.GetCallingAssembly().FullName);
		}
		public static void WriteInfo( string SysName , string Msg )
		{
			WriteLog( Renlera.Common.Log.LogLevel.Info , SysName , Msg  ,Assembly.GetCallingAssembly().FullName);
		}
		public static void WriteTrace( string SysName , string Msg )
		{
			WriteLog( Renlera.Common.Log.LogLevel.Trace , SysName , Msg  ,Assembly.GetCallingAssembly().FullName);
		}
		public static void WriteDebug( string SysName , string Msg )
		{
			WriteLog( Renlera.Common.Log.LogLevel.Debug , SysName , Msg  ,Assembly.GetCallingAssembly().FullName);
		}


		[Obsolete("Please use the interface [public static void WriteFatal(string SysName,string Msg)] to output your log")]
		public static void WriteFatal( string Msg , Assembly Call )
		{
			// Call must not be null: FullName is read here, outside WriteLog's try, so a null
			// throws to the caller.
			WriteLog( Renlera.Common.Log.LogLevel.Fatal , Msg  ,Call.FullName);
		}
		[Obsolete("Please use the interface [public static void WriteError(string SysName,string Msg)] to output your log")]
		public static void WriteError(  string Msg  , Assembly Call)
		{
			WriteLog( Renlera.Common.Log.LogLevel.Error , Msg ,Call.FullName);
		}
		[Obsolete("Please use the interface [public static void WriteWarning(string SysName,string Msg)] to output your log")]
		public static void WriteWarning(  string Msg , Assembly Call )
		{
			WriteLog( Renlera.Common.Log.LogLevel.Warning , Msg  ,Call.FullName);
		}
		[Obsolete("Please use the interface [public static void WriteInfo(string SysName,string Msg)] to output your log")]
		public static void WriteInfo( string Msg ,Assembly Call )
		{
			WriteLog( Renlera.Common.Log.LogLevel.Info , Msg  ,Call.FullName);
		}
		[Obsolete("Please use the interface [public static void WriteTrace(string SysName,string Msg)] to output your log")]
		public static void WriteTrace( string Msg , Assembly Call )
		{
			WriteLog( Renlera.Common.Log.LogLevel.Trace , Msg  ,Call.FullName);
		}
		[Obsolete("Please use the interface [public static void WriteDebug(string SysName,string Msg)] to output your log")]
		public static void WriteDebug(  string Msg , Assembly Call )
		{
			WriteLog( Renlera.Common.Log.LogLevel.Debug , Msg  ,Call.FullName);
		}


		[Obsolete("Please use the interface [public static void WriteFatal(string SysName,string Msg)] to output your log")]
		public static void WriteFatal( string SysName, string Msg , Assembly Call )
		{
			// Unlike the overloads above, these take the system name directly instead of deriving
			// it from the assembly name.
			WriteLog( Renlera.Common.Log.LogLevel.Fatal  , SysName ,Msg  ,Call.FullName);
		}
		[Obsolete("Please use the interface [public static void WriteError(string SysName,string Msg)] to output your log")]
		public static void WriteError( string SysName, string Msg  , Assembly Call)
		{
			WriteLog( Renlera.Common.Log.LogLevel.Error , SysName , Msg ,Call.FullName);
		}
		[Obsolete("Please use the interface [public static void WriteWarning(string SysName,string Msg)] to output your log")]
		public static void WriteWarning( string SysName , string Msg , Assembly Call )
		{
			WriteLog( Renlera.Common.Log.LogLevel.Warning , SysName , Msg  ,Call.FullName);
		}
		[Obsolete("Please use the interface [public static void WriteInfo(string SysName,string Msg)] to output your log")]
		public static void WriteInfo( string SysName , string Msg ,Assembly Call )
		{
			WriteLog( Renlera.Common.Log.LogLevel.Info , SysName , Msg  ,Call.FullName);
		}
		[Obsolete("Please use the interface [public static void WriteTrace(string SysName,string Msg)] to output your log")]
		public static void WriteTrace( string SysName ,  string Msg , Assembly Call )
		{
			WriteLog( Renlera.Common.Log.LogLevel.Trace ,SysName , Msg  ,Call.FullName);
		}
		[Obsolete("Please use the interface [public static void WriteDebug(string SysName,string Msg)] to output your log")]
		public static void WriteDebug(  string SysName , string Msg , Assembly Call )
		{
			WriteLog( Renlera.Common.Log.LogLevel.Debug , SysName , Msg  ,Call.FullName);
		}

	}
}
