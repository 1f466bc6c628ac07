/// <summary>
/// Raised to enable or disable the in-game powerup buttons.
/// </summary>
public class PowerupButtonEnableEvent : ZGameEvent
{
	public PowerupButtonEnableEvent(bool bEnable)
	{
		enable = bEnable;
	}

	public bool enable { get; private set; }
}
