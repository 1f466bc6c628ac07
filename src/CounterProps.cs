/*
 * Stacks dropped items on a counter and hands them to actors on animator cues. Each drop is
 * wrapped in a new holder, older holders shift by m_ItemOffset, and the oldest is destroyed once
 * the count passes m_MaxItems. Pickup events move the oldest holder's first child onto the actor's
 * chosen joint. Drops, and pickups that hand over a child, broadcast the new count in a
 * CounterPropUpdateEvent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using AI;

public class CounterProps : MonoBehaviour {
	public int m_MaxItems = 5;
	public Vector3 m_ItemOffset;
	public AnimationClip m_DoggyBagPulseEffect;

	private List<GameObject> m_Items;

    private static Dictionary<string, int> s_counterPickupEvents;

    public int Count
    {
        get
        {
            return m_Items.Count;
        }
    }

    /// <summary>
    /// Set to the most recently enabled instance and cleared when any instance is disabled.
    /// </summary>
    public static CounterProps get { get; private set; }

	void OnEnable () {
		// Each enable starts an empty list, so holders created earlier are no longer tracked.
		m_Items = new List<GameObject>();
        get = this;

		ZEventSystem.AddListener<AnimatorEvent>(OnAnimatorEvent);
		ZEventSystem.AddListener<CounterDropEvent>(OnCounterDropEvent);
		ZEventSystem.AddListener<AnimateToTargetCompleteEvent>(OnAnimateToTargetCompleteEvent);
		ZEventSystem.AddListener<EnvDimmerEvent>(OnEnvDimmerEvent);
	}

	void OnDisable () {
        get = null;

		ZEventSystem.RemoveListener<AnimatorEvent>(OnAnimatorEvent);
		ZEventSystem.RemoveListener<CounterDropEvent>(OnCounterDropEvent);
		ZEventSystem.RemoveListener<AnimateToTargetCompleteEvent>(OnAnimateToTargetCompleteEvent);
		ZEventSystem.RemoveListener<EnvDimmerEvent>(OnEnvDimmerEvent);
	}

	/// <summary>
	/// Items are hidden while the dimmer is on and shown when it is off.
	/// </summary>
	void OnEnvDimmerEvent (EnvDimmerEvent e) {
		foreach (GameObject item in m_Items) {
			item.SetActive(!e.enabled);
		}
	}
	
	void OnAnimatorEvent (AnimatorEvent e) {
		string animatorEvent = e.animatorEvent;

        if ( animatorEvent != null )
        {
            // Built once and shared by all instances; the value selects the joint in the switch
            // below.
            if ( s_counterPickupEvents == null )
                s_counterPickupEvents = new Dictionary<string,int> { 
                    { "CounterPickup", 0 },
                    { "CounterPickup_LeftHand", 1 },
                    { "CounterPickup_RootProp2", 2 }
                };

            int idx;
            if ( s_counterPickupEvents.TryGetValue(animatorEvent, out idx) )
            {
                switch ( idx )
                {
                    case 0: CounterPickup(e, Body.Attachment.joints.r_prop_joint); break;
                    case 1: CounterPickup(e, Body.Attachment.joints.l_prop_joint); break;
                    case 2: CounterPickup(e, Body.Attachment.joints.root_prop2); break;
                }
            }

        } else {
            return;
        }
	}

	/// <summary>
	/// Needs an Actor on the event's object and a held item; the oldest holder is destroyed either
	/// way, but the count is broadcast only if it had a child to hand over.
	/// </summary>
	void CounterPickup (AnimatorEvent e, Body.Attachment.joints attachJoint) {
		Actor actor = e.gameObject.GetComponent<Actor>();
		if (actor != null && m_Items.Count > 0) {
			GameObject item = AIUtils.PopFirst(m_Items);
			if (item != null && item.transform.childCount > 0) {
				Transform prop = item.transform.GetChild(0);
				actor.Attach(prop, attachJoint, false);
				prop.localPosition = Vector3.zero;
                prop.eulerAngles = Vector3.zero;
                ZEventSystem.Raise(new CounterPropUpdateEvent(this.Count));
			}

			ZDestroy.Destroy(item);
		}
	}

	public void DropItem (GameObject item) {

		// Items already inside a propHolder are ignored, so an item is never wrapped twice.
		if (item == null || (item.transform.parent != null && item.transform.parent.name == "propHolder")) {
			return;
		}

		GameObject parent = new GameObject("propHolder");
		parent.transform.parent = gameObject.transform;
		AIUtils.ResetLocal(parent.transform);

		item.transform.parent = parent.transform;
        item.transform.localPosition = Vector3.zero;
        // Snaps x and y to the nearest multiple of 180 and clears z: x = 170 becomes 180, y = 80
        // becomes 0.
        item.transform.eulerAngles = new Vector3(180f * Mathf.Round(item.transform.eulerAngles.x / 180f), 
                                                 180f * Mathf.Round(item.transform.eulerAngles.y / 180f),
                                                 0);

		// The newest holder sits at the counter's origin while each older one has moved one more
		// offset.
		foreach (GameObject it in m_Items) {
			it.transform.Translate(m_ItemOffset);
		}

		m_Items.Add(parent);
		if (m_Items.Count > m_MaxItems) {
			GameObject it = AIUtils.PopFirst(m_Items);
			ZDestroy.Destroy(it);
		}

        ZEventSystem.Raise(new CounterPropUpdateEvent(this.Count));
	}

    void OnCounterDropEvent(CounterDropEvent e)
    {
        DropItem(e.item);
    }

	void OnAnimateToTargetCompleteEvent (AnimateToTargetCompleteEvent e) {
		// When something finishes animating to this counter, the newest holder replays the pulse
		// clip; the Animation component and clip are added on first use, and rewinding restarts a
		// pulse already playing.
		if (e.tEnd == transform && m_Items.Count > 0 && m_DoggyBagPulseEffect != null) {
			string name = m_DoggyBagPulseEffect.name;
			GameObject item = AIUtils.Last(m_Items);
			var animation = item.GetComponent<Animation>();
			if (animation == null) {
				animation = item.AddComponent<Animation>();
				animation.AddClip(m_DoggyBagPulseEffect, name);
			}
			animation.Rewind(name);
			animation.Play(name);
		}
	}
}

public class CounterDropEvent : ZGameEvent {
    public GameObject item { get; private set; }

	public CounterDropEvent (GameObject item) {
		this.item = item;
	}
}

public class CounterPropUpdateEvent : ZGameEvent {
    public int itemCount { get; private set; }

    public CounterPropUpdateEvent(int count) {
        this.itemCount = count;
    }
}
