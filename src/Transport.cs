using System;
using System.Collections.Generic;

/// <summary>
/// A conveyor belt or a teleport: a chain of cells. A belt moves every spot on it one cell along
/// after each move; a teleport lets pieces fall from its first cell into its last.
/// </summary>
[Serializable]
public class Transport
{
	public enum eTypes
	{
		ConveyorBelt,
		Teleport,
	}

	/// <summary>One cell of the chain and its neighbours on it (a belt is a loop).</summary>
	public class data
	{
		public BoardCell boardCell;
		public data prev;
		public data next;
		/// <summary>Direction a piece comes in from / goes out to where the chain jumps.</summary>
		public CRPair crIn;
		public CRPair crOut;

		public void SetInOut(CRPair cIn, CRPair cOut)
		{
			crIn = cIn;
			crOut = cOut;
		}
	}

	public eTypes m_Type;
	/// <summary>The cells in order, each "col row".</summary>
	public List<string> m_Cells = new List<string>();

	public List<data> dataSet { get; private set; }

	public void Build()
	{
		dataSet = new List<data>();
		Puzzle puzzle = Puzzle.get;
		foreach (string s in m_Cells)
		{
			BoardCell bc = puzzle.GetBoardCell(new CRPair(s));
			if (bc == null || bc.offBoard)
				continue;
			data d = new data();
			d.boardCell = bc;
			dataSet.Add(d);
		}
		for (int i = 0; i < dataSet.Count; i++)
		{
			dataSet[i].next = dataSet[(i + 1) % dataSet.Count];
			dataSet[i].prev = dataSet[(i + dataSet.Count - 1) % dataSet.Count];
		}
	}
}
