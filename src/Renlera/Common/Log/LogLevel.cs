/*
 * Severity levels, lowest first; LogMgr skips messages ranked below its threshold.
 */
namespace Renlera.Common.Log
{
	public enum LogLevel
	{
		All,
		Debug,
		Trace,
		Info,
		Warning,
		Error,
		Fatal,
		None
	}
}
