/*
 * Listens for animator events and acts on the Body found among this object's children when an
 * event name matches one set in the inspector. A destroy event removes all props from the body. A
 * pickup event attaches either an existing prop or a new copy of a prefab to a joint and can reset
 * its local transform. A drop event puts the existing prop back under its old parent, or destroys
 * the spawned copy. The Body lookup is cached after the first try and cleared on disable.
 */
using UnityEngine;

public class PropListener : MonoBehaviour
{
	public string					m_DestroyPropsAnimationEvent;
	public PropPickupInfo			m_PickupInfo;

	/// <summary>
	/// Set once the child lookup has run, so a missing Body is not searched for again on every
	/// event.
	/// </summary>
	private bool					m_bCheckedBody;
	private Body					m_Body;

	[System.Serializable]
	public class PropPickupInfo
	{
		public string 					m_PickupAnimationEvent;
		public string					m_DropAnimationEvent;
		public GameObject				m_Prop;
		public GameObject				m_PropPrefab;
		public Body.Attachment.joints	m_AttachJoint;
		public bool						m_ResetLocalPositionOnAttach		= true;
		public Vector3					m_AttachResetLocalPosition			= Vector3.zero;
		public bool						m_ResetLocalRotationOnAttach		= true;
		public Vector3					m_AttachResetLocalEulerAngles		= Vector3.zero;
		public Vector3					m_AttachResetLocalScale				= Vector3.one;
		public bool						m_ResetLocalScaleOnAttach			= false;
		public bool						m_ResetTransformOnDrop				= false;
		/// <summary>
		/// Parent the existing prop had at pickup, restored when it is dropped.
		/// </summary>
		[HideInInspector] public Transform	m_PreviousParent				= null;
		[HideInInspector] public GameObject	m_CreatedPropObject				= null;
	}

	private void OnEnable()
	{
		ZEventSystem.AddListener<AnimatorEvent>(OnAnimatorEvent);
	}

	private void OnDisable()
	{
		ZEventSystem.RemoveListener<AnimatorEvent>(OnAnimatorEvent);

		// Clearing the cache makes the first event after re-enabling search the hierarchy again,
		// so a Body added or replaced in the meantime is found.
		m_bCheckedBody = false;
		m_Body = null;
	}

	private void OnAnimatorEvent(AnimatorEvent e)
	{
		// Returning early on empty names stops an empty configured event name from matching.
		if (string.IsNullOrEmpty(e.animatorEvent))
		{
			return;
		}

		// These are separate ifs, so an event name set for several actions runs all of them in
		// order: destroy, then pickup, then drop.
		if (e.animatorEvent == m_DestroyPropsAnimationEvent)
		{
			Body b = GetBody();
			if (b != null)
			{
				b.DestroyAllProps();
			}
		}

		if (e.animatorEvent == m_PickupInfo.m_PickupAnimationEvent)
		{
			Body b = GetBody();
			if (b != null)
			{
				GameObject	attachOb = null;

				// An assigned existing prop takes precedence, and the prefab is spawned only when
				// no prop is set.
				if( m_PickupInfo.m_Prop != null)
				{
					attachOb = m_PickupInfo.m_Prop.gameObject;
					m_PickupInfo.m_PreviousParent = attachOb.transform.parent;
					b.Attach(attachOb.transform, m_PickupInfo.m_AttachJoint, false);
				}
				else if( m_PickupInfo.m_PropPrefab != null )
				{
					attachOb = b.Attach(m_PickupInfo.m_PropPrefab, m_PickupInfo.m_AttachJoint, 1.0f, false);
					m_PickupInfo.m_CreatedPropObject = attachOb;
				}

				if( attachOb != null )
				{
					if( m_PickupInfo.m_ResetLocalPositionOnAttach )
					{
						attachOb.transform.localPosition = m_PickupInfo.m_AttachResetLocalPosition;
					}

					if( m_PickupInfo.m_ResetLocalRotationOnAttach )
					{
						attachOb.transform.localEulerAngles = m_PickupInfo.m_AttachResetLocalEulerAngles;
					}

					if( m_PickupInfo.m_ResetLocalScaleOnAttach )
					{
						attachOb.transform.localScale = m_PickupInfo.m_AttachResetLocalScale;
					}
				}
			}
		}

		if (e.animatorEvent == m_PickupInfo.m_DropAnimationEvent)
		{
			Body b = GetBody();
			if (b != null && m_PickupInfo.m_Prop != null)
			{
				b.RemoveProp(m_PickupInfo.m_Prop.transform);
				Transform t =m_PickupInfo.m_Prop.transform;
				t.parent = m_PickupInfo.m_PreviousParent;

				if (m_PickupInfo.m_ResetTransformOnDrop)
				{
					AIUtils.ResetLocal(t);
				}
			}
			else if (b != null && m_PickupInfo.m_CreatedPropObject != null)
			{
				ZDestroy.Destroy(m_PickupInfo.m_CreatedPropObject, 0.0f, true);
			}
		}
	}

	private Body GetBody()
	{
		if (!m_bCheckedBody)
		{
			m_Body = this.GetComponentInChildren<Body>();
			m_bCheckedBody = true;
		}

		return m_Body;
	}
}
