/// <summary>
/// Raised by a powerup button through the steps of its unlock presentation.
/// </summary>
public class UIPowerupUnlockPresentationEvent : ZGameEvent
{
	public enum types
	{
		Start,
		PlayUnlockParticle,
		UnlockPowerup,
		End
	}

	public UIPowerupUnlockPresentationEvent(types t)
	{
		type = t;
	}

	public types type { get; private set; }
}
