using System;
using System.IO;

namespace GfiLogging
{
	public enum GFILogType
	{
		FullDetails,
		Warning,
		Error,
	}

	/// <summary>
	/// The debug log: appends a timestamped line with its type to ReportCenter.log in the install
	/// folder. LANDETROLog hands its entries on to it.
	/// </summary>
	public class GFILog
	{
		private static readonly string m_sLogFile = Path.Combine(reporterCRMI.Config.InstallFolder, "ReportCenter.log");

		private static readonly object m_lock = new object();

		public static void LogEntry(GFILogType logType, string sFormat, params object[] args)
		{
			Write(logType.ToString(), sFormat, args);
		}

		internal static void Write(string sLogType, string sFormat, object[] args)
		{
			// A message without arguments is written as it is, so braces in it need no escaping.
			string sMessage = args.Length == 0 ? sFormat : String.Format(sFormat, args);
			lock (m_lock)
			{
				File.AppendAllText(m_sLogFile, String.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, sLogType, sMessage, Environment.NewLine));
			}
		}
	}
}
