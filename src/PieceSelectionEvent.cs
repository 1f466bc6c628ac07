/// <summary>
/// Raised as the player selects and swaps pieces.
/// </summary>
public class PieceSelectionEvent : ZGameEvent
{
	public enum EType
	{
		selected,
		swap,
		swapReturn,
		failed,
		completed
	}

	public PieceSelectionEvent(EType e)
	{
		type = e;
	}

	public EType type { get; private set; }
}
