using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A level as one round plays it: the level, the game's puzzle resources, the piece set dealing
/// state of every spot and the round's goals.
/// </summary>
public class PuzzleLevelData
{
	public PuzzleLevelData(PuzzleLevel level, PuzzleLevelGameRes gameRes, PuzzleLevelSet levelSet, string sLevel, string sPuzzleID)
	{
		puzzleLevel = level;
		puzzleLevelGameRes = gameRes;
		puzzleLevelSet = levelSet;
		this.sLevel = sLevel;
		this.sPuzzleID = sPuzzleID;
		rows = level.rows;
		cols = level.cols;

		noShuffleCRPairs = new List<string>(level.m_NoShuffle);
		RebuildPieceSetData();

		fillerDict = new Dictionary<CRPair, PieceSetData>();
		foreach (string s in level.m_Fillers)
		{
			CRPair cr = new CRPair(s);
			fillerDict[cr] = GetMapPieceSetData(cr);
		}
		CRPair c = CRPair.zero;
		for (c.row = 0; c.row < rows; c.row++)
		{
			for (c.col = 0; c.col < cols; c.col++)
			{
				PieceSetData psd = GetMapPieceSetData(c);
				if (psd.pieceSet.m_BoardMods != null && psd.pieceSet.m_BoardMods.m_Filler)
					fillerDict[c] = psd;
			}
		}

		collectibleManager = new Collectible.Manager(level);
	}

	public PuzzleLevel puzzleLevel { get; private set; }
	public PuzzleLevelGameRes puzzleLevelGameRes { get; private set; }
	public PuzzleLevelSet puzzleLevelSet { get; private set; }
	public Collectible.Manager collectibleManager { get; private set; }
	public int rows { get; private set; }
	public int cols { get; private set; }
	public string sLevel { get; private set; }
	public string sPuzzleID { get; private set; }
	public string pID { get { return sPuzzleID; } }
	public string tags { get { return string.Join(",", puzzleLevel.m_Tags.ToArray()); } }

	/// <summary>Spots whose pieces the shuffle leaves where they are ("col,row").</summary>
	public List<string> noShuffleCRPairs { get; private set; }
	/// <summary>Spots where new pieces enter besides the top of each column.</summary>
	public Dictionary<CRPair, PieceSetData> fillerDict { get; private set; }

	PuzzleLevelSetRes m_SetRes;
	/// <summary>The set's own resources (its background); an empty one when the set has none.</summary>
	public PuzzleLevelSetRes puzzleLevelSetRes
	{
		get
		{
			if (m_SetRes == null)
			{
				if (puzzleLevelSet != null && !string.IsNullOrEmpty(puzzleLevelSet.m_LevelSetResources))
					m_SetRes = Resources.Load(puzzleLevelSet.m_LevelSetResources + "/PuzzleLevelSetRes") as PuzzleLevelSetRes;
				if (m_SetRes == null)
					m_SetRes = ScriptableObject.CreateInstance<PuzzleLevelSetRes>();
			}
			return m_SetRes;
		}
	}

	public bool isTimed { get { return puzzleLevel.isTimed; } }
	public bool isCollectibleRound { get { return collectibleManager.collectibles.Count > 0; } }
	/// <summary>Customers are served this round.</summary>
	public bool isService { get { return collectibleType == PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder; } }
	public bool takeHandBonus { get { return puzzleLevel.m_TakeHandBonus; } }

	public PuzzleLevel.CollectibleRequirement.CTypes collectibleType
	{
		get { return isCollectibleRound ? collectibleManager.collectibles[0].requirement.m_Type : PuzzleLevel.CollectibleRequirement.CTypes.None; }
	}

	/// <summary>The score of one star.</summary>
	public int scoreGoal
	{
		get { return (puzzleLevel.m_StarScores != null && puzzleLevel.m_StarScores.Count > 0) ? puzzleLevel.m_StarScores[0] : 0; }
	}

	/// <summary>How far the goal is done, 0 to 1.</summary>
	public float percentComplete
	{
		get
		{
			if (isCollectibleRound)
			{
				int nRequired = collectibleManager.sumSubrequirements;
				int nCollected = 0;
				foreach (Collectible c in collectibleManager.collectibles)
					nCollected += Mathf.Min(c.collected, c.required);
				return nRequired > 0 ? Mathf.Clamp01((float)nCollected / nRequired) : 1f;
			}
			Puzzle puzzle = Puzzle.get;
			if (puzzle == null || puzzle.progressEvent == null || scoreGoal <= 0)
				return 0f;
			return Mathf.Clamp01((float)puzzle.progressEvent.score / scoreGoal);
		}
	}

	Dictionary<string, PieceSetData> m_SetData;
	Dictionary<string, PieceSetData> m_OffBoardData = new Dictionary<string, PieceSetData>();

	/// <summary>Starts every piece set's dealing again (after the round, mod counts are spent).</summary>
	public void RebuildPieceSetData()
	{
		m_SetData = new Dictionary<string, PieceSetData>();
	}

	public PuzzlePieceSet FindSet(string sID)
	{
		if (string.IsNullOrEmpty(sID))
			return null;
		if (puzzleLevel.m_Sets != null)
			foreach (PuzzlePieceSet pps in puzzleLevel.m_Sets)
				if (pps != null && pps.m_ID == sID)
					return pps;
		if (puzzleLevelGameRes.m_Sets != null)
			foreach (PuzzlePieceSet pps in puzzleLevelGameRes.m_Sets)
				if (pps != null && pps.m_ID == sID)
					return pps;
		return null;
	}

	/// <summary>
	/// The dealing state of a cell's piece set. Forbidden codes, unknown IDs and cells past the map
	/// get a set with no pieces that is off the board.
	/// </summary>
	public PieceSetData GetMapPieceSetData(CRPair cr)
	{
		string sID = puzzleLevel.GetSetID(cr) ?? "XX";
		PieceSetData psd;
		if (m_SetData.TryGetValue(sID, out psd))
			return psd;
		bool bForbidden = puzzleLevelGameRes.m_ForbiddenSpots != null && puzzleLevelGameRes.m_ForbiddenSpots.ContainsKey(sID);
		PuzzlePieceSet set = bForbidden ? null : FindSet(sID);
		if (set == null)
		{
			if (!m_OffBoardData.TryGetValue(sID, out psd))
			{
				PuzzlePieceSet offBoard = new PuzzlePieceSet();
				offBoard.m_ID = sID;
				offBoard.m_BoardMods.m_OffBoard = true;
				psd = new PieceSetData(offBoard);
				m_OffBoardData[sID] = psd;
			}
			return psd;
		}
		psd = new PieceSetData(set);
		m_SetData[sID] = psd;
		return psd;
	}

	/// <summary>The piece set new pieces entering at bsEntry are dealt from; null when none can enter.</summary>
	public PieceSetData GetPieceSetData(BoardSpot bsEntry)
	{
		if (bsEntry == null)
			return null;
		PieceSetData psd;
		if (fillerDict.TryGetValue(bsEntry.coordinates, out psd) && psd != null && psd.matchingTypes.Count > 0)
			return psd;
		psd = GetMapPieceSetData(bsEntry.coordinates);
		return (psd.matchingTypes.Count > 0) ? psd : null;
	}
}
