using CommInterface;

namespace AppPlugin
{
	/// <summary>
	/// The base of a report pack's report plugin, which ThreadClass loads from the pack's report DLL
	/// and asks to generate a scheduled report.
	/// </summary>
	public abstract class AppPlugIn : IPlugin
	{
		public string m_sDataFile;

		public string m_sConfigFile;

		public string m_strItemId;

		/// <summary>
		/// What the last request did, as "date?type?description" items joined by '+'.
		/// </summary>
		public string SchedulingActivityMessages;

		public string PluginID { get; set; }

		public abstract void Initialize();

		public abstract int OnRequest(object sender, string sRequest, object[] pars);
	}
}
