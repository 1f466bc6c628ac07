/// <summary>
/// Asks the game audio to play a sound by name.
/// </summary>
public class PlaySoundEvent : ZGameEvent
{
	public PlaySoundEvent(string sSoundName)
	{
		soundName = sSoundName;
	}

	public string soundName { get; private set; }
}
