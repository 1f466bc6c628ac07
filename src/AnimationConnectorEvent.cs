/// <summary>
/// Raised by an AnimationConnector for its lifecycle steps ("Startup") so listeners can set its
/// path targets.
/// </summary>
public class AnimationConnectorEvent : ZGameEvent
{
	public AnimationConnectorEvent(AnimationConnector connector, string sEvent)
	{
		ac = connector;
		acEvent = sEvent;
	}

	public AnimationConnector ac { get; private set; }
	public string acEvent { get; private set; }
}
