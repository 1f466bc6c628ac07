using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A modifier on a piece or a board spot. Special pieces (line clears, bombs...) carry one with
/// their logic; its destruction list says which spots they hit.
/// </summary>
public class PuzzlePieceMod : MonoBehaviour
{
	// The order matters: in a merge the lower type drives the combo.
	public enum eTypes
	{
		invalid = -1,
		NONE = 0,
		RowClear,
		ColumnClear,
		Bomb,
		FatRowClear,
		FatColumnClear,
		RowAndColumnClear,
		FatRowAndColumnClear,
		TripleRowClear,
		TripleColumnClear,
		DoubleBomb,
		ColorBomb,
		ReplaceColorBomb,
		DoubleColorBomb,
		TouchBomb,
		TouchAIBomb,
		ReplaceAIBomb,
		DoubleAIBomb,
		SuperBomb,
		GrowingGem,
		Square,
		JamCreator,
		Jello,
		plus3,
		plus5,
		Hammer,
		DoubleSpatula,
		QuickFail,
	}

	/// <summary>The spots (and pieces on them) that one activation of a mod hits.</summary>
	public class DestList
	{
		public DestList(PuzzlePieceMod ppm, GlobalLogic.SpecialPieceLogic logic)
		{
			this.ppm = ppm;
			spl = logic;
			ppmType = (ppm != null) ? ppm.m_Type : eTypes.invalid;
			bsList = new List<BoardSpot>();
			dieModeOverride = PuzzlePiece.eDieModes.ForceNone;
			replacePieceType = PuzzlePiece.eMatchingPieceType.none;
			replacePieceModType = eTypes.invalid;
			color = Color.white;
		}

		public PuzzlePieceMod ppm { get; private set; }
		public GlobalLogic.SpecialPieceLogic spl { get; private set; }
		public eTypes ppmType { get; private set; }
		public BoardSpot bsOrigin { get; set; }
		public List<BoardSpot> bsList { get; private set; }
		/// <summary>Pieces per spot of bsList, filled by BuildPPList.</summary>
		public List<List<PuzzlePiece>> ppLists { get; private set; }
		public int scoreSetID { get; set; }
		public Color color { get; set; }
		public PuzzlePiece.eDieModes dieModeOverride { get; set; }
		public bool hitByBoardEffect { get; set; }
		public bool processed { get; set; }
		public bool spreadFrosting { get; set; }
		public bool reuse { get; set; }
		public PuzzlePiece.eMatchingPieceType replacePieceType { get; set; }
		public eTypes replacePieceModType { get; set; }
		public int replacePieceModCount { get; set; }

		public IEnumerable<BoardSpot> BoardSpots()
		{
			return bsList;
		}

		/// <summary>Collects the pieces on the spots; bIncludeMoving false skips pieces still falling.</summary>
		public void BuildPPList(bool bIncludeMoving = true)
		{
			ppLists = new List<List<PuzzlePiece>>(bsList.Count);
			foreach (BoardSpot bs in bsList)
			{
				List<PuzzlePiece> ppl = new List<PuzzlePiece>();
				if (bs != null)
				{
					foreach (PuzzlePiece pp in bs.piecesOnBoardspot)
					{
						if (pp != null && (bIncludeMoving || !pp.IsMoving))
							ppl.Add(pp);
					}
				}
				ppLists.Add(ppl);
			}
		}

		/// <summary>The pieces hit; bIncludeSource false leaves out the piece that carries the mod.</summary>
		public IEnumerable<PuzzlePiece> Pieces(bool bIncludeSource = true)
		{
			if (ppLists == null)
				BuildPPList();
			PuzzlePiece ppSource = (ppm != null) ? ppm.puzzlePiece : null;
			foreach (List<PuzzlePiece> ppl in ppLists)
			{
				foreach (PuzzlePiece pp in ppl)
				{
					if (pp == null || (!bIncludeSource && pp == ppSource))
						continue;
					yield return pp;
				}
			}
		}
	}

	public eTypes m_Type = eTypes.invalid;
	/// <summary>Can merge with another combo piece when the two are swapped.</summary>
	public bool m_Combo = true;
	public int m_ReuseCount = 1;
	public GameObject m_StickyFX;

	public PuzzlePiece.eMatchingPieceType destroyedByPieceType { get; set; }
	public eTypes destroyedByPieceMod { get; set; }
	public int destroyedByPieceModCount { get; set; }
	public PuzzlePiece.eMatchingPieceType destroyedByPieceType2 { get; set; }
	public eTypes destroyedByPieceMod2 { get; set; }
	public int destroyedByPieceModCount2 { get; set; }

	public bool triggered { get; private set; }
	public int reuseCount { get; set; }
	public CRPair.eRelatives direction { get; private set; }

	PuzzlePiece m_pp;
	BoardSpot m_bs;

	public PuzzlePiece puzzlePiece { get { return m_pp; } }
	public PuzzlePiece getPuzzlePiece { get { return m_pp; } }
	public BoardSpot boardSpot { get { return (m_pp != null) ? m_pp.boardSpot : m_bs; } }

	/// <summary>The type is a special piece type (it fires); stickies and bonus mods are not.</summary>
	public bool IsSpecialType { get { return m_Type > eTypes.NONE && m_Type < eTypes.JamCreator; } }

