using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A picture hidden under a rectangle of spots on a board reveal level; it is found when every
/// spot over it has been uncovered.
/// </summary>
public class BoardReveal
{
	public enum Type
	{
		Cookie,
		Donut,
		Pie,
		Cake,
	}

	public BoardReveal(Type eType, CRBlock block, GameObject go)
	{
		type = eType;
		this.block = block;
		gameObject = go;
	}

	public Type type { get; private set; }
	public CRBlock block { get; private set; }
	public GameObject gameObject { get; private set; }
	public bool revealed { get; private set; }

	/// <summary>True the first time every spot over the picture is uncovered.</summary>
	public bool TryReveal(Puzzle puzzle)
	{
		if (revealed)
			return false;
		foreach (CRPair cr in block.cre)
		{
			BoardSpot bs = puzzle.GetBoardSpot(cr);
			if (bs != null && bs.isHidden)
				return false;
		}
		revealed = true;
		return true;
	}
}
