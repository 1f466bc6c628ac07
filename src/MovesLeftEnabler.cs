/*
 * On Awake, for untimed puzzles only, activates each listed object whose unlock count is below the
 * moves left at goal. A missing puzzle, level data or progress event leaves every object as it
 * was.
 */
using Random = UnityEngine.Random;
using System.Collections.Generic;
using UnityEngine;

public class MovesLeftEnabler : MonoBehaviour
{
	[System.Serializable]
	public class MoveUnlockObject
	{
		public GameObject disabledObject;
		public int moveUnlockCount;
	}

	public List<MoveUnlockObject> m_UnlockObjects;

	void Awake()
	{
		Puzzle pPuzzle = Puzzle.get;
		if (pPuzzle == null)
			return;

		PuzzleLevelData pPLD = pPuzzle.puzzleLevelData;
		if (pPLD == null || pPLD.isTimed)
			return;

		PuzzleProgressEvent pProgressEvent = pPuzzle.progressEvent;
		if (pProgressEvent == null)
			return;

		int nMovesLeftAchieved = pProgressEvent.movesTimeLeftAtGoalAchieved;

		foreach (MoveUnlockObject pMUObj in m_UnlockObjects)
		{
			// The comparison is strict: with 5 moves left, an entry of 5 stays off and an entry of
			// 4 turns on.
			if (nMovesLeftAchieved > pMUObj.moveUnlockCount)
				pMUObj.disabledObject.SetActive(true);
		}
	}
}
