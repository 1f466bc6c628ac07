using System.Collections;

/// <summary>
/// Reports events and errors to the log service through the "splunk" logger: ZLogger's config
/// (set by zpackages) decides which levels reach it.
/// </summary>
public static class ZSplunk
{
	private static readonly Wellezo.Core.ZLogger.Logger log = new Wellezo.Core.ZLogger.Logger(typeof(ZSplunk));

	public static void Event(string sName, string sID, Hashtable oParams = null)
	{
		log.Debug(Format(sName, sID, oParams));
	}

	public static void Error(string sError, Hashtable oParams = null)
	{
		log.Error(Format("Error", sError, oParams));
	}

	static string Format(string sName, string sText, Hashtable oParams)
	{
		return sName + " " + sText + (oParams != null ? " " + ZMiniJSON.Encode(oParams) : string.Empty);
	}
}
