/*
 * BuildAll reads the level's reveal data once. It sizes each picture from the loaded board reveal
 * objective resource (1x1 without one), builds its prefab centred over the block, and hides every
 * spot under it. OnSpotRevealed runs as spots are uncovered; it checks only pictures whose block
 * holds that spot and counts a BoardReveal collectible when one is fully uncovered.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places the hidden pictures of a board reveal level and counts each one found.
/// </summary>
public class BoardRevealManager : MonoBehaviour
{
	List<BoardReveal> m_Reveals = new List<BoardReveal>();

	public List<BoardReveal> reveals { get { return m_Reveals; } }

	public void BuildAll()
	{
		Puzzle puzzle = Puzzle.get;
		List<PuzzleLevel.BoardRevealData> data = puzzle.puzzleLevelData.puzzleLevel.m_BoardReveals;
		if (data == null)
			return;
		ObjectiveBoardRevealRes res = (ObjectiveResManager.instance != null) ?
			ObjectiveResManager.instance.GetLoadedObjectiveRes(PuzzleLevel.CollectibleRequirement.CTypes.BoardReveal.ToString()) as ObjectiveBoardRevealRes : null;
		foreach (PuzzleLevel.BoardRevealData d in data)
		{
			ObjectiveBoardRevealRes.RevealInfo info = (res != null) ? res.GetRevealInfo(d.m_Type) : null;
			int nWidth = (info != null) ? info.m_Width : 1;
			int nHeight = (info != null) ? info.m_Height : 1;
			// Rotation swaps width and height only when the resource allows it or is missing; a
			// rotated 3x2 picture covers 2 columns and 3 rows.
			if (d.m_Rotated && (info == null || info.m_RotateAllowed))
			{
				int t = nWidth; nWidth = nHeight; nHeight = t;
			}
			CRPair crTopLeft = new CRPair(d.m_TopLeft);
			// A 2-wide, 3-tall picture at (4,1) covers columns 4-5 and rows 1-3.
			CRBlock block = new CRBlock(crTopLeft, crTopLeft + new CRPair(nWidth - 1, nHeight - 1));

			GameObject go = null;
			if (info != null && info.m_Prefab != null)
			{
				go = Prefabber.Build(info.m_Prefab, puzzle.transform, true, false);
				// The midpoint of the corner cells' positions centres the picture on the block.
				go.transform.localPosition = (puzzle.CalcPos(block.min) + puzzle.CalcPos(block.max)) * 0.5f;
				if (d.m_Rotated)
					go.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
			}
			foreach (CRPair cr in block.cre)
			{
				BoardSpot bs = puzzle.GetBoardSpot(cr);
				if (bs != null)
					bs.Hide();
			}
			m_Reveals.Add(new BoardReveal(d.m_Type, block, go));
		}
	}

	/// <summary>A spot was uncovered: pictures now fully uncovered are found.</summary>
	public void OnSpotRevealed(BoardSpot bs)
	{
		Puzzle puzzle = Puzzle.get;
		foreach (BoardReveal br in m_Reveals)
		{
			// TryReveal is true only the first time, so each picture is collected once.
			if (br.block.Contains(bs.coordinates) && br.TryReveal(puzzle))
				puzzle.puzzleLevelData.collectibleManager.Collect(PuzzleLevel.CollectibleRequirement.CTypes.BoardReveal);
		}
	}
}
