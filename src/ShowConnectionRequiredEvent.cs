/// <summary>
/// Asks UIGlobal to tell the player that a connection is needed; onDismissed runs when the message
/// is closed.
/// </summary>
public class ShowConnectionRequiredEvent : ZGameEvent
{
	public ShowConnectionRequiredEvent(System.Action fnOnDismissed = null)
	{
		onDismissed = fnOnDismissed;
	}

	public System.Action onDismissed { get; private set; }
}
