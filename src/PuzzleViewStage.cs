using UnityEngine;

/// <summary>
/// One entry of a level's view control: where the view of a board larger than the screen goes
/// and when. m_Location is "full" (the whole board), "top", "bottom", "left", "right" or a
/// "col row" top-left cell; the trigger decides when the stage asks for a scroll.
/// </summary>
public class PuzzleViewStage
{
	public PuzzleViewStage(PuzzleView view, PuzzleViewData data)
	{
		m_View = view;
		puzzleViewData = data;
		m_fSpeed = data.m_Speed;
		CalcView();
	}

	PuzzleView m_View;
	float m_fSpeed;
	float? m_fSpeedOverride;
	int m_nCollected;
	bool m_bDone;

	public PuzzleViewData puzzleViewData { get; private set; }
	public CRBlock crbView { get; private set; }
	/// <summary>Twice the view's centre (min + max), so half cells stay whole numbers.</summary>
	public CRPair crDoubleCenter { get { return crbView.min + crbView.max; } }
	public bool isFullView { get; private set; }
	public float getSpeed { get { return m_fSpeedOverride ?? m_fSpeed; } }

	public void SetSpeedOverride(float fSpeed)
	{
		m_fSpeedOverride = fSpeed;
	}

	public void IncCollected(int n)
	{
		m_nCollected += n;
	}

	void CalcView()
	{
		CRPair crBoard = m_View.crPuzzleSize;
		CRPair crSize = m_View.crViewSize;
		string sLoc = (puzzleViewData.m_Location ?? string.Empty).Trim().ToLowerInvariant();
		CRPair crMin = CRPair.zero;
		isFullView = false;
		switch (sLoc)
		{
		case "full":
			isFullView = true;
			crbView = new CRBlock(CRPair.zero, crBoard);
			return;
		case "top": crMin = new CRPair(0, 0); break;
		case "bottom": crMin = new CRPair(0, crBoard.row - crSize.row); break;
		case "left": crMin = new CRPair(0, 0); break;
		case "right": crMin = new CRPair(crBoard.col - crSize.col, 0); break;
		default: crMin = new CRPair(puzzleViewData.m_Location); break;
		}
		crMin.col = Mathf.Clamp(crMin.col, 0, Mathf.Max(0, crBoard.col - crSize.col));
		crMin.row = Mathf.Clamp(crMin.row, 0, Mathf.Max(0, crBoard.row - crSize.row));
		CRPair crMax = new CRPair(Mathf.Min(crBoard.col, crMin.col + crSize.col), Mathf.Min(crBoard.row, crMin.row + crSize.row));
		crbView = new CRBlock(crMin, crMax);
	}

	/// <summary>True the first time the stage's trigger is met: the view should scroll to it.</summary>
	public bool Process()
	{
		if (m_bDone && !puzzleViewData.m_Persistent)
			return false;
		bool bGo = false;
		switch (puzzleViewData.m_Trigger)
		{
		case PuzzleViewData.eTriggerType.custom:
		case PuzzleViewData.eTriggerType.post_entry:
		case PuzzleViewData.eTriggerType.post_intro:
			bGo = true;
			break;
		case PuzzleViewData.eTriggerType.puzzle_objective:
			string sScroll = m_View.PopCollectibleScroll();
			if (!string.IsNullOrEmpty(sScroll))
			{
				puzzleViewData.m_Location = sScroll;
				CalcView();
				bGo = true;
			}
			break;
		case PuzzleViewData.eTriggerType.collectible_count:
			int nNeeded;
			int.TryParse(puzzleViewData.m_Options, out nNeeded);
			bGo = m_nCollected >= nNeeded;
			break;
		}
		if (bGo)
			m_bDone = true;
		return bGo;
	}
}
