// Stand-in for the report packs' licence key check, which is not part of COMLink. It refuses every
// pack: LicenseKeyStatus is always KeyStatus.Invalid, and no key or setting makes it pass.
namespace reporterCRMI
{
	public class LicenseKeyManager
	{
		public enum KeyStatus
		{
			Invalid,
			Expired,
			ValidKeyEval,
			ValidKeyFull,
		}

		public LicenseKeyManager(PluginConfig config, bool bFlag)
		{
		}

		public KeyStatus LicenseKeyStatus
		{
			get
			{
				return KeyStatus.Invalid;
			}
		}
	}
}
