using System.Collections.Generic;

/// <summary>
/// One piece's way down during a fill, as the board works it out: where it starts (an existing
/// piece, or a new one entering at bsEntry) and each spot it passes. A spot's fillTrace is the
/// trace that ends there.
/// </summary>
public class FillTrace
{
	public class Step
	{
		public Step(BoardSpot spot)
		{
			bs = spot;
		}

		public BoardSpot bs;
	}

	public FillTrace(BoardSpot bs, bool bEnabled)
	{
		steps = new List<Step>();
		enabled = bEnabled;
		m_bsHome = bs;
	}

	BoardSpot m_bsHome;

	/// <summary>The spot takes part in the fill (it can hold a falling piece).</summary>
	public bool enabled;
	/// <summary>A piece, old or new, ends here.</summary>
	public bool occupied;
	/// <summary>The piece here cannot fall (it is stuck or is being hit).</summary>
	public bool stuck;
	/// <summary>A new piece, made when it can enter at bsEntry.</summary>
	public bool isNew;
	public PuzzlePiece puzzlePiece;
	public BoardSpot bsEntry;
	public List<Step> steps { get; private set; }

	public BoardSpot bsLast { get { return steps.Count > 0 ? steps[steps.Count - 1].bs : m_bsHome; } }

	/// <summary>An existing piece moved: it has to be sent down.</summary>
	public bool canFill { get { return occupied && !isNew && puzzlePiece != null && steps.Count > 1; } }

	/// <summary>The entry spot has room to let a new piece in.</summary>
	public bool canMakePiece { get { return isNew && bsEntry != null && bsEntry.CanSpawnPiece(); } }
}
