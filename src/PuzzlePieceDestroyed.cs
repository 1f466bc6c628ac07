/// <summary>
/// Raised when a puzzle piece is destroyed, and how.
/// </summary>
public class PuzzlePieceDestroyed : ZGameEvent
{
	public enum types
	{
		normal,
		replaced,
		burned,
		collected
	}

	public PuzzlePieceDestroyed(PuzzlePiece piece, types t)
	{
		pp = piece;
		type = t;
	}

	public PuzzlePiece pp { get; private set; }
	public types type { get; private set; }
}
