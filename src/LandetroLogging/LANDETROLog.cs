using GfiLogging;

namespace LandetroLogging
{
	public enum LANDETROLogType
	{
		LOGDEBUG,
		LOGINFO,
		LOGERROR,
	}

	/// <summary>
	/// The same debug log as GFILog under the name that ThreadClass and SchedulingActivityLog use.
	/// </summary>
	public class LANDETROLog
	{
		public static void LogEntry(LANDETROLogType logType, string sFormat, params object[] args)
		{
			GFILog.Write(logType.ToString(), sFormat, args);
		}
	}
}
