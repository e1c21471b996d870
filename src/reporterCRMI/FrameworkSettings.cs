using System.IO;
using System.Xml;

namespace reporterCRMI
{
	/// <summary>
	/// One section of FrameworkSettings.xml in the install folder: a list of Value elements.
	/// </summary>
	public class FrameworkSettings
	{
		private XmlNodeList m_lstValues;

		public FrameworkSettings(string sSection)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(Path.Combine(Config.InstallFolder, "FrameworkSettings.xml"));
			m_lstValues = xmlDoc.DocumentElement[sSection].SelectNodes("Value");
		}

		public string GetValue(int iIndex)
		{
			return m_lstValues[iIndex].InnerText;
		}
	}
}
