/// <summary>
/// Tells the powerup buttons to present any powerup unlock now due; inGame is true for the
/// in-game HUD buttons and false for the pregame buttons.
/// </summary>
public class UIPowerupUnlockEvent : ZGameEvent
{
	public UIPowerupUnlockEvent(bool bInGame)
	{
		inGame = bInGame;
	}

	public bool inGame { get; private set; }
}
