using System.Collections.Generic;
using UnityEngine;
using MatchThree;

/// <summary>
/// The outline drawn around a group of spots (a match being made, a hint, a path), in the colour
/// of its pieces. A timed border goes back to its pool when done.
/// </summary>
public class PuzzleMatchBorder : MonoBehaviour
{
	public float m_Duration = 0.6f;

	public List<BoardSpot> spots { get; private set; }
	public Color color { get; private set; }

	float m_fEndTime = -1f;

	/// <summary>bTimed: the border goes after m_Duration; bHint: it stays until removed.</summary>
	public void Setup(Puzzle puzzle, CBoardAnalyzer.CMatchBlock block, Color c, bool bTimed, bool bHint)
	{
		Setup(puzzle, block.ToList(puzzle), block.m_pCoords.Count, c, bTimed, bHint);
	}

	public void Setup(Puzzle puzzle, HashSet<BoardSpot> bsSet, Color c, bool bTimed, bool bHint)
	{
		List<BoardSpot> l = new List<BoardSpot>(bsSet);
		Setup(puzzle, l, l.Count, c, bTimed, bHint);
	}

	/// <summary>Outlines the first nMax spots of the list.</summary>
	public void Setup(Puzzle puzzle, List<BoardSpot> bsList, int nMax, Color c, bool bTimed, bool bHint)
	{
		spots = new List<BoardSpot>();
		for (int i = 0; i < bsList.Count && i < nMax; i++)
			if (bsList[i] != null)
				spots.Add(bsList[i]);
		color = c;
		transform.parent = puzzle.transform;
		Vector3 vCentre = Vector3.zero;
		foreach (BoardSpot bs in spots)
			vCentre += bs.localPosition;
		transform.localPosition = spots.Count > 0 ? vCentre / spots.Count : Vector3.zero;
		FxTintColor tint = GetComponent<FxTintColor>();
		if (tint != null)
			tint.SetColorDirect(c);
		m_fEndTime = bTimed ? Time.time + m_Duration : -1f;
	}

	void Update()
	{
		if (m_fEndTime >= 0f && Time.time >= m_fEndTime)
		{
			m_fEndTime = -1f;
			ZDestroy.Destroy(gameObject);
		}
	}
}
