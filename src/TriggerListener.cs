using UnityEngine;

public class TriggerListener : MonoBehaviour
{
	public void TriggerChildren(string triggerName)
	{
		Animator[] componentsInChildren = GetComponentsInChildren<Animator>();
		Animator[] array = componentsInChildren;
		foreach (Animator animator in array)
		{
			// The Animator on this object itself is excluded; only child objects are triggered.
			if (animator.gameObject != base.gameObject)
			{
				animator.SetTrigger(triggerName);
			}
		}
	}

	public void TriggerBodies(string triggerName)
	{
		// Only Bodies that have an Animator on the same object are triggered; the listener's own
		// object is not excluded here.
		Body[] componentsInChildren = GetComponentsInChildren<Body>();
		Body[] array = componentsInChildren;
		foreach (Body body in array)
		{
			Animator component = body.GetComponent<Animator>();
			if (component != null)
			{
				component.SetTrigger(triggerName);
			}
		}
	}
}
