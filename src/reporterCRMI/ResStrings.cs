using System;
using System.IO;
using System.Xml;

namespace reporterCRMI
{
	/// <summary>
	/// A module of the string table Strings.&lt;language&gt;.xml in the install folder.
	/// </summary>
	public class ResStrings
	{
		private XmlDocument m_xmlStrings = new XmlDocument();
		private XmlNode m_xmlModule;

		/// <param name="bEnglishFallback">when true, a language that has no table uses the English one</param>
		public ResStrings(bool bEnglishFallback, string sLanguage)
		{
			string sFile = Path.Combine(Config.InstallFolder, "Strings." + sLanguage + ".xml");
			if (bEnglishFallback && !File.Exists(sFile))
			{
				sFile = Path.Combine(Config.InstallFolder, "Strings.en.xml");
			}
			m_xmlStrings.Load(sFile);
		}

		public void SetModule(string sModule)
		{
			m_xmlModule = m_xmlStrings.SelectSingleNode("/Strings/Module[@name='" + sModule + "']");
		}

		public string GetFormatedString(string sId, string sArg)
		{
			return String.Format(m_xmlModule.SelectSingleNode("String[@id='" + sId + "']").InnerText, sArg);
		}
	}
}
