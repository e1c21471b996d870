using CommInterface;
using reporterCRMI;

namespace PropertiesInfo
{
	/// <summary>
	/// The plugin that holds a report pack's licence key manager.
	/// </summary>
	public class PropertiesInfoPlugin : IPlugin
	{
		public LicenseKeyManager KeyManager;

		public string PluginID { get; set; }

		public void Initialize()
		{
			KeyManager = new LicenseKeyManager(new PluginConfig(PluginID), false);
		}
	}
}
