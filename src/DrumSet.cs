/*
 * Turns drum animator events arriving through the event system into a trigger plus a "counter"
 * integer on this object's Animator, choosing still, loop or fill and variant 1 or 2.
 */
using UnityEngine;

public class DrumSet : MonoBehaviour
{
	private Animator m_Animator;

	private void Awake()
	{
		m_Animator = GetComponent<Animator>();
		if (m_Animator == null)
		{
			// Without an Animator there is nothing to drive, so the component removes itself.
			Object.Destroy(this);
		}
	}

	private void OnEnable()
	{
		ZEventSystem.AddListener<AnimatorEvent>(OnAnimatorEvent);
	}

	private void OnDisable()
	{
		ZEventSystem.RemoveListener<AnimatorEvent>(OnAnimatorEvent);
	}

	private void OnAnimatorEvent(AnimatorEvent e)
	{
		string animatorEvent = e.animatorEvent;
		if (animatorEvent == null)
		{
			return;
		}
		switch (animatorEvent)
		{
		case "drums_trigger_still":
			SetDrumTrigger("still");
			break;
		case "drums_trigger_loop1":
			SetDrumTrigger("loop", 1);
			break;
		case "drums_trigger_loop2":
			SetDrumTrigger("loop", 2);
			break;
		case "drums_trigger_fill1":
			SetDrumTrigger("fill", 1);
			break;
		case "drums_trigger_fill2":
			SetDrumTrigger("fill", 2);
			break;
		}
	}

	/// <summary>
	/// Example: "drums_trigger_fill2" sets trigger "fill" and counter 2, while "still" leaves the
	/// default counter of 0.
	/// </summary>
	private void SetDrumTrigger(string triggerName, int counterValue = 0)
	{
		m_Animator.SetTrigger(triggerName);
		m_Animator.SetInteger("counter", counterValue);
	}
}
