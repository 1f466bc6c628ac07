using UnityEngine;

/// <summary>
/// Raised by UIGlobal when an AnimateToTargetEvent animation has reached its target.
/// </summary>
public class AnimateToTargetCompleteEvent : ZGameEvent
{
	public AnimateToTargetCompleteEvent(GameObject goAnimated, Transform tTarget)
	{
		go = goAnimated;
		tEnd = tTarget;
	}

	public GameObject go { get; private set; }
	public Transform tEnd { get; private set; }
}
