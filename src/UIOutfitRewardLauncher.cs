using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The map's daily outfit bonus: once a visit, when ChefShopManager says the owned outfits' daily
/// coins are due and nothing else is showing, the outfit reward popup lists the outfits;
/// "collect_outfit_bonus" pays the coins, books the day and closes it after the coin presentation;
/// its chef shop button ("chefshop", which the map answers) closes it too.
/// </summary>
public class UIOutfitRewardLauncher : MonoBehaviour
{
	public GameObject m_PopupPrefab;

	GameObject m_Popup;
	bool m_bChecked;
	bool m_bCollecting;
	ZEventBank m_EventBank;

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>( OnUIMessageEvent )
		);
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
		ClosePopup();
	}

	void Update()
	{
		if ( m_bChecked || ChefShopManager.Get == null || UIGlobal.instance.topPopup() != null || UIGlobal.instance.isModalDialogActive() )
		{
			return;
		}
		m_bChecked = true;
		if ( ChefShopManager.Get.CheckForDailyBonus() )
		{
			m_Popup = UIGlobal.instance.showModalDialog( m_PopupPrefab );
			UIGlobal.instance.pushPopup( m_Popup );
		}
	}

	void OnUIMessageEvent( UIMessageEvent e )
	{
		if ( e.buttonZ == null || m_Popup == null )
		{
			return;
		}
		switch ( e.buttonZ.m_ClickCommand )
		{
			case "collect_outfit_bonus":
				if ( !m_bCollecting )
				{
					StartCoroutine( crCollect() );
				}
				break;
			case "chefshop":
				ClosePopup();
				break;
		}
	}

	IEnumerator crCollect()
	{
		m_bCollecting = true;
		zCurrentUser me = zCurrentUser.instance;
		int nCoins = zFriendFlixUser.GetDailyCoinBonus( me );
		zFriendFlixUser.acceptGift( zFriendFlixUser.GiftTypes.Coins, nCoins, false, "OutfitDailyBonus" );
		me.setDate( "LastCollectDailyCoinBonusDate", DateTime.Now, FBUtil.GetDateFormat(), UserDataStore.LocalAndServer );
		me.save( UserDataStore.LocalAndServer );

		yield return StartCoroutine( m_Popup.GetComponent<UIOutfitReward>().crPresentCoins( nCoins ) );
		ClosePopup();
		m_bCollecting = false;
	}

	void ClosePopup()
	{
		if ( m_Popup == null || UIGlobal.instance == null )
		{
			return;
		}
		UIGlobal.instance.closeModalPopup( m_Popup );
		m_Popup = null;
	}
}
