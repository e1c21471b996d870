using System.IO;

namespace reporterCRMI
{
	/// <summary>
	/// Where an installed report pack keeps its Framework.xml and its report DLLs.
	/// </summary>
	public class PluginConfig
	{
		public readonly string PluginFolder;

		public readonly string PluginFramework;

		public PluginConfig(string sPackId)
		{
			PluginFolder = Config.GetReportPackPath(sPackId);
			PluginFramework = Path.Combine(PluginFolder, "Framework.xml");
		}
	}
}
