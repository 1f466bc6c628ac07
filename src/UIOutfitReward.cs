/*
 * Outfit reward screen that fills its grid with one entry per chef outfit, marked owned or not,
 * and plays a coin-to-bank presentation. The crPresentCoins coroutine hides the buttons, head
 * models and other content, starts the presentation, and waits until an AnimatorEvent named
 * CoinPresentationFinished sets the shared flag, then waits a further 1.5 seconds. Without a
 * presentation object the flag is set at once and only the delay remains.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIOutfitReward : MonoBehaviour
{
	public GameObject m_OutfitRewardEntry = null;
	public UIGrid m_Grid = null;
	public GameObject m_CoinToBankPresentation = null;
	public GameObject m_DisableForPresentation = null;
	public GameObject m_CollectButton = null;
	public GameObject m_ChefShopButton = null;
	private ZEventBank m_EventBank;
	private bool m_bPresentationFinished = false;

	void Start()
	{
		// Clears existing children first, so entries from an earlier fill are not kept.
		UIGlobal.DestroyChildren(m_Grid.gameObject);

		foreach (ChefShopManager.ChefOutfit pOutfit in ChefShopManager.Get.m_ChefOutfits)
		{
			GameObject pNewRewardEntry = NGUITools.AddChild(m_Grid.gameObject, m_OutfitRewardEntry);
			UIOutfitRewardEntry pRewardEntry = pNewRewardEntry.GetComponentInChildren<UIOutfitRewardEntry>();
			if (pRewardEntry != null)
			{
				pRewardEntry.setup(pOutfit, zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, pOutfit.m_Identifier));
			}
		}
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
				ZEventBank.Listener<AnimatorEvent>(OnAnimatorEvent));
	}
	
	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	private void DisableButtons()
	{
		UIGlobal.setActiveSafe(m_CollectButton, false);
		UIGlobal.setActiveSafe(m_ChefShopButton, false);
	}

	public IEnumerator crPresentCoins(int nCoins)
	{
		DisableButtons();

		if (m_CoinToBankPresentation != null)
		{
			m_bPresentationFinished = false;
			UIGlobal.setActiveSafe(m_DisableForPresentation, false);
			if (m_Grid != null)
			{
				UIOutfitRewardEntry[] pEntries = m_Grid.GetComponentsInChildren<UIOutfitRewardEntry>();
				if (pEntries != null)
				{
					foreach (UIOutfitRewardEntry oEntry in pEntries)
					{
						oEntry.disableHead();
					}
				}
			}

			m_CoinToBankPresentation.SetActive(true);
		}
		else
		{
			m_bPresentationFinished = true;
		}

		// Polls once per frame. The flag only turns true through OnAnimatorEvent, whose listener
		// exists only while the component is enabled.
		while (!m_bPresentationFinished)
		{
			yield return null;
		}
		
		yield return new WaitForSeconds(1.5f);
	}

	private void OnAnimatorEvent(AnimatorEvent e)
	{
		string e_EventMessage = e.animatorEvent;
		switch (e_EventMessage)
		{
			case "CoinPresentationFinished":
			{
				m_bPresentationFinished = true;
				break;
			}
		}
	}
}
