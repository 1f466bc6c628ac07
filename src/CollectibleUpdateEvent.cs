/// <summary>
/// Raised when a level goal (collectible) changes state.
/// </summary>
public class CollectibleUpdateEvent : ZGameEvent
{
	public enum eAction
	{
		enabled,
		queued,
		progress,
		moveNoProgress,
		subCompleted,
		activeSubsCompleted
	}

	public CollectibleUpdateEvent(Collectible c, eAction a)
	{
		collectible = c;
		action = a;
	}

	public Collectible collectible { get; private set; }
	public eAction action { get; private set; }
}
