using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An animated character body (Actor, Chef): finds its joints by name, carries its head at the
/// neck and props at the joints, and tints its skin to match the head.
/// (This file sits in Characters/ because src/Body.cs holds Actor.)
/// </summary>
public class Body : MonoBehaviour
{
	/// <summary>
	/// A prefab to build at one of the body's joints, e.g. a chef's hat or a held prop.
	/// </summary>
	[Serializable]
	public class Attachment
	{
		/// <summary>
		/// Joint names; each is the name of a transform in the body's skeleton.
		/// </summary>
		public enum joints
		{
			neck_joint,
			torso_joint,
			r_prop_joint,
			l_prop_joint,
			root_prop1,
			root_prop2,
		}

		public GameObject	m_Prefab;
		public joints		m_Joint;
		public float		m_Scale = 1.0f;
	}

	public float			m_HeadScale = 1.0f;
	public List<Renderer>	m_SkinRenderers;		// tinted to the head's skin colour

	protected Animator		m_Animator;

	private HeadBase		m_Head;
	private List<Transform>	m_Props;
	private Dictionary<Attachment.joints, Transform> m_Anchors;

	public HeadBase headBase { get { return m_Head; } }

	protected virtual void Awake()
	{
		m_Animator = GetComponent<Animator>();
		m_Props = new List<Transform>();
		m_Anchors = new Dictionary<Attachment.joints, Transform>();
	}

	protected virtual void OnEnable()
	{
		// Bodies built at run time may get their Animator after Awake.
		if (m_Animator == null)
		{
			m_Animator = GetComponent<Animator>();
		}
	}

	protected virtual void OnDisable()
	{
		// A body leaving play forgets props that were destroyed meanwhile.
		if (m_Props != null)
		{
			m_Props.RemoveAll(p => p == null);
		}
	}

	public Animator GetAnimator()
	{
		if (m_Animator == null)
		{
			m_Animator = GetComponent<Animator>();
		}
		return m_Animator;
	}

	public void ApplyRootMotion(bool bApply)
	{
		GetAnimator().applyRootMotion = bApply;
	}

	#region Joints

	/// <summary>
	/// The transform named after the joint anywhere under the body; the body itself when the
	/// skeleton has no such joint.
	/// </summary>
	public Transform GetAnchor(Attachment.joints joint)
	{
		if (m_Anchors == null)
		{
			m_Anchors = new Dictionary<Attachment.joints, Transform>();
		}

		Transform t;
		if (!m_Anchors.TryGetValue(joint, out t) || t == null)
		{
			t = FindJoint(transform, joint.ToString());
			if (t == null)
			{
				t = transform;
			}
			m_Anchors[joint] = t;
		}
		return t;
	}

