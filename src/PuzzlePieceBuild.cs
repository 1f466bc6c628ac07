/// <summary>
/// Raised when a piece that builds on merges gains a layer.
/// </summary>
public class PuzzlePieceBuild : ZGameEvent
{
	public PuzzlePieceBuild(PuzzlePiece piece)
	{
		pp = piece;
	}

	public PuzzlePiece pp { get; private set; }
}
