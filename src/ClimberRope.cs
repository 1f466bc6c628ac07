using System;
using UnityEngine;

public class ClimberRope : MonoBehaviour
{
	public CRPair coords { get; set; }
	public int length { get; set; }

	public Animator m_RopeAnimator;

	private void Start()
	{
		// Setup the animation time so they don't all look exactly the same
		AnimatorStateInfo asi;
		// During a transition the next state is used, so the random offset applies to the state
		// being entered.
		if ( m_RopeAnimator.IsInTransition(0) )
			asi = m_RopeAnimator.GetNextAnimatorStateInfo(0);
		else
			asi = m_RopeAnimator.GetCurrentAnimatorStateInfo(0);
		m_RopeAnimator.Play(asi.nameHash, 0, UnityEngine.Random.value);
	}

	public void TriggerRopeExit()
	{
		m_RopeAnimator.SetTrigger("exit");
	}

	public void SetLength(int length)
	{
		this.length = length;
		m_RopeAnimator.SetInteger("length", length);

		// Using local scale to turn us off because the reference may be sucked into prefab merge
		transform.localScale = (length <= 0) ? Vector3.zero : Vector3.one;
	}
}
