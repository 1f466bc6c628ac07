using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The player's chef: wears the user's head and chef hat, walks the map and reacts to
/// ChefRequestAnimEvents in the restaurant, e.g. putting a doggy bag on the counter.
/// </summary>
public class Chef : Body
{
	public enum eParams
	{
		Invalid = -1,
		MapWalk = 0,
		RoundOver,
		Hop,
		ReactionCheer,
		PlaceDoggyBag,
	}

	// Animator event on the chef that lets go of the held prop onto the counter.
	private const string sCounterDropEvent = "CounterDrop";

	private List<int> m_AnimatorParams;
	private GameObject m_HeldProp;

	protected override void Awake()
	{
		base.Awake();
		m_AnimatorParams = AIUtils.ConstructAnimatorParamsLookupFromEnum<eParams>();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		ZEventSystem.AddListener<ChefRequestAnimEvent>(OnChefRequestAnimEvent);
		ZEventSystem.AddListener<AnimatorEvent>(OnAnimatorEvent);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		ZEventSystem.RemoveListener<ChefRequestAnimEvent>(OnChefRequestAnimEvent);
		ZEventSystem.RemoveListener<AnimatorEvent>(OnAnimatorEvent);
	}

	public void ParamSet(eParams param, bool bValue)
	{
		if (m_Animator != null)
		{
			m_Animator.SetBool(m_AnimatorParams[(int)param], bValue);
		}
	}

	public void ParamSetTrigger(eParams param)
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(m_AnimatorParams[(int)param]);
		}
	}

	/// <summary>
	/// Clears the head's accessories and, when shown, puts on the given hat (an outfit's) or the
	/// plain chef hat.
	/// </summary>
	public void ShowChefHat(bool bShow, GameObject pfHat)
	{
		HeadBase pHead = headBase;
		if (pHead == null)
		{
			return;
		}

		pHead.RemoveAllAccessaries();
		if (bShow)
		{
			if (pfHat != null)
			{
				pHead.AddAccessary(pfHat);
			}
			else
			{
				pHead.AddAccessary(HeadBase.eHeadAccesories.pf_hat_chef);
			}
		}
	}

	/// <summary>
	/// Plays the requested animation; a prop comes into the chef's right hand first (an earlier
	/// one still held is dropped on the counter).
	/// </summary>
	void OnChefRequestAnimEvent(ChefRequestAnimEvent e)
	{
		if (e.pfProp != null)
		{
			DropHeldProp();
			m_HeldProp = Attach(e.pfProp, Attachment.joints.r_prop_joint);
		}
		ParamSetTrigger(e.anim);
	}

	void OnAnimatorEvent(AnimatorEvent e)
	{
		if (e.gameObject == gameObject && e.animatorEvent == sCounterDropEvent)
		{
			DropHeldProp();
		}
	}

	void DropHeldProp()
	{
		if (m_HeldProp != null)
		{
			RemoveProp(m_HeldProp.transform);
			ZEventSystem.Raise(new CounterDropEvent(m_HeldProp));
		}
		m_HeldProp = null;
	}
}
