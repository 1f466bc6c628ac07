using UnityEngine;

/// <summary>
/// A fixed place of the board grid and how pieces fall through it: the cells it fills from
/// (straight up first, then the two diagonals or sides) and the cells it fills. The spot on a cell
/// can change (a conveyor belt moves spots along).
/// </summary>
public class BoardCell
{
	public BoardCell(CRPair cr, bool bOffBoard, bool bPassThru)
	{
		coordinates = cr;
		offBoard = bOffBoard;
		passThru = bPassThru;
	}

	public CRPair coordinates { get; private set; }
	public bool offBoard { get; private set; }
	/// <summary>A gap pieces fall straight through.</summary>
	public bool passThru { get; private set; }
	public bool fillPoint { get; private set; }
	/// <summary>
	/// Things (climbers, exits) standing on the cell; while above zero no piece can be here. It stays at zero when
	/// a cell nothing stands on is let go (a climber lets go of its cells before it takes them).
	/// </summary>
	public int customFilled { get { return m_nCustomFilled; } set { m_nCustomFilled = Mathf.Max(0, value); } }
	int m_nCustomFilled;
	public bool pie { get; set; }

	public BoardCell[] fillParents = new BoardCell[3];
	public BoardCell[] fillChildren = new BoardCell[3];
	public bool[] teleportParent = new bool[3];

	public BoardSpot boardSpot { get { return Puzzle.get.GetBoardSpot(coordinates); } }
	public Vector3 localPosition { get { return Puzzle.get.CalcPos(coordinates); } }

	public void SetFillPoint(bool bFillPoint)
	{
		fillPoint = bFillPoint;
	}

	public void SetParent(BoardCell parent, int nDir, bool bTeleport)
	{
		if (fillParents[nDir] != null && fillParents[nDir].fillChildren[nDir] == this)
			fillParents[nDir].fillChildren[nDir] = null;
		fillParents[nDir] = parent;
		teleportParent[nDir] = bTeleport;
		if (parent != null)
			parent.fillChildren[nDir] = this;
	}

	public void ClearParents()
	{
		for (int i = 0; i < fillParents.Length; i++)
		{
			if (fillParents[i] != null && fillParents[i].fillChildren[i] == this)
				fillParents[i].fillChildren[i] = null;
			fillParents[i] = null;
			teleportParent[i] = false;
		}
	}
}
