// The host's part: one pass of what the ReportCenter scheduler service does with the COMLink object.
using System;

namespace SchedulerHost
{
	class Program
	{
		static void Main()
		{
			// The service start
			COMLink.ICOMLink link = new COMLink.COMLink();

			for (string sId = link.MoveFirstScheduledScan(); sId != null; sId = link.MoveNextScheduledScan())
			{
				DateTime date = DateTime.FromOADate(link.GetDateValue("date"));
				string sEnabled = link.GetValue("enabled");
				Console.WriteLine("{0}  {1}  {2}  enabled={3}", sId, link.GetValue("name"), date, sEnabled);

				// Generate each enabled schedule whose date has come, while the walk stands on it
				if (sEnabled == "True" && date <= DateTime.Now)
				{
					link.SendMessage("GenerateReport", link.GetValue("applicationid"), link.GetValue("reportid"), sId);
				}
			}
		}
	}
}
