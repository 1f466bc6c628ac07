/*
 * Counts work that listeners have started; isDone is true once every Start has a matching Finish.
 */
using UnityEngine;

public class PuzzlePreEnableNextMoveCheckEvent : ZGameEvent
{
	public PuzzlePreEnableNextMoveCheckEvent()
	{
	}

	public void Start()
	{
		m_nActive++;
	}

	public void Finish()
	{
		m_nActive--;
	}

	public bool isDone	{ get { return m_nActive == 0; } }

	private int m_nActive;
}
