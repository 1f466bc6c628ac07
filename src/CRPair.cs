using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A board coordinate: column and row. Row 0 is the top row, so "up" is a lower row number.
/// </summary>
[Serializable]
public struct CRPair
{
	public int col;
	public int row;

	/// <summary>
	/// Directions clockwise from the top, one step of 45 degrees each, so the four sides are two
	/// values apart.
	/// </summary>
	public enum eRelatives
	{
		top,
		topRight,
		right,
		bottomRight,
		bottom,
		bottomLeft,
		left,
		topLeft,
		notAdjacent,
	}

	public static readonly CRPair zero = new CRPair(0, 0);
	public static readonly CRPair up = new CRPair(0, -1);
	public static readonly CRPair down = new CRPair(0, 1);
	public static readonly CRPair left = new CRPair(-1, 0);
	public static readonly CRPair right = new CRPair(1, 0);

	// Offsets indexed by eRelatives
	static readonly CRPair[] ms_RelativeOffsets = new CRPair[]
	{
		new CRPair(0, -1), new CRPair(1, -1), new CRPair(1, 0), new CRPair(1, 1),
		new CRPair(0, 1), new CRPair(-1, 1), new CRPair(-1, 0), new CRPair(-1, -1),
	};

	/// <summary>All eight neighbours.</summary>
	public static readonly List<CRPair> m_Relatives = new List<CRPair>(ms_RelativeOffsets);
	/// <summary>The four side neighbours: top, right, bottom, left.</summary>
	public static readonly List<CRPair> m_Sides = new List<CRPair> { up, right, down, left };

	public CRPair(int nCol, int nRow)
	{
		col = nCol;
		row = nRow;
	}

	public CRPair(CRPair cr)
	{
		col = cr.col;
		row = cr.row;
	}

	/// <summary>
	/// Parses "col,row" (spaces allowed); a missing or bad part reads as 0.
	/// </summary>
	public CRPair(string s)
	{
		col = 0;
		row = 0;
		if (string.IsNullOrEmpty(s))
			return;
		string[] parts = s.Split(',', ';', ' ');
		int n = 0;
		foreach (string part in parts)
		{
			if (part.Trim().Length == 0)
				continue;
			int v;
			int.TryParse(part.Trim(), out v);
			if (n == 0) col = v;
			else if (n == 1) row = v;
			n++;
		}
	}

	public Vector2 asVector { get { return new Vector2(col, row); } }

	/// <summary>Manhattan length of this offset.</summary>
	public int pathDist { get { return Mathf.Abs(col) + Mathf.Abs(row); } }

	public static CRPair GetRelative(eRelatives e)
	{
		return (e == eRelatives.notAdjacent) ? zero : ms_RelativeOffsets[(int)e];
	}

	/// <summary>The direction of this offset when it is a single step, else notAdjacent.</summary>
	public eRelatives Relative()
	{
		for (int i = 0; i < ms_RelativeOffsets.Length; i++)
		{
			if (ms_RelativeOffsets[i] == this)
				return (eRelatives)i;
		}
		return eRelatives.notAdjacent;
	}

	/// <summary>Rotation about z, in degrees, that turns an up-facing object to face e.</summary>
	public static float GetAngle(eRelatives e)
	{
		return (e == eRelatives.notAdjacent) ? 0f : -45f * (int)e;
	}

	/// <summary>True for the eight neighbours, diagonals included.</summary>
	public bool IsAdjacent(CRPair cr)
	{
		int dc = Mathf.Abs(cr.col - col);
		int dr = Mathf.Abs(cr.row - row);
		return Mathf.Max(dc, dr) == 1;
	}

	public bool IsOnDiagonal(CRPair cr)
	{
		int dc = Mathf.Abs(cr.col - col);
		int dr = Mathf.Abs(cr.row - row);
		return dc != 0 && dc == dr;
	}

	/// <summary>Every coordinate of the inclusive rectangle, row by row.</summary>
	public static IEnumerable<CRPair> BlockSet(CRPair crMin, CRPair crMax)
	{
		int c0 = Mathf.Min(crMin.col, crMax.col), c1 = Mathf.Max(crMin.col, crMax.col);
		int r0 = Mathf.Min(crMin.row, crMax.row), r1 = Mathf.Max(crMin.row, crMax.row);
		for (int r = r0; r <= r1; r++)
			for (int c = c0; c <= c1; c++)
				yield return new CRPair(c, r);
	}

	public static CRPair operator +(CRPair a, CRPair b) { return new CRPair(a.col + b.col, a.row + b.row); }
	public static CRPair operator -(CRPair a, CRPair b) { return new CRPair(a.col - b.col, a.row - b.row); }
	public static CRPair operator -(CRPair a) { return new CRPair(-a.col, -a.row); }
	public static CRPair operator *(CRPair a, int n) { return new CRPair(a.col * n, a.row * n); }
	public static bool operator ==(CRPair a, CRPair b) { return a.col == b.col && a.row == b.row; }
	public static bool operator !=(CRPair a, CRPair b) { return !(a == b); }

	public override bool Equals(object obj) { return obj is CRPair && (CRPair)obj == this; }
	public override int GetHashCode() { return (col * 397) ^ row; }
	public override string ToString() { return col + "," + row; }
}
