using UnityEngine;

/// <summary>
/// Raised by a UIButtonZ when it is clicked; listeners read the button's command and data.
/// sender is the object the click came from, when it is not the button itself.
/// </summary>
public class UIMessageEvent : ZGameEvent
{
	public UIMessageEvent(UIButtonZ button, GameObject goSender = null)
	{
		buttonZ = button;
		sender = goSender;
	}

	public UIButtonZ buttonZ { get; private set; }
	public GameObject sender { get; private set; }
}
