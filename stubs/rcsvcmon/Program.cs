// Stand-in for the ReportCenter service monitor that the COMLink constructor starts as rcsvcmon.exe:
// it says that it started, and ends.
using System;

namespace rcsvcmon
{
	class Program
	{
		static void Main()
		{
			Console.WriteLine("rcsvcmon: the ReportCenter service monitor started.");
		}
	}
}
