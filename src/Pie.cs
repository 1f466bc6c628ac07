using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A two-by-two obstacle that counts hits down to zero, then splashes one piece type across the
/// board and replaces those pieces.
/// </summary>
public class Pie : MonoBehaviour
{
	#region Public member variables
	//type
	public PuzzlePiece.eMatchingPieceType m_MatchingPieceType = PuzzlePiece.eMatchingPieceType.none;

	//text mesh
	public UILabel m_CountText = null;

	//This pie will only go off once
	public bool m_OneShot = false;

	//Will split into line clear pieces
	public bool m_LineClear = false;

	//Automatically explode when ready
	public bool m_AutoTrigger = false;

	//effects
	public PieceEffect m_PieReadyEffect = null;
	public float m_fPreExplodeDelay;
	public PieceEffect m_PieExplodeEffect = null;

	//For the things that get replaced after the boom
	public GameObject m_SplashPrefab = null;
	public float m_fPreDestroyDelay;
	#endregion

	#region public properties
	//checks
	public bool exploding
	{
		get;
		private set;
	}

	public bool done
	{
		get;
		private set;
	}
	#endregion

	#region Public functions
	//pie stuff
	public void Setup(PuzzleLevel.PieData pieData)
	{
		m_MatchingPieceType = pieData.m_PieceType;

		//get the prefab for the pie to spawn after it has exploded
		var prefab = Game.Get.levelSetPrefabs.getPiecePrefab(m_MatchingPieceType);
		m_ppPrefab = prefab.GetComponent<PuzzlePiece>();

		m_crTopLeft = new CRPair(pieData.m_TopLeft);
		// The pie always spans exactly two columns and two rows from its top-left cell.
		m_crBottomRight = new CRPair(m_crTopLeft.col+1, m_crTopLeft.row+1);

		Vector3 topLeftPos = Puzzle.get.GetBoardSpot(m_crTopLeft).localPosition;
		Vector3 bottomRightPos = Puzzle.get.GetBoardSpot(m_crBottomRight).localPosition;
		float posZ = transform.localPosition.z;
		// Centres the pie between its corner spots while keeping its own depth.
		Vector3 pos = (topLeftPos + bottomRightPos)/2.0f;
		pos.z = posZ;
		transform.localPosition = pos;

		m_hitInfo = new Puzzle.HitInfo(0, null, 0, false, false);

		m_nNumRequiredHits = pieData.m_Count;
		// Required hits must be set before this so the label shows the full countdown.
		SetNumHits(0);

		AddToBoard();
	}

	public void Reset()
	{
		exploding = false;
		done = false;

		SetNumHits(0);
	}

	public static List<Pie> BuildAll(List<PuzzleLevel.PieData> pieDataList)
	{
		List<Pie> pieList = new List<Pie>();
		// Null or empty input yields an empty list, never null.
		if (pieDataList == null || pieDataList.Count == 0)
		{
			return pieList;
		}

		//go through the pies
		GameObject piePrefab = null;
		foreach (PuzzleLevel.PieData pieData in pieDataList)
		{
			//Find prefab with desired piece type
			var favorList = Puzzle.get.puzzleLevelData.puzzleLevelGameRes.m_Pies;
			var pieceType = pieData.m_PieceType;
			// No break, so when several prefabs match the type the last one wins; if none match,
			// the previous pie's prefab is reused.
			foreach (var pieInfo in favorList)
			{
				var pieComponent = pieInfo.m_Pie.GetComponent<Pie>();
				var matches = pieComponent.m_MatchingPieceType == pieceType;
				if (matches)
				{
					piePrefab = pieInfo.m_Pie;
				}
			}

			GameObject go = Prefabber.Build(piePrefab, Puzzle.get.transform, true);

			Pie pie = go.GetComponent<Pie>();
			pie.Setup(pieData);

			pieList.Add(pie);
		}
		return pieList;
	}

	public bool IsOnPie(CRPair cr)
	{
		return cr.col >= m_crTopLeft.col && cr.col <= m_crBottomRight.col && cr.row >= m_crTopLeft.row && cr.row <= m_crBottomRight.row;
	}
	//hitting with pieces from above
	public void Hit(CRPair crPie, PuzzlePiece.eMatchingPieceType eHitByPieceType, int nNumHits)
	{
		if(IsReady())
			return;

		SetNumHits(m_nNumHits + nNumHits);
		if(IsReady())
		{
			m_PieReadyEffect.PlayGameObjectEffect(gameObject, m_ppPrefab.m_FXColor);
			m_ePieceTypeToSplash = eHitByPieceType;
		}
	}

	public void Destroy()
	{
		exploding = true;
		StartCoroutine(crDestroy(m_ePieceTypeToSplash));
	}
	#endregion

	#region Private member methods
	//manage pie on board
	void AddToBoard()
	{
		var board = Puzzle.get.GetBoardCells(m_crTopLeft, m_crBottomRight);
		foreach(var cell in board)
		{
			if (cell != null)
			{
				cell.pie = true;
			}
		}
	}

	//manage pie on board
	void RemoveFromBoard()
	{
		var board = Puzzle.get.GetBoardCells(m_crTopLeft, m_crBottomRight);
		foreach(var cell in board)
		{
			if (cell != null)
			{
				cell.pie = false;
			}
		}
	}

