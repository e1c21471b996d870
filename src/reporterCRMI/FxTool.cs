using System.Xml;

namespace reporterCRMI
{
	/// <summary>
	/// A Tool element of a report pack's Framework.xml, with a cursor over its child tools.
	/// </summary>
	public class FxTool
	{
		private XmlElement m_xmlTool;
		private XmlNodeList m_lstChildTools;
		private int m_iChild;

		internal FxTool(XmlElement xmlTool)
		{
			m_xmlTool = xmlTool;
			m_lstChildTools = xmlTool.SelectNodes("Tool");
		}

		public int ChildToolsCount
		{
			get
			{
				return m_lstChildTools.Count;
			}
		}

		public string GetProperty(string sName)
		{
			return m_xmlTool.GetAttribute(sName);
		}

		/// <summary>
		/// This tool or the first of its descendants with that id, else null.
		/// </summary>
		public FxTool FindTool(string sId)
		{
			if (GetProperty("id") == sId)
			{
				return this;
			}
			foreach (XmlElement child in m_lstChildTools)
			{
				FxTool found = new FxTool(child).FindTool(sId);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public FxTool GetFirstChildTool()
		{
			m_iChild = 0;
			return GetChildTool();
		}

		public FxTool GetNextChildTool()
		{
			m_iChild++;
			return GetChildTool();
		}

		private FxTool GetChildTool()
		{
			return m_iChild < m_lstChildTools.Count ? new FxTool((XmlElement)m_lstChildTools[m_iChild]) : null;
		}
	}
}
