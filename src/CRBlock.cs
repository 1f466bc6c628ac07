/*
 * An inclusive board rectangle held as two corners, where Set keeps min no greater than max on
 * each axis. Width, height and Contains count both edges, and enumeration is left to
 * CRPair.BlockSet.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An inclusive rectangle of board coordinates.
/// </summary>
public class CRBlock
{
	public CRPair min;
	public CRPair max;

	public CRBlock(CRPair crMin, CRPair crMax)
	{
		Set(crMin, crMax);
	}

	/// <summary>The smallest block holding every given coordinate.</summary>
	public CRBlock(IEnumerable<CRPair> crs)
	{
		bool bFirst = true;
		// An empty sequence runs no pass, so both corners keep their default (0,0), a one-cell
		// block at the origin.
		foreach (CRPair cr in crs)
		{
			if (bFirst)
			{
				min = cr;
				max = cr;
				bFirst = false;
				continue;
			}
			min = new CRPair(Mathf.Min(min.col, cr.col), Mathf.Min(min.row, cr.row));
			max = new CRPair(Mathf.Max(max.col, cr.col), Mathf.Max(max.row, cr.row));
		}
	}

	public void Set(CRPair crMin, CRPair crMax)
	{
		// Each axis is sorted on its own, so corners (5,1) and (2,4) give min (2,1) and max (5,4).
		min = new CRPair(Mathf.Min(crMin.col, crMax.col), Mathf.Min(crMin.row, crMax.row));
		max = new CRPair(Mathf.Max(crMin.col, crMax.col), Mathf.Max(crMin.row, crMax.row));
	}

	public void Set(CRBlock crb)
	{
		Set(crb.min, crb.max);
	}

	/// <summary>
	/// Both edges count, so a block with min equal to max is 1 wide.
	/// </summary>
	public int width { get { return max.col - min.col + 1; } }
	public int height { get { return max.row - min.row + 1; } }

	/// <summary>Every coordinate in the block, row by row.</summary>
	public IEnumerable<CRPair> cre { get { return CRPair.BlockSet(min, max); } }

	public bool Contains(CRPair cr)
	{
		return cr.col >= min.col && cr.col <= max.col && cr.row >= min.row && cr.row <= max.row;
	}

	public override bool Equals(object obj)
	{
		CRBlock o = obj as CRBlock;
		return o != null && o.min == min && o.max == max;
	}

	public override int GetHashCode() { return min.GetHashCode() * 31 + max.GetHashCode(); }
}
