/*
 * Holds at most one puzzle to play next, with its level index and viral-gate flag. Setting a
 * puzzle replaces any earlier one, and popping returns it once and clears it, so a second pop
 * returns null.
 */
using UnityEngine;

public class QueuedPuzzle
{
	public QueuedPuzzle(int nLevelIndex, bool bViralGate)
	{
		this.nLevelIndex = nLevelIndex;
		this.bViralGate = bViralGate;
	}

	public int nLevelIndex { get; private set; }
	public bool bViralGate { get; private set;}
}

public class PuzzleToPuzzleFlowManager : MonoBehaviour
{
	public static PuzzleToPuzzleFlowManager instance { get; private set; }


	private QueuedPuzzle m_pQueuedPuzzle = null;
	
	void Awake()
	{
		instance	= this;
	}
	
	public void		SetQueuedPuzzle(int nLevelIndex, bool bViralGate)
	{
		m_pQueuedPuzzle = new QueuedPuzzle(nLevelIndex, bViralGate);
	}
	
	public QueuedPuzzle		PopQueuedPuzzle()
	{
		var pQueuedPuzzle = m_pQueuedPuzzle;
		m_pQueuedPuzzle = null;
		return pQueuedPuzzle;
	}
}