	static Transform FindJoint(Transform t, string sName)
	{
		foreach (Transform child in t)
		{
			if (child.name == sName)
			{
				return child;
			}
			Transform found = FindJoint(child, sName);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	#endregion

	#region Head

	/// <summary>
	/// Puts the head on the neck at m_HeadScale, replacing the current one. Attaching the head
	/// the body already wears does nothing unless bForce is set, which anchors it again.
	/// </summary>
	public void AttachHead(HeadBase pHead, bool bForce = false)
	{
		if (pHead == null || (pHead == m_Head && !bForce))
		{
			return;
		}

		if (m_Head != null && m_Head != pHead)
		{
			RemoveHead();
		}

		m_Head = pHead;
		RemoveProp(pHead.transform);
		pHead.Anchor(GetAnchor(Attachment.joints.neck_joint), m_HeadScale);
		pHead.gameObject.SetActive(true);
		UpdateSkinColor(pHead);
	}

	/// <summary>
	/// Takes the head off: a pooled head goes back to its pool, any other head is destroyed.
	/// </summary>
	public void RemoveHead()
	{
		if (m_Head == null)
		{
			return;
		}

		HeadBase pHead = m_Head;
		m_Head = null;
		if (pHead.pool != null)
		{
			pHead.deactivate();
		}
		else
		{
			ZDestroy.Destroy(pHead.gameObject);
		}
	}

	public void hideHead()
	{
		if (m_Head != null)
		{
			m_Head.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Tints the skin renderers to the head's skin and outline colours.
	/// </summary>
	public void UpdateSkinColor(HeadBase pHead)
	{
		if (pHead == null || m_SkinRenderers == null)
		{
			return;
		}

		foreach (Renderer r in m_SkinRenderers)
		{
			Material mat = r != null ? r.material : null;
			if (mat == null)
			{
				continue;
			}
			mat.SetColor("_Color", pHead.m_SkinColor);
			if (mat.HasProperty("_OutlineColor"))
			{
				mat.SetColor("_OutlineColor", pHead.m_SkinOutlineColor);
			}
		}
	}

	#endregion

	#region Props

	/// <summary>
	/// Builds each attachment's prefab at its joint.
	/// </summary>
	public void Attach(List<Attachment> attachments)
	{
		if (attachments == null)
		{
			return;
		}

		foreach (Attachment a in attachments)
		{
			if (a != null && a.m_Prefab != null)
			{
				Attach(a.m_Prefab, a.m_Joint, a.m_Scale);
			}
		}
	}

	/// <summary>
	/// Builds the prefab at the joint, scaled by fScale, and keeps it as a prop. With
	/// bKeepWorldPosition the copy keeps the prefab's world placement instead of the joint's.
	/// </summary>
	public GameObject Attach(GameObject pf, Attachment.joints joint, float fScale = 1.0f, bool bKeepWorldPosition = false)
	{
		if (pf == null)
		{
			return null;
		}

		Transform tAnchor = GetAnchor(joint);
		GameObject go = Prefabber.Build(pf, null);
		go.transform.SetParent(tAnchor, bKeepWorldPosition);
		if (!bKeepWorldPosition)
		{
			go.transform.localPosition = pf.transform.localPosition;
			go.transform.localRotation = pf.transform.localRotation;
		}
		go.transform.localScale = pf.transform.localScale * fScale;
		NGUITools.SetLayer(go, gameObject.layer);
		AddProp(go.transform);
		return go;
	}

	/// <summary>
	/// Moves an existing object onto the joint and keeps it as a prop.
	/// </summary>
	public void Attach(Transform t, Attachment.joints joint, bool bKeepWorldPosition = false)
	{
		if (t == null)
		{
			return;
		}

		t.SetParent(GetAnchor(joint), bKeepWorldPosition);
		AddProp(t);
	}

	void AddProp(Transform t)
	{
		if (m_Props == null)
		{
			m_Props = new List<Transform>();
		}
		// Heads are worn, not carried.
		if (t.GetComponent<HeadBase>() == null && !m_Props.Contains(t))
		{
			m_Props.Add(t);
		}
	}

	/// <summary>
	/// Stops keeping the most recent prop (it stays where it is); null when there is none.
	/// </summary>
	public Transform PopProp()
	{
		if (m_Props == null)
		{
			return null;
		}
		return m_Props.PopLast();
	}

	public void RemoveProp(Transform t)
	{
		if (m_Props != null)
		{
			m_Props.Remove(t);
		}
	}

	public void DestroyAllProps()
	{
		if (m_Props == null)
		{
			return;
		}

		foreach (Transform t in m_Props)
		{
			if (t != null)
			{
				ZDestroy.Destroy(t.gameObject);
			}
		}
		m_Props.Clear();
	}

	#endregion

	/// <summary>
	/// Readies the body for a respawn: props that animation events handed it are destroyed and the
	/// animator and event emitter let go of their controller until a new one is set.
	/// </summary>
	public void ResetMecanimEvents()
	{
		DestroyAllProps();

		Animator animator = GetAnimator();
		if (animator != null)
		{
			animator.runtimeAnimatorController = null;
		}

		MecanimEventEmitter emitter = GetComponent<MecanimEventEmitter>();
		if (emitter != null)
		{
			emitter.animatorController = null;
		}
	}
}
