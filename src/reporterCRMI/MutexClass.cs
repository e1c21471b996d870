using System.Threading;

namespace reporterCRMI
{
	/// <summary>
	/// A named mutex: every MutexClass of the same name shares one lock, which the thread that
	/// holds it may take again.
	/// </summary>
	public class MutexClass
	{
		private Mutex m_mutex;

		/// <summary>
		/// Creates or opens the named mutex and returns 1.
		/// </summary>
		public int createMutex(bool bInitiallyOwned, string sName)
		{
			m_mutex = new Mutex(bInitiallyOwned, sName);
			return 1;
		}

		public bool waitMutex(int iMilliseconds, bool bExitContext)
		{
			return m_mutex.WaitOne(iMilliseconds, bExitContext);
		}

		public void releaseMutex()
		{
			m_mutex.ReleaseMutex();
			m_mutex.Close();
		}
	}
}