	public GlobalLogic.SpecialPieceLogic specialPieceLogic
	{
		get
		{
			Puzzle puzzle = Puzzle.get;
			if (puzzle == null || puzzle.puzzleLevelGameRes == null || puzzle.puzzleLevelGameRes.m_GlobalLogic == null)
				return null;
			return puzzle.puzzleLevelGameRes.m_GlobalLogic.GetLogic(m_Type);
		}
	}

	void Awake()
	{
		destroyedByPieceType = PuzzlePiece.eMatchingPieceType.none;
		destroyedByPieceType2 = PuzzlePiece.eMatchingPieceType.none;
		destroyedByPieceMod = eTypes.invalid;
		destroyedByPieceMod2 = eTypes.invalid;
		reuseCount = m_ReuseCount;
		direction = CRPair.eRelatives.notAdjacent;
	}

	void OnDestroy()
	{
		if (m_pp != null)
			m_pp.UnregisterMod(this);
	}

	public void SetPuzzlePiece(PuzzlePiece pp)
	{
		m_pp = pp;
		if (pp != null && destroyedByPieceType == PuzzlePiece.eMatchingPieceType.none)
			destroyedByPieceType = pp.m_MatchingPieceType;
	}

	/// <summary>Places a mod with no piece on a spot (a sticky or a replacement mod).</summary>
	public void SetBoardSpot(BoardSpot bs)
	{
		m_bs = bs;
		if (bs != null)
		{
			transform.localPosition = Vector3.zero;
			ZEventSystem.Raise(new PuzzlePieceModEvent(gameObject, PuzzlePieceModEvent.actions.created, bs));
		}
	}

	public void SetTriggered()
	{
		triggered = true;
		ZEventSystem.Raise(new PuzzlePieceModEvent(gameObject, PuzzlePieceModEvent.actions.activated, boardSpot));
	}

	/// <summary>Points a directional mod to a random side.</summary>
	public void RandomDir()
	{
		CRPair.eRelatives[] sides = { CRPair.eRelatives.top, CRPair.eRelatives.right, CRPair.eRelatives.bottom, CRPair.eRelatives.left };
		direction = sides[Random.Range(0, sides.Length)];
		transform.localRotation = Quaternion.Euler(0f, 0f, CRPair.GetAngle(direction));
	}

	/// <summary>Removal by message (a key or defuse powerup picking this mod off).</summary>
	void removeSelf()
	{
		ZEventSystem.Raise(new PuzzlePieceModEvent(gameObject, PuzzlePieceModEvent.actions.destroyed, boardSpot));
		if (m_pp != null)
		{
			m_pp.UnregisterMod(this);
			m_pp = null;
		}
		ZDestroy.Destroy(gameObject);
	}

	/// <summary>The mod prefab of a type, from the level game resource's add-ons.</summary>
	public static GameObject GetPowerupMod(eTypes eType)
	{
		if (eType == eTypes.invalid || eType == eTypes.NONE || Puzzle.get == null)
			return null;
		PuzzlePieceMod[] addOns = Puzzle.get.puzzleLevelGameRes.m_PieceAddOns;
		if (addOns == null)
			return null;
		foreach (PuzzlePieceMod ppm in addOns)
		{
			if (ppm != null && ppm.m_Type == eType)
				return ppm.gameObject;
		}
		return null;
	}

	/// <summary>Builds the list of spots this activation hits, from the mod's logic and its spot.</summary>
	public DestList MakeDestList(bool bReuse, bool bSpreadFrosting)
	{
		GlobalLogic.SpecialPieceLogic logic = specialPieceLogic;
		DestList dl = new DestList(this, logic);
		dl.reuse = bReuse;
		dl.spreadFrosting = bSpreadFrosting;
		Puzzle puzzle = Puzzle.get;
		BoardSpot bsOrigin = boardSpot;
		if (bsOrigin == null)
			bsOrigin = puzzle.GetBoardSpot((Vector2)transform.localPosition);
		dl.bsOrigin = bsOrigin;
		if (logic == null || bsOrigin == null)
			return dl;

		dl.dieModeOverride = logic.m_DieModeOverride;
		if (logic.m_ReplaceModType != eTypes.invalid)
		{
			dl.replacePieceModType = logic.m_ReplaceModType;
			dl.replacePieceModCount = Mathf.Max(1, destroyedByPieceModCount);
		}
		else if (destroyedByPieceMod2 != eTypes.invalid && (m_Type == eTypes.ReplaceColorBomb || m_Type == eTypes.ReplaceAIBomb))
		{
			dl.replacePieceModType = destroyedByPieceMod2;
			dl.replacePieceModCount = Mathf.Max(1, destroyedByPieceModCount2);
		}
		if (dl.replacePieceModType != eTypes.invalid)
			dl.replacePieceType = (destroyedByPieceType != PuzzlePiece.eMatchingPieceType.none) ? destroyedByPieceType : puzzle.GetMostCommonPieceTypeOnBoard(PuzzlePiece.eMatchingPieceType.none);

		logic.CollectSpots(puzzle, this, bsOrigin, dl.bsList);
		return dl;
	}
}
