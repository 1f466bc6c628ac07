/*
 * Fires a named Animator trigger on descendants, either on every Animator except one on this
 * object or only on Animators that sit on Body objects.
 */
using UnityEngine;

public class TriggerListener : MonoBehaviour
{
	public void TriggerChildren(string triggerName)
	{
		foreach (Animator animator in GetComponentsInChildren<Animator>())
		{
			// GetComponentsInChildren also returns this object's own Animator, which this check
			// leaves out.
			if (animator.gameObject != base.gameObject)
			{
				animator.SetTrigger(triggerName);
			}
		}
	}

	public void TriggerBodies(string triggerName)
	{
		foreach (Body body in GetComponentsInChildren<Body>())
		{
			Animator animator = body.GetComponent<Animator>();
			if (animator != null)
			{
				animator.SetTrigger(triggerName);
			}
		}
	}
}
