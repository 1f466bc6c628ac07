/// <summary>
/// Raised when the map reward of a level (1-based) is collected.
/// </summary>
public class MapRewardCollectEvent : ZGameEvent
{
	public MapRewardCollectEvent(int nLevel)
	{
		level = nLevel;
	}

	public int level { get; private set; }
}
