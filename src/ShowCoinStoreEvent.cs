/// <summary>
/// Asks for the coin store to be shown; popups on screen hide while it shows. bFromPuzzle tells
/// whether a puzzle asked for it.
/// </summary>
public class ShowCoinStoreEvent : ZGameEvent
{
	public ShowCoinStoreEvent(bool bFromPuzzle)
	{
		fromPuzzle = bFromPuzzle;
	}

	public bool fromPuzzle { get; private set; }
}
