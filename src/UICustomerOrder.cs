using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A customer's order bubble: one slot for each order (sub) with the wanted piece's icon and how
/// many are still wanted, ticked when done. It follows CollectibleUpdateEvent of its collectible.
/// </summary>
public class UICustomerOrder : MonoBehaviour
{
	[Serializable]
	public class Slot
	{
		public GameObject m_Root;
		public Transform m_IconParent;
		public UILabel m_Count;
		public GameObject m_Check;
	}

	public List<Slot> m_Slots = new List<Slot>();
	/// <summary>
	/// Shown on the bubble of the first customer of an order.
	/// </summary>
	public GameObject m_FirstCustomer;
	/// <summary>
	/// Seconds the bubble's closing takes before it may be destroyed.
	/// </summary>
	public float m_CloseTime = 0.5f;

	public Collectible collectible { get; private set; }
	public Actor actor { get; private set; }

	private List<Collectible.sub> m_Subs = new List<Collectible.sub>();
	private float m_fBusyUntil;
	private ZEventBank m_EventBank;

	public void Setup(Collectible c, List<Collectible.sub> subs, bool bFirstCustomer, Actor oActor)
	{
		collectible = c;
		actor = oActor;
		m_Subs = subs != null ? new List<Collectible.sub>(subs) : new List<Collectible.sub>();
		UIGlobal.setActiveSafe(m_FirstCustomer, bFirstCustomer);
		for (int i = 0; i < m_Slots.Count; ++i)
		{
			Slot slot = m_Slots[i];
			bool bUsed = i < m_Subs.Count;
			UIGlobal.setActiveSafe(slot.m_Root, bUsed);
			if (!bUsed || slot.m_IconParent == null)
				continue;
			UIGlobal.DestroyChildren(slot.m_IconParent.gameObject);
			GameObject piece = null;
			foreach (GameObject pf in m_Subs[i].subRequirement.prefabList)
			{
				piece = pf;
				break;
			}
			PuzzlePieceIcon icon = piece != null ? piece.GetComponent<PuzzlePieceIcon>() : null;
			if (icon != null && icon.m_IconPrefab != null)
				Prefabber.Build(icon.m_IconPrefab, slot.m_IconParent, true, false);
		}
		Refresh();
	}

	/// <summary>
	/// Waits until the bubble's closing has played, then destroys it (if it is still there).
	/// </summary>
	public IEnumerator DestroyWhenAble()
	{
		m_fBusyUntil = Mathf.Max(m_fBusyUntil, Time.time + m_CloseTime);
		while (this != null && Time.time < m_fBusyUntil)
			yield return null;
		if (this != null)
			ZDestroy.Destroy(gameObject);
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(ZEventBank.Listener<CollectibleUpdateEvent>(OnCollectibleUpdateEvent));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnCollectibleUpdateEvent(CollectibleUpdateEvent e)
	{
		if (e.collectible == collectible)
			Refresh();
	}

	private void Refresh()
	{
		for (int i = 0; i < m_Slots.Count && i < m_Subs.Count; ++i)
		{
			Collectible.sub sub = m_Subs[i];
			UIGlobal.setLabelTextSafe(m_Slots[i].m_Count, sub.left.ToString());
			UIGlobal.setActiveSafe(m_Slots[i].m_Count, !sub.subComplete);
			UIGlobal.setActiveSafe(m_Slots[i].m_Check, sub.subComplete);
		}
	}
}
