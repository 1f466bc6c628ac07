/*
 * Places a two-cell exit on the puzzle board, covering a bottom cell and the cell above it. Setup
 * positions it at the bottom spot plus the prefab's local offset, then claims both spots. Destroy
 * releases the spots, spawns the door-break effect and removes the object. TriggerShake and
 * TriggerExitOpen fire animator triggers, and the latter also plays a door sound.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathExit : MonoBehaviour 
{
	public ParticleSystem m_DoorBreakEffect;
	public Animator m_Animator;

	//Initial Setup
	CRPair m_crBottom;
	CRPair m_crTop;

	public void Setup(GameObject pf, CRPair crBottom)
	{
		m_crBottom = crBottom;
		m_crTop = m_crBottom + CRPair.GetRelative(CRPair.eRelatives.top);

		//Position the Object
		BoardSpot spot = Puzzle.get.GetBoardSpot(m_crBottom);
		Vector3 position = spot.localPosition;
		position += pf.transform.localPosition;
		transform.localPosition = position;

		AddToBoard();
	}

	public CRPair coords { get { return m_crBottom; }  }

	public int length { get; set; }

	public void TriggerShake()
	{
		m_Animator.SetTrigger("shake");
	}

	public void TriggerExitOpen()
	{
		zAudioController.Play("PathDoorOpen");
		m_Animator.SetTrigger("exit");
	}

	private void AddToBoard()
	{
		BoardSpot topSpot = Puzzle.get.GetBoardSpot(m_crTop);
        BoardSpot bottomSpot = Puzzle.get.GetBoardSpot(m_crBottom);

        List<BoardSpot> spots = new List<BoardSpot>{ topSpot, bottomSpot };

		//if theres a gem, kill it (eg: making a pit in the middle of gems)
		if (topSpot.puzzlePiece != null)
		{
			// Both spots are handled the same way. A HasSPL piece is passed to crDisplacePiece
			// together with both spots; any other piece dies after its spot is forced to a path.
			if (topSpot.puzzlePiece.HasSPL)
			{
				StartCoroutine(PuzzlePiece.crDisplacePiece(topSpot.puzzlePiece, spots));
			}
			else
			{
				topSpot.ForceAddPath();
				topSpot.puzzlePiece.Die();
			}
		}
		if (bottomSpot.puzzlePiece != null)
		{
			if (bottomSpot.puzzlePiece.HasSPL)
			{
				StartCoroutine(PuzzlePiece.crDisplacePiece(bottomSpot.puzzlePiece, spots));
			}
			else
			{
				bottomSpot.ForceAddPath();
				bottomSpot.puzzlePiece.Die();
			}
		}

		//need this to prevent events on the better (eg: can't swap with pit)
		foreach (BoardCell cell in Puzzle.get.GetBoardCells(m_crTop, m_crBottom))
		{
			// customFilled is a counter, incremented here and decremented in RemoveFromBoard, so
			// overlapping claims on one cell stay balanced.
			if (cell != null) cell.customFilled += 1;
		}
    }

    private void RemoveFromBoard()
    {
		BoardSpot topSpot = Puzzle.get.GetBoardSpot(m_crTop);
        BoardSpot bottomSpot = Puzzle.get.GetBoardSpot(m_crBottom);
        topSpot.ClearPath();
		bottomSpot.ClearPath();

		foreach (BoardCell cell in Puzzle.get.GetBoardCells(m_crTop, m_crBottom))
		{
			if (cell != null) cell.customFilled -= 1;
		}
	}
	
	public void Destroy()
	{
		RemoveFromBoard();
		Prefabber.Build(m_DoorBreakEffect.gameObject, transform);
		ZDestroy.Destroy(gameObject);
	}
}
