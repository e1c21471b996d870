/*
 * Exercises the scheduler core through the ReportCenter service's calls: each test writes
 * ScheduledReports.xml from Report strings, builds COMLink objects over it, then checks the file
 * on disk, the registry and SchedulingActivity.log. xUnit builds a new instance per test, so the
 * constructor resets shared state and Dispose uninstalls the pack. Other tests cover how pack
 * licence refusal, rescheduling and running marks act on a schedule. The last two check the
 * activity log line format and the global mutex.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using reporterCRMI;
using Xunit;

namespace COMLink.Tests
{
	/// <summary>
	/// The jobs of COMLink as the ReportCenter service calls them, over the ScheduledReports.xml
	/// beside COMLink.dll and the report pack TestPack installed in the registry.
	/// </summary>
	public class COMLinkTests : IDisposable
	{
		/// <summary>
		/// Ends in a backslash so appending a pack id gives the ReportPacks\&lt;pack id&gt; key
		/// that Config reads.
		/// </summary>
		private const string PacksKey = Config.RegistryConfig + "\\ReportPacks\\";

		/// <summary>
		/// Fixed en-US culture with user overrides off, so dates are written and parsed with '.' as
		/// the decimal separator whatever the machine's settings.
		/// </summary>
		private static readonly CultureInfo us = new CultureInfo("en-US", false);

		/// <summary>
		/// Starts every test with no schedule file, an empty activity log, TestPack installed and
		/// no UpdateScheduled value, so a later 1 shows the test's own calls set it.
		/// </summary>
		public COMLinkTests()
		{
			File.Delete(Config.ScheduledReportsFile);
			File.Delete(Config.SchedulingActivityLogFile);
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PacksKey + "TestPack"))
			{
				// The temp folder serves as the pack folder, so PluginConfig looks for
				// Framework.xml there.
				key.SetValue("Path", Path.GetTempPath());
				key.SetValue("Language", "en");
			}
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Config.RegistryConfig))
			{
				key.DeleteValue("UpdateScheduled", false);
			}
		}

		public void Dispose()
		{
			// Passing false avoids an exception when the test has already deleted the key.
			Registry.LocalMachine.DeleteSubKeyTree(PacksKey + "TestPack", false);
		}

		private static void WriteSchedules(params string[] vsReports)
		{
			File.WriteAllText(Config.ScheduledReportsFile, "<ScheduledReports>" + String.Concat(vsReports) + "</ScheduledReports>");
		}

		/// <summary>
		/// Schedule("S1", "TestPack", 46000) gives a Report with id S1, name "Report S1", reportid
		/// R1, date 46000 and enabled True; sMore adds raw attributes before the closing tag.
		/// </summary>
		private static string Schedule(string sId, string sPack, double date, string sMore = "")
		{
			return String.Format(us, "<Report id=\"{0}\" name=\"Report {0}\" applicationid=\"{1}\" reportid=\"R1\" date=\"{2}\" enabled=\"True\" {3}/>", sId, sPack, date, sMore);
		}

		/// <summary>
		/// Reloads from disk, so assertions see only what COMLink saved.
		/// </summary>
		private static XmlElement[] ReadSchedules()
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(Config.ScheduledReportsFile);
			return xmlDoc.DocumentElement.SelectNodes("Report").Cast<XmlElement>().ToArray();
		}

		private static string[] ReadScheduleIds()
		{
			return ReadSchedules().Select(report => report.GetAttribute("id")).ToArray();
		}

		private static object UpdateScheduled()
		{
			// Null when the value is absent.
			return Registry.LocalMachine.OpenSubKey(Config.RegistryConfig).GetValue("UpdateScheduled");
		}

		[Fact]
		public void ServiceStartCreatesTheFileOrRemovesSchedulesOfUninstalledPacks()
		{
			// With no file present, the constructor must leave an empty schedule file; the second
			// construction drops S1 because GonePack has no registry key.
			new COMLink();
			Assert.Empty(ReadSchedules());

			WriteSchedules(Schedule("S1", "GonePack", 46000), Schedule("S2", "TestPack", 46000), Schedule("S3", "TestPack", 46000));
			new COMLink();
			Assert.Equal(new[] { "S2", "S3" }, ReadScheduleIds());
		}

		[Fact]
		public void WalkReturnsEachScheduleIdInFileOrderThenNull()
		{
			WriteSchedules(Schedule("S1", "TestPack", 46000), Schedule("S2", "TestPack", 46000));
			ICOMLink link = new COMLink();

			Assert.Equal("S1", link.MoveFirstScheduledScan());
			Assert.Equal("S2", link.MoveNextScheduledScan());
			Assert.Null(link.MoveNextScheduledScan());
		}

		[Fact]
		public void ValuesAreReadAndDatesAreZeroWhenMissingOrNotANumber()
		{
			// 46369.375 is an OLE Automation date whose .375 day is 09:00.
			WriteSchedules(Schedule("S1", "TestPack", 46369.375));
			ICOMLink link = new COMLink();
			link.MoveFirstScheduledScan();

			Assert.Equal("Report S1", link.GetValue("name"));
			Assert.Equal(46369.375, link.GetDateValue("date"));
			// A missing attribute and a non-numeric one both read back as 0.
			Assert.Equal(0, link.GetDateValue("lastgenerated"));
			Assert.Equal(0, link.GetDateValue("name"));
		}

		[Fact]
		public void ChangedDateIsSavedAndReloadSeesAnEditOfTheFile()
		{
			WriteSchedules(Schedule("S1", "TestPack", 46000));
			ICOMLink link = new COMLink();
			link.MoveFirstScheduledScan();

			link.SetDateValue("date", 46001.25);
			link.SaveSettings();
			Assert.Equal("46001.25", ReadSchedules()[0].GetAttribute("date"));

			WriteSchedules(Schedule("S1", "TestPack", 46002.5));
			// The edit made behind the object's back must be seen only after Reload.
			link.Reload();
			Assert.Equal(46002.5, link.GetDateValue("date"));
		}

		[Fact]
		public void RemoveReportAndUpdateUIMessages()
		{
			WriteSchedules(Schedule("S1", "TestPack", 46000), Schedule("S2", "TestPack", 46000));
			ICOMLink link = new COMLink();
			link.MoveFirstScheduledScan();

			link.SendMessage("RemoveReport", null, null, "S2");
			Assert.Equal(new[] { "S1" }, ReadScheduleIds());

			link.SendMessage("UpdateUI", null, null, null);
			Assert.Equal(1, UpdateScheduled());
		}

		[Fact]
		public void GenerateReportOfARefusedPackDisablesAndReschedulesIt()
		{
			double date = DateTime.Now.AddDays(10).ToOADate();
			// Date ten days ahead; the refused pack must keep lastgenerated at 100 and have its
			// date moved 14 days from the stored date, not from now.
			WriteSchedules(Schedule("S1", "TestPack", date, "lastgenerated=\"100\" every=\"1\" cuantum=\"2\" unit=\"3\""));
			COMLink link = new COMLink();
			link.MoveFirstScheduledScan();

			link.SendMessage("GenerateReport", "TestPack", "R1", "S1");

			XmlElement report = ReadSchedules()[0];
			Assert.Equal("False", report.GetAttribute("enabled"));
			Assert.Equal(DateTime.FromOADate(date).AddDays(14), DateTime.FromOADate(Double.Parse(report.GetAttribute("date"), us)), TimeSpan.FromSeconds(1));
			Assert.Equal("100", report.GetAttribute("lastgenerated"));
			Assert.False(link.IsScheduledReportRunning("S1"));

			ResStrings res = new ResStrings(true, "en");
			res.SetModule("SchedulingActivityLog");
			string[] vsLines = File.ReadAllLines(Config.SchedulingActivityLogFile);
			// Skip(3) drops the sequence, pack and date fields, leaving type|description; expected
			// text comes from the string table, so wording changes don't break the test.
			Assert.Equal(new[] { "info|" + res.GetFormatedString("IDS_StartGenerate", "\"Report S1\""),
				"warning|" + res.GetFormatedString("IDS_InvalidKey", "\"Report S1\""),
				"warning|" + res.GetFormatedString("IDS_DisablingScheduled", "\"Report S1\"") },
				vsLines.Select(sLine => String.Join("|", sLine.Split('|').Skip(3))));
		}

		[Fact]
		public void GenerateReportReschedulesAPastDateFromNow()
		{
			// Date 40000 lies in the past, so the next date is expected one day from now, within
			// five seconds.
			WriteSchedules(Schedule("S1", "TestPack", 40000, "every=\"1\" cuantum=\"1\" unit=\"2\""));
			ICOMLink link = new COMLink();
			link.MoveFirstScheduledScan();

			link.SendMessage("GenerateReport", "TestPack", "R1", "S1");

			DateTime next = DateTime.FromOADate(Double.Parse(ReadSchedules()[0].GetAttribute("date"), us));
			Assert.Equal(DateTime.Now.AddDays(1), next, TimeSpan.FromSeconds(5));
		}

		[Fact]
		public void GenerateReportRemovesTheScheduleOfAPackUninstalledSinceStart()
		{
			WriteSchedules(Schedule("S1", "TestPack", 46000), Schedule("S2", "TestPack", 46000));
			ICOMLink link = new COMLink();
			link.MoveFirstScheduledScan();
			// Uninstalled after construction, so start-up pruning kept S1 and GenerateReport must
			// remove it.
			Registry.LocalMachine.DeleteSubKeyTree(PacksKey + "TestPack");

			link.SendMessage("GenerateReport", "TestPack", "R1", "S1");

			Assert.Equal(new[] { "S2" }, ReadScheduleIds());
			Assert.Equal(1, UpdateScheduled());
		}

		[Fact]
		public void RunningScheduleIsNotGeneratedAgainAndStaysMarkedRunning()
		{
			WriteSchedules(Schedule("S1", "TestPack", 46000));
			COMLink link = new COMLink();
			link.MoveFirstScheduledScan();
			// A schedule marked running is skipped: enabled stays True instead of being disabled
			// by the refused key.
			link.AddRunningScheduledReport("S1");

			link.SendMessage("GenerateReport", "TestPack", "R1", "S1");
			Assert.Equal("True", ReadSchedules()[0].GetAttribute("enabled"));

			ScheduleSettings settings = new Framework(Config.ScheduledReportsFile).ScheduleReports;
			settings.MoveFirstReport();
			// Running ThreadClass directly must not clear the running mark or disable the
			// schedule.
			new ThreadClass("TestPack", "R1", "S1", settings, link).DoThread();
			Assert.True(link.IsScheduledReportRunning("S1"));
			Assert.Equal("True", ReadSchedules()[0].GetAttribute("enabled"));
		}

		[Fact]
		public void ActivityLogLinesFromBothWriteLogFormsAndFromPluginMessages()
		{
			SchedulingActivityLog log = new SchedulingActivityLog();
			ThreadClass thread = new ThreadClass(null, null, null, null, null);
			thread.SetSchedulingActivityLog(log);

			log.WriteLog(SchedulingActivityLog.LogType.Warning, "P", "d1");
			log.WriteLog("info", "D0", "P", "d2");
			// Items split on '+': "bad" has no '?' and the final empty item write nothing, and
			// "late " is logged as "late", so only two lines result.
			thread.ProcessActivitySchedulingMessages("D1?info?ok+bad+D2?error?late +", "P");

			string[] vsLines = File.ReadAllLines(Config.SchedulingActivityLogFile);
			// Without a date argument the enum form writes a numeric date; every line starts with
			// an eight-digit sequence number.
			Assert.Matches(@"^00000000\|P\|\d+\|warning\|d1$", vsLines[0]);
			Assert.Equal(new[] { "00000001|P|D0|info|d2", "00000002|P|D1|info|ok", "00000003|P|D2|error|late" }, vsLines.Skip(1));
		}

		[Fact]
		public void GlobalMutexIsHeldByOneThreadWhichCanTakeItAgain()
		{
			string sName = new FrameworkSettings("GlobalMutex").GetValue(0);
			MutexClass held = new MutexClass();
			Assert.Equal(1, held.createMutex(false, sName));
			// A zero timeout returns at once, so true means the mutex was free.
			Assert.True(held.waitMutex(0, false));

			MutexClass again = new MutexClass();
			again.createMutex(false, sName);
			// The same thread can take the mutex again; releasing this second hold leaves held
			// still owning it.
			Assert.True(again.waitMutex(0, false));
			again.releaseMutex();

			bool bOtherThreadGotIt = true;
			Thread other = new Thread(() =>
			{
				MutexClass mutex = new MutexClass();
				mutex.createMutex(false, sName);
				// Another thread waits 100 ms and must fail while held owns the mutex.
				bOtherThreadGotIt = mutex.waitMutex(100, false);
			});
			other.Start();
			other.Join();
			// Released only after Join, so the other thread's wait ran while the mutex was held.
			held.releaseMutex();
			Assert.False(bOtherThreadGotIt);
		}
	}
}
