using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of pieces that can appear at a spot, with their weights, and the board mods the spots
/// using the set start with. Levels name a set by m_ID in their map.
/// </summary>
[Serializable]
public class PuzzlePieceSet
{
	[Serializable]
	public class WeightedPiece
	{
		public GameObject m_Prefab;
		public float m_Weight = 1f;
		/// <summary>"KEY=value" pairs split by ';' (e.g. "QF=5" for a quick-fail bomb of 5 moves).</summary>
		public string m_Params;

		public WeightedPiece()
		{
		}

		public WeightedPiece(PuzzlePiece pp)
		{
			m_Prefab = (pp != null) ? pp.gameObject : null;
		}

		public PuzzlePiece puzzlePiece { get { return (m_Prefab != null) ? m_Prefab.GetComponent<PuzzlePiece>() : null; } }

		public bool TryGet(string sKey, out int nValue)
		{
			nValue = 0;
			if (string.IsNullOrEmpty(m_Params))
				return false;
			foreach (string sPair in m_Params.Split(';'))
			{
				string[] kv = sPair.Split('=');
				if (kv.Length == 2 && kv[0].Trim() == sKey)
					return int.TryParse(kv[1].Trim(), out nValue);
			}
			return false;
		}
	}

	/// <summary>What a spot of this set starts with besides its piece.</summary>
	[Serializable]
	public class BoardMods
	{
		public enum LockTypes
		{
			none,
			fixedType,
			changing,
		}

		/// <summary>No spot: nothing is drawn and nothing falls through.</summary>
		public bool m_OffBoard;
		/// <summary>A gap pieces fall through.</summary>
		public bool m_PassThru;
		/// <summary>A steel block: never breaks and holds no piece.</summary>
		public bool m_Steel;
		/// <summary>Layers of a breakable blocker standing in place of the piece.</summary>
		public int m_Blocker;
		/// <summary>Layers of jelly under the piece.</summary>
		public int m_Jelly;
		public bool m_Frosting;
		/// <summary>Layers of a case over the piece; an encased piece cannot move.</summary>
		public int m_Case;
		public LockTypes m_LockType;
		/// <summary>New pieces enter the board here.</summary>
		public bool m_Filler;
		/// <summary>Pieces cleared here score double.</summary>
		public int m_Multiply;
		/// <summary>Droppers that reach this spot are collected.</summary>
		public bool m_Basket;
		/// <summary>Hidden until a hit next to it reveals it (board reveal levels).</summary>
		public bool m_Hidden;
		public bool m_Fire;
	}

	public string m_ID;
	public List<WeightedPiece> m_Pieces = new List<WeightedPiece>();
	public BoardMods m_BoardMods = new BoardMods();
	/// <summary>Assistance may deal this set's pieces by pattern.</summary>
	public bool m_PatternEnabled = true;
}
