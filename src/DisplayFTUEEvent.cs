using UnityEngine;

/// <summary>
/// Asks UIGlobal to show an FTUE (tutorial) message. While it shows, UIGlobal.isInFTUE() is true;
/// it closes on DismissFTUE (or a tap when tapToDismiss) and then DialogDismissed is raised.
/// </summary>
public class DisplayFTUEEvent : ZGameEvent
{
	public enum eParams
	{
		Default
	}

	public DisplayFTUEEvent(string sMessage, bool bDim, GameObject goFocus, eParams eParam, bool bTapToDismiss)
	{
		message = sMessage;
		dim = bDim;
		focus = goFocus;
		param = eParam;
		tapToDismiss = bTapToDismiss;
	}

	public string message { get; private set; }
	public bool dim { get; private set; }
	/// <summary>
	/// An object the message points at, or null.
	/// </summary>
	public GameObject focus { get; private set; }
	public eParams param { get; private set; }
	public bool tapToDismiss { get; private set; }
}
