/// <summary>
/// Raised by InputTracker while a touch moves: the averaged position and time (null for a mouse
/// scroll), with the pinch spread and twist change of a multi-touch.
/// </summary>
public class InputMoveEvent : ZGameEvent
{
	public InputMoveEvent(InputTracker.PosTime pt)
	{
		posTime = pt;
	}

	public InputTracker.PosTime posTime { get; private set; }
	public float spreadPct { get; set; }
	public float twistRad { get; set; }
}
