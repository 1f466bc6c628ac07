/// <summary>
/// Raised by zApplication when the app is paused (true) or resumed (false).
/// </summary>
public class ApplicationPauseEvent : ZGameEvent
{
	public ApplicationPauseEvent(bool bPause)
	{
		pause = bPause;
	}

	public bool pause { get; private set; }
}
