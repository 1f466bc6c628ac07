using UnityEngine;

/// <summary>
/// Asks UIGlobal to close a popup it shows.
/// </summary>
public class ClosePopupEvent : ZGameEvent
{
	public ClosePopupEvent(GameObject goPopup)
	{
		popup = goPopup;
	}

	public GameObject popup { get; private set; }
}
