using System;
using System.Collections.Generic;

/// <summary>
/// One step of an in-puzzle tutorial (see Puzzle.crFTUE).
/// </summary>
[Serializable]
public class PuzzleFTUESteps
{
	public enum eSteps
	{
		/// <summary>Shows a swap (m_BoardCoords, or the best move) and waits until a move is made.</summary>
		hintFTUE,
		/// <summary>Like hintFTUE; only the two pieces of the swap can be touched.</summary>
		swapFTUE,
		/// <summary>Shows the instructions for m_Duration seconds.</summary>
		dialog,
		unlockAndSelectPowerup,
		selectPowerup,
		usePowerup,
	}

	public eSteps m_Step;
	/// <summary>The powerup the step teaches (its inventory ID).</summary>
	public string m_Powerup;
	/// <summary>Cells as "col row", split by commas (a swap's two cells, or the cells left lit).</summary>
	public string m_BoardCoords;
	/// <summary>Cells a powerup may be used on, each "col row".</summary>
	public List<string> m_BoardSpots = new List<string>();
	public string m_Text;
	public float m_Duration = 2f;
}
