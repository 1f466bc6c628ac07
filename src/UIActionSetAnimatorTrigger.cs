/*
 * Sets the named trigger on the assigned Animator and finishes at once.
 */
using UnityEngine;
using System.Collections;

public class UIActionSetAnimatorTrigger : UIAction {

	public Animator		m_Animator;
	public string		m_Trigger;

	public override IEnumerator Execute()
	{
		m_Animator.SetTrigger( m_Trigger );
		yield break;
	}
}
