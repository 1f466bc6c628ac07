using System.Collections.Generic;

/// <summary>
/// Ordered name/value pairs for an analytics event; Add chains.
/// </summary>
public class SOList : List<KeyValuePair<string, object>>
{
	public SOList Add(string sKey, object oValue)
	{
		Add(new KeyValuePair<string, object>(sKey, oValue));
		return this;
	}
}
