using UnityEngine;

/// <summary>
/// Raised for an animation event fired by an animator: the object that holds the animator and the
/// event's name.
/// </summary>
public class AnimatorEvent : ZGameEvent
{
	public AnimatorEvent(GameObject go, string sEvent)
	{
		gameObject = go;
		animatorEvent = sEvent;
	}

	public GameObject gameObject { get; private set; }
	public string animatorEvent { get; private set; }
}
