using System;
using System.Collections;

/// <summary>
/// Asks the cloud data service for the rows of a class, all of them or those whose fields equal
/// the given values.
/// </summary>
public class ZParseQuery
{
	private string m_sClass;
	private Hashtable m_Where = new Hashtable();

	public ZParseQuery(string sClass)
	{
		m_sClass = sClass;
	}

	public ZParseQuery WhereEqualTo(string sField, object oValue)
	{
		m_Where[sField] = oValue;
		return this;
	}

	public ZParseOperation RunAsync()
	{
		string sPath = "classes/" + m_sClass;
		if (m_Where.Count > 0)
			sPath += "?where=" + Uri.EscapeDataString(ZMiniJSON.Encode(m_Where));
		return ZParse.Send("GET", sPath, null);
	}
}