	void SetNumHits(int nNumHits)
	{
		// Clamped so the countdown never shows below zero; e.g. 3 required, 2 taken, 5 more gives
		// 3 and shows 0.
		m_nNumHits = Mathf.Min(nNumHits, m_nNumRequiredHits);

		//let the player know whats up
		int countdown = m_nNumRequiredHits - m_nNumHits;
		m_CountText.text = countdown.ToString();
	}

	IEnumerator crDestroy(PuzzlePiece.eMatchingPieceType eHitByPieceType)
	{
		// A pie hit by nothing or by its own colour picks some other colour on the board instead;
		// none there means no splash at all.
		if((eHitByPieceType == PuzzlePiece.eMatchingPieceType.none) || (eHitByPieceType == m_MatchingPieceType))
			eHitByPieceType = Puzzle.get.GetRandomPieceTypeOnBoard(m_MatchingPieceType);

		//if its a match
		if(eHitByPieceType != PuzzlePiece.eMatchingPieceType.none)
		{
			if(m_fPreExplodeDelay > 0)
				yield return new WaitForSeconds(m_fPreExplodeDelay);

			List<PuzzlePiece> piecesToHit = new List<PuzzlePiece>();

			//replace all cells of that type with a pie
			m_PieExplodeEffect.PlayGameObjectEffect(gameObject, m_ppPrefab.m_FXColor);

			PuzzlePiece.eMatchingPieceType eReplacePieceType = eHitByPieceType;
			foreach(BoardSpot bs in Puzzle.get.BoardSpotsOfPieceType(eReplacePieceType))
			{
				var pp = bs.puzzlePiece;
				// Pieces are marked used so nothing else claims them while the splash animation
				// runs.
				if (pp != null && pp.IsAvailable == true)
				{
					pp.IsUsed = true;
					piecesToHit.Add(pp);
					StartCoroutine(crSplashPiece(bs.puzzlePiece));
				}
			}

			//wait for the splashing!
			while(m_nNumPiecesGettingSplashed > 0)
				yield return null;

			//replace with new pieces
			foreach(PuzzlePiece pp in piecesToHit)
			{
				// Cleared before hitting, since HitPiece only acts on available pieces.
				pp.IsUsed = false;
				HitPiece(pp);
			}

			if(m_fPreDestroyDelay > 0)
				yield return new WaitForSeconds(m_fPreDestroyDelay);
		}

		//done
		done = true;

		// Board cells stay flagged as pie unless this is a one-shot pie.
		if(m_OneShot)
		{
			RemoveFromBoard();
			ZDestroy.Destroy(gameObject);
		}
	}

	public IEnumerator crSplashPiece(PuzzlePiece pp)
	{
		m_nNumPiecesGettingSplashed++;
		pp.IsAnimatingTo = true;

		var ePrefab = m_SplashPrefab;
		if(ePrefab != null)
			yield return StartCoroutine(pp.crPlaySplashEffect(transform.localPosition, AnimateToTargetEvent.eAnimType.BubbleToPuzzlePiece, ePrefab, pp.m_FXColor));

		pp.IsAnimatingTo = false;
		m_nNumPiecesGettingSplashed--;
	}

	public void HitPiece(PuzzlePiece pp)
	{
		if(pp.IsAvailable==true && m_ppPrefab!=null) //pp may become unavailable due to "crSplashPiece" coroutine
		{
			//clear this piece from the board
			Puzzle.get.HitPuzzlePiece(pp, m_hitInfo);

			//line clear
			if(m_LineClear)
			{
				//simulate a pulley like thing - alternate column and row clear
				PuzzlePieceMod.eTypes clearType = PuzzlePieceMod.eTypes.ColumnClear;
				// Static, so the row/column alternation is shared across all pies: first clear is
				// a row, then column, and so on.
				if((ms_nColRowToggle%2)==0)
				{
					clearType = PuzzlePieceMod.eTypes.RowClear;
				}
				++ms_nColRowToggle;

				//find the respective prefab and add it to the board
				var prefab = Game.Get.levelSetPrefabs.getPiecePrefab(m_MatchingPieceType, clearType);
				var pppMod = prefab.GetComponent<PuzzlePiece>();

				//Replace the piece on board and queue it
				var ppIncoming = Puzzle.get.ReplacePiece(pp.boardSpot, pppMod, null);
				// Auto-trigger queues the new line-clear piece so it fires without a player match.
				if(m_AutoTrigger)
					Puzzle.get.MatchThree_EnqueuePendingPiece(ppIncoming, false);
			}
			else
			{
				//replace it
				Puzzle.get.ReplacePiece(pp.boardSpot, m_ppPrefab, null);
			}
		}
	}

	//the pie is ready to be hit
	public bool IsReady()
	{
		return m_nNumHits >= m_nNumRequiredHits;
	}
	#endregion

	#region Private member variables
	//prefab type used when pie destroyed - (set at setup)
	PuzzlePiece m_ppPrefab = null;

	//relative to the pie not board
	CRPair m_crTopLeft;
	CRPair m_crBottomRight;

	//current num hits
	int m_nNumRequiredHits = 0;
	int m_nNumHits = 0;

	//number of pieces being replaced with splashing effect - (helps make sure all splashing effects play)
	int m_nNumPiecesGettingSplashed = 0;

	//hit effect
	Puzzle.HitInfo m_hitInfo;

	//The type of piece which will be splashed to make the pie (if possible)
	public PuzzlePiece.eMatchingPieceType m_ePieceTypeToSplash = PuzzlePiece.eMatchingPieceType.none;

	//toggler for row-column line clears
	static int ms_nColRowToggle = 0;
	#endregion
}
