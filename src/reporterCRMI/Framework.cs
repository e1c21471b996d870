using System;
using System.Xml;

namespace reporterCRMI
{
	/// <summary>
	/// Reads one of the framework's XML files: the scheduled reports file, or a report pack's
	/// Framework.xml with its tree of tools.
	/// </summary>
	public class Framework
	{
		private string m_sXMLFileName;

		public Framework()
		{
		}

		public Framework(string sXMLFileName)
		{
			m_sXMLFileName = sXMLFileName;
		}

		public void SetXMLFileName(string sXMLFileName)
		{
			m_sXMLFileName = sXMLFileName;
		}

		/// <summary>
		/// The scheduled reports of the file, or null when the file cannot be read.
		/// </summary>
		public ScheduleSettings ScheduleReports
		{
			get
			{
				try
				{
					return new ScheduleSettings(Load());
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The top Tool of the file: the report pack's own tool.
		/// </summary>
		public FxTool MainPlugin
		{
			get
			{
				return new FxTool((XmlElement)Load().SelectSingleNode("//Tool"));
			}
		}

		private XmlDocument Load()
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(m_sXMLFileName);
			return xmlDoc;
		}
	}
}
