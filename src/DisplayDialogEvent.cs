/// <summary>
/// Asks UIGlobal to show a message in the OK system dialog.
/// </summary>
public class DisplayDialogEvent : ZGameEvent
{
	public DisplayDialogEvent(string sMessage)
	{
		message = sMessage;
	}

	public string message { get; private set; }
}
