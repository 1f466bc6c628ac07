/*
 * Drives the restaurant scene's animator from game events: customer arrival, sous-chef activation,
 * path walking and animation events each set a trigger or bool, and the door opens either from the
 * path follower or from an animation event. OnEnable publishes the instance through the static get
 * and registers the listeners, and OnDisable clears both. The kitchen flag it keeps also picks
 * which anchor round-over effects use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Restaurant : MonoBehaviour
{
	public Animator			m_AnimatedScene;	// scene parent attached to animator with animations for this gameobjects (and children)
	public Animator			m_DoorAnimator;
	public Transform		m_RoundOverCelebrationAnchor;
	public Transform		m_SousChefPowerupPositionAnchor;
	public Transform		m_SousChefPowerupKitchenPositionAnchor;


	public static Restaurant	get		{get; private set;}

	public bool		IsKitchenVisible {get{ return m_bShowKitchen; }}

	public Transform		roundOverSousAnchor 
	{
		get
		{
			// Reads the flag, which flips as soon as the sous chef is enabled, one second before
			// the animator's Kitchen bool follows.
			return !IsKitchenVisible ? m_SousChefPowerupPositionAnchor : m_SousChefPowerupKitchenPositionAnchor;
		}
	}

	ZEventBank		m_EventBank		= null;
	bool			m_bShowKitchen	= false;


	void		Start()
	{
		SetupCustomerOrderCamera();
	}

	void		OnEnable()
	{
		get = this;

		m_EventBank = new ZEventBank(
			 ZEventBank.Listener<CollectibleUpdateEvent>( OnCollectibleUpdateEvent )
			,ZEventBank.Listener<PathFollowerEvent>( OnPathFollowerEvent )
			,ZEventBank.Listener<AnimatorEvent>( OnAnimatorEvent )
			);
	}

	void		OnDisable()
	{
		get	= null;

		m_EventBank.RemoveAll();
	}

	void OnCollectibleUpdateEvent(CollectibleUpdateEvent e)
	{
		if (e.collectible.isCustomer)
		{
			switch( e.action )
			{
				case CollectibleUpdateEvent.eAction.queued:						m_AnimatedScene.SetTrigger("CustomerEnter");						break;
			}
		} 
		else if (e.collectible.isSousChef)
		{
			switch( e.action )
			{
				case CollectibleUpdateEvent.eAction.enabled:
				{
					if (m_AnimatedScene != null)
					{
						// Each enable event toggles the view, so a second one switches back.
						m_bShowKitchen = !m_bShowKitchen;
						StartCoroutine( crShowKitchen( m_bShowKitchen, 1.0f ) );
					}
				} break;
			}
		}
	}

	IEnumerator		crShowKitchen( bool bShow, float fDelay )
	{
		yield return new WaitForSeconds(fDelay);

		m_AnimatedScene.SetBool("Kitchen", bShow );
	}

	void		SetupCustomerOrderCamera()
	{
		// Start runs after OnEnable, so the puzzle singleton must already exist; service levels
		// start with the camera at the door.
		if (Puzzle.get.puzzleLevelData.isService)
		{
			m_AnimatedScene.SetTrigger("JumpToDoor");
		}
	}

	void OnPathFollowerEvent( PathFollowerEvent e )
	{
		switch (e.action)
		{
			case PathFollowerEvent.eActions.beginWalk:
			{
				m_AnimatedScene.SetTrigger("PanToDoor");
			} break;
		
			case PathFollowerEvent.eActions.destroyed:
			{
				m_AnimatedScene.SetTrigger("PanToKitchen");
				TriggerDoorOpen();
			} break;
		}
	}

	/// <summary>
	/// Animator event names map to case numbers here.
	/// </summary>
	static Dictionary<string,int> animatorEvents = new Dictionary<string, int>(1) 
	{
		{ "CustomerEnterDoorOpen",	0 }
	};


	void OnAnimatorEvent(AnimatorEvent e)
	{
		string				evt		= e.animatorEvent;
		int					index;

		// Unknown or null event names are ignored.
		if ( evt != null && Restaurant.animatorEvents.TryGetValue( evt, out index ) )
		{
			switch (index)
			{
				case 0:		TriggerDoorOpen();	break;
			}
		}
	}

	void TriggerDoorOpen()
	{
		if (m_DoorAnimator)
		{
			m_DoorAnimator.SetTrigger("open");
		}
	}
}
