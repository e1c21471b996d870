using System;
using System.IO;
using Microsoft.Win32;

namespace reporterCRMI
{
	/// <summary>
	/// Where the scheduler's files are, and which report packs are installed. The install folder is
	/// the folder of COMLink.dll; a report pack is installed when the key ReportPacks\&lt;pack id&gt;
	/// exists under the product's key in HKEY_LOCAL_MACHINE.
	/// </summary>
	public class Config
	{
		public const string RegistryConfig = "SOFTWARE\\Fabrikam\\ReportCenter";

		private const string m_sReportPacksKey = RegistryConfig + "\\ReportPacks";

		internal static readonly string InstallFolder = Path.GetDirectoryName(typeof(Config).Assembly.Location);

		public static readonly string ScheduledReportsFile = Path.Combine(InstallFolder, "ScheduledReports.xml");

		public static readonly string SchedulingActivityLogFile = Path.Combine(InstallFolder, "SchedulingActivity.log");

		/// <summary>
		/// The ids of the installed report packs, or null when there are none. Opening the key with
		/// CreateSubKey makes the product's key exist from then on.
		/// </summary>
		public static string[] ReportPackIds
		{
			get
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(m_sReportPacksKey))
				{
					string[] vsIds = key.GetSubKeyNames();
					return vsIds.Length == 0 ? null : vsIds;
				}
			}
		}

		/// <summary>
		/// The report pack's folder, or "" when the pack is not installed.
		/// </summary>
		public static string GetReportPackPath(string sPackId)
		{
			return GetReportPackValue(sPackId, "Path", "");
		}

		public static string GetReportPackLanguage(string sPackId)
		{
			return GetReportPackValue(sPackId, "Language", "en");
		}

		public static bool IsSupportedRuntimeInstalled()
		{
			return Environment.Version.Major >= 2;
		}

		private static string GetReportPackValue(string sPackId, string sName, string sDefault)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(m_sReportPacksKey + "\\" + sPackId))
			{
				return key == null ? sDefault : (string)key.GetValue(sName, sDefault);
			}
		}
	}
}
