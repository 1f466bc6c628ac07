/// <summary>
/// What goes onto a spot: the piece to build and, from its piece set, the board mods.
/// </summary>
public class BoardModsAndPiece
{
	public BoardModsAndPiece(PuzzlePieceSet.WeightedPiece weightedPiece, PieceSetData psd = null)
	{
		wp = weightedPiece;
		pieceSetData = psd;
		puzzlePiece = (wp != null) ? wp.puzzlePiece : null;
	}

	public PuzzlePieceSet.WeightedPiece wp { get; private set; }
	public PieceSetData pieceSetData { get; private set; }

	/// <summary>The piece prefab; setting it keeps the weighted piece's parameters only for the same prefab.</summary>
	public PuzzlePiece puzzlePiece
	{
		get { return m_pp; }
		set
		{
			m_pp = value;
			if (wp == null || (value != null && wp.m_Prefab != value.gameObject))
				wp = new PuzzlePieceSet.WeightedPiece(value);
		}
	}
	PuzzlePiece m_pp;

	public PuzzlePieceSet.BoardMods boardMods
	{
		get { return (pieceSetData != null && pieceSetData.pieceSet != null) ? pieceSetData.pieceSet.m_BoardMods : null; }
	}

	/// <summary>
	/// Nothing can be built here: no spot or steel, or the spot says so (a blocker stands there).
	/// </summary>
	public bool blocked
	{
		get
		{
			PuzzlePieceSet.BoardMods bm = boardMods;
			return m_bBlocked || (bm != null && (bm.m_OffBoard || bm.m_PassThru || bm.m_Steel));
		}
		set { m_bBlocked = value; }
	}
	bool m_bBlocked;
}
