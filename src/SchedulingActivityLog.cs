/*
 * Appends pipe-separated lines to the activity log file named in the config, and the constructor
 * creates that file empty if it is missing. Each write opens the file for append under a lock on
 * the instance, writes hex counter, product id, time, type and description, then advances the
 * counter. Errors are sent to the error log, not rethrown.
 */
using System;
using System.IO;
using System.Text;
using LandetroLogging;

namespace COMLink
{
	public class SchedulingActivityLog
	{
		/// <summary>
		/// Starts at zero for each instance and is printed as eight uppercase hex digits. It
		/// advances only after a write succeeds, so a failed write reuses the number.
		/// </summary>
		private int m_iLineNumber;

		private string m_sLogFile = reporterCRMI.Config.SchedulingActivityLogFile;

		public enum LogType
		{
			Info = 0,
			Warning = 1,
			Error = 2,
		}

		public SchedulingActivityLog()
		{
			try
			{
				if (!File.Exists(m_sLogFile))
				{
					File.Create(m_sLogFile).Close();
				}
			}
			catch (Exception e)
			{
				LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, e.Message);
			}
		}

		public void WriteLog(LogType logType, string sProductId, string sDescription)
		{
			try
			{
				lock(this)
				{
					Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
					// The using block closes the file also when the write fails.
					using (StreamWriter objStreamWriter = new StreamWriter(m_sLogFile, true, enc))
					{
						string sLineNumber = String.Format("{0:X8}", m_iLineNumber);
						string sLogType = GetLogTypeString(logType);
						// Seconds since the Unix epoch in UTC. The cast to int drops the fraction.
						TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1);
						int seconds = (int)ts.TotalSeconds;

						objStreamWriter.WriteLine(String.Format("{0}|{1}|{2}|{3}|{4}", sLineNumber, sProductId, seconds, sLogType, sDescription));
						objStreamWriter.Flush();
						objStreamWriter.Close();

						m_iLineNumber++;
					}
				}
			}
			catch (Exception e)
			{
				LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, e.Message);
			}
		}

		/// <summary>
		/// Takes the date and type as text that is already formatted, and writes them unchanged in
		/// the same column order.
		/// </summary>
		public void WriteLog(string sLogType, string sDate, string sProductId, string sDescription)
		{
			try
			{
				lock(this)
				{
					Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
					using (StreamWriter objStreamWriter = new StreamWriter(m_sLogFile, true, enc))
					{
						string sLineNumber = String.Format("{0:X8}", m_iLineNumber);

						objStreamWriter.WriteLine(String.Format("{0}|{1}|{2}|{3}|{4}", sLineNumber, sProductId, sDate, sLogType, sDescription));
						objStreamWriter.Flush();
						objStreamWriter.Close();

						m_iLineNumber++;
					}
				}
			}
			catch (Exception e)
			{
				LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, e.Message);
			}
		}

		private string GetLogTypeString(LogType logType)
		{
			string sLogTypeString;
			try
			{
				switch (logType)
				{
					case LogType.Info:
						sLogTypeString = "info";
						break;
					case LogType.Warning:
						sLogTypeString = "warning";
						break;
					case LogType.Error:
						sLogTypeString = "error";
						break;
					// Values outside the enum, such as a cast integer, are logged as "error".
					default:
						sLogTypeString = "error";
						break;
				}
			}
			catch (Exception e)
			{
				LANDETROLog.LogEntry(LANDETROLogType.LOGERROR, e.Message);
				sLogTypeString = "";
			}

			return sLogTypeString;
		}
	}
}
