using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace reporterCRMI
{
	/// <summary>
	/// A cursor over the Report elements of the scheduled reports file. Every property of a
	/// schedule is an attribute of its Report element; a missing one reads as "".
	/// </summary>
	public class ScheduleSettings
	{
		private XmlDocument m_xmlDoc;
		private List<XmlElement> m_lstReports = new List<XmlElement>();
		private int m_iCurrent;

		internal ScheduleSettings(XmlDocument xmlDoc)
		{
			m_xmlDoc = xmlDoc;
			foreach (XmlElement report in xmlDoc.DocumentElement.SelectNodes("Report"))
			{
				m_lstReports.Add(report);
			}
		}

		public bool MoveFirstReport()
		{
			m_iCurrent = 0;
			return GetCurrentReport();
		}

		public bool MoveNextReport()
		{
			m_iCurrent++;
			return GetCurrentReport();
		}

		/// <summary>
		/// True while the cursor stands on a report.
		/// </summary>
		public bool GetCurrentReport()
		{
			return m_iCurrent < m_lstReports.Count;
		}

		public void MoveToReport(string sId)
		{
			m_iCurrent = IndexOf(sId);
		}

		public string GetProperty(string sName)
		{
			return m_lstReports[m_iCurrent].GetAttribute(sName);
		}

		public void SetProperty(string sName, string sValue)
		{
			m_lstReports[m_iCurrent].SetAttribute(sName, sValue);
		}

		/// <summary>
		/// Removes the report with that id; the cursor moves to the report after it.
		/// </summary>
		public void RemoveReport(string sId)
		{
			int i = IndexOf(sId);
			if (i < m_lstReports.Count)
			{
				m_xmlDoc.DocumentElement.RemoveChild(m_lstReports[i]);
				m_lstReports.RemoveAt(i);
				m_iCurrent = i;
			}
		}

		public void SaveConfigFile(string sFile)
		{
			m_xmlDoc.Save(sFile);
		}

		public static void CreateScheduledReportsFile()
		{
			File.WriteAllText(Config.ScheduledReportsFile, "<ScheduledReports />");
		}

		private int IndexOf(string sId)
		{
			int i = 0;
			while (i < m_lstReports.Count && m_lstReports[i].GetAttribute("id") != sId)
			{
				i++;
			}
			return i;
		}
	}
}
