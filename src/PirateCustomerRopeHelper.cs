/*
 * While enabled, listens for AnimatorEvent broadcasts and relays three pirate event names to
 * m_Animator as triggers with the pirate_ prefix dropped. Null names and any other names are
 * ignored.
 */
using UnityEngine;

public class PirateCustomerRopeHelper : MonoBehaviour
{
	/// <summary>
	/// Registration is paired with removal in OnDisable, so a disabled helper stops reacting to
	/// events.
	/// </summary>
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
		if (animatorEvent != null)
		{
			switch (animatorEvent)
			{
			case "pirate_enter_to_wait1_swingin":
				m_Animator.SetTrigger("enter_to_wait1_swingin");
				break;
			case "pirate_enter_to_wait2_swingin":
				m_Animator.SetTrigger("enter_to_wait2_swingin");
				break;
			case "pirate_wait1_stabbag_exit":
				m_Animator.SetTrigger("wait1_stabbag_exit");
				break;
			}
		}
	}
	public Animator m_Animator;
}
