/*
 * Collects the puzzle's hints, hands each the puzzle in Setup, then plays triggered hints one at a
 * time as a coroutine; Awake must build the list first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PuzzleHints : MonoBehaviour
{
    /// <summary>
    /// Raised by the constructor and lowered by the finalizer, so it counts live instances.
    /// </summary>
    public static int ms_nInstanceCount;

    public CompleteOrderHint m_CompleteOrder;
    private List<PuzzleHintData> m_Hints;
    private Puzzle m_Puzzle;
    private PuzzleHints()
    {
        ms_nInstanceCount++;
    }

    static PuzzleHints()
    {
    }

    ~PuzzleHints()
    {
        ms_nInstanceCount--;
    }


    void Awake()
    {
        m_Hints = new List<PuzzleHintData>();
        // The only hint; after ClearListeners empties the list, Setup and crPlayHints do nothing.
        m_Hints.Add(m_CompleteOrder);
    }

	public void Setup(Puzzle puzzle)
	{
		m_Puzzle = puzzle;

		foreach(PuzzleHintData hint in m_Hints) 
		{
			hint.Setup(puzzle);
		}
	}

	public void ClearListeners()
	{
		foreach(PuzzleHintData hint in m_Hints) 
		{
			hint.ClearListeners();
		}

		m_Hints.Clear();
	}

	public IEnumerator crPlayHints()
	{				
		foreach(PuzzleHintData hint in m_Hints) 
		{			
			if(hint.ShouldTrigger()) 
			{
				hint.Trigger();
				// Waits for this hint's step sequence to finish before checking the next hint.
				yield return StartCoroutine(m_Puzzle.crFTUE(hint.m_Steps));
			}
		}
	}
}
