using UnityEngine;

/// <summary>
/// Asks UIGlobal to fly an object from one transform to another, under tParent. Raise it and wait
/// for done, or run UIGlobal.crAnimateToTarget with it. When the object reaches the target its
/// AnimationConnector gets "AnimateToTargetReachedTargetEvent" and AnimateToTargetCompleteEvent is
/// raised.
/// </summary>
public class AnimateToTargetEvent : ZGameEvent
{
	public enum eAnimType
	{
		BubbleToPuzzlePiece,
		PuzzleToHUDAB,
		HUDToPuzzle_doggybagreward
	}

	/// <param name="bDestroyWhenDone">The animated object is destroyed at the end.</param>
	/// <param name="bScaleIn">The object grows from zero to its size as it leaves the start.</param>
	public AnimateToTargetEvent(GameObject goAnimated, Transform tFrom, Transform tTo, Transform tSpace, eAnimType eType, bool bDestroyWhenDone = true, bool bScaleIn = true)
	{
		go = goAnimated;
		tStart = tFrom;
		tEnd = tTo;
		tParent = tSpace;
		animType = eType;
		destroyWhenDone = bDestroyWhenDone;
		scaleIn = bScaleIn;
	}

	public GameObject go { get; private set; }
	public Transform tStart { get; private set; }
	public Transform tEnd { get; private set; }
	public Transform tParent { get; private set; }
	public eAnimType animType { get; private set; }
	public bool destroyWhenDone { get; private set; }
	public bool scaleIn { get; private set; }
	/// <summary>
	/// The start and end are both on the puzzle, so the object keeps the puzzle's layer.
	/// </summary>
	public bool onPuzzle { get; set; }
	public AnimationConnector animationConnector { get; set; }
	public bool done { get; set; }
}
