namespace CommInterface
{
	/// <summary>
	/// A plugin of a report pack.
	/// </summary>
	public interface IPlugin
	{
		string PluginID { get; set; }

		void Initialize();
	}
}
