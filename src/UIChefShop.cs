/*
 * Refresh rebuilds every slot from the current user's owned and equipped outfits, and Start, Wear
 * and so every buy or wear call it. Clicks arrive as UIMessageEvent while the component is
 * enabled. Each click is matched to a slot through the ChefShopSlot above the clicked button.
 * Buying runs as the crBuy coroutine, and on success ends in Wear and a save. Disabling drops the
 * listener and closes any open help popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chef shop screen that ChefShopLauncher builds: one slot an outfit (its ChefShopSlot names
/// the outfit's coin product), showing its name, price and daily coins and whether it is owned or
/// worn. A slot's buttons buy the outfit with coins ("buy_outfit", the coin store opens when the
/// player is short), wear an owned one ("wear_outfit") or explain its bonus ("outfit_info").
/// </summary>
public class UIChefShop : MonoBehaviour
{
	[Serializable]
	public class Slot
	{
		public ChefShopSlot m_Slot;
		public UILabel m_Name;
		public UILabel m_Price;
		public UILabel m_Bonus;
		public GameObject m_BuyButton;
		public GameObject m_WearButton;
		public GameObject m_Worn;
	}

	public List<Slot> m_Slots = new List<Slot>();
	public GameObject m_HelpPopupPrefab;
	public ChefBuilder m_ChefBuilder;

	/// <summary>
	/// The help popup now open, or null; it keeps a second "outfit_info" click from stacking
	/// another popup.
	/// </summary>
	GameObject m_HelpPopup;
	/// <summary>
	/// True while crBuy awaits the coin purchase, so repeated "buy_outfit" clicks start no second
	/// purchase.
	/// </summary>
	bool m_bBuying;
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
		CloseHelp();
	}

	void Start()
	{
		Refresh();
	}

	ChefShopManager.ChefOutfit GetOutfit( Slot slot )
	{
		return ChefShopManager.Get.GetOutfit( slot.m_Slot.m_ChefShopOutfit );
	}

	void Refresh()
	{
		zCurrentUser me = zCurrentUser.instance;
		int nWorn;
		int nVariation;
		// With no equipped outfit on record, the default identifier counts as worn, so an owned
		// default outfit shows as worn.
		if ( !zFriendFlixUser.GetEquippedOutfit( me, out nWorn, out nVariation ) )
		{
			nWorn = ChefShopManager.DEFAULT_OUTFIT_IDENTIFIER;
		}
		foreach ( Slot slot in m_Slots )
		{
			ChefShopManager.ChefOutfit outfit = GetOutfit( slot );
			// A slot whose outfit the manager does not return is hidden and skipped.
			UIGlobal.setActiveSafe( slot.m_Slot.gameObject, outfit != null );
			if ( outfit == null )
			{
				continue;
			}
			bool bOwned = zFriendFlixUser.OwnsChefOutfit( me, outfit.m_Identifier );
			CoinPurchaseProduct product = CoinPurchaseProducts.instance.getProduct( outfit.m_CoinProductIdentifier );
			UIGlobal.setLabelTextSafe( slot.m_Name, UIGlobal.Localize( outfit.m_DisplayName ) );
			UIGlobal.setLabelTextSafe( slot.m_Price, product != null ? product.Cost.ToString() : string.Empty );
			UIGlobal.setLabelTextSafe( slot.m_Bonus, "+" + outfit.DailyBonus );
			// Exactly one state shows: not owned shows buy (only if the coin product exists),
			// owned and worn shows m_Worn, owned but not worn shows wear.
			UIGlobal.setActiveSafe( slot.m_BuyButton, !bOwned && product != null );
			UIGlobal.setActiveSafe( slot.m_WearButton, bOwned && nWorn != outfit.m_Identifier );
			UIGlobal.setActiveSafe( slot.m_Worn, bOwned && nWorn == outfit.m_Identifier );
		}
	}

	void OnUIMessageEvent( UIMessageEvent e )
	{
		if ( e.buttonZ == null )
		{
			return;
		}
		if ( e.buttonZ.m_ClickCommand == "outfit_info_close" )
		{
			CloseHelp();
			return;
		}

		// A button that lies in no ChefShopSlot listed in m_Slots resolves to no outfit and is
		// ignored.
		ChefShopSlot shopSlot = e.buttonZ.GetComponentInParent<ChefShopSlot>();
		Slot slot = shopSlot != null ? m_Slots.Find( s => s.m_Slot == shopSlot ) : null;
		ChefShopManager.ChefOutfit outfit = slot != null ? GetOutfit( slot ) : null;
		if ( outfit == null )
		{
			return;
		}
		switch ( e.buttonZ.m_ClickCommand )
		{
			case "buy_outfit":
				if ( !m_bBuying && !zFriendFlixUser.OwnsChefOutfit( zCurrentUser.instance, outfit.m_Identifier ) )
				{
					StartCoroutine( crBuy( outfit ) );
				}
				break;
			case "wear_outfit":
				if ( zFriendFlixUser.OwnsChefOutfit( zCurrentUser.instance, outfit.m_Identifier ) )
				{
					Wear( outfit );
					// Wear only sets values in memory, so the save is what keeps the choice
					// locally and on the server.
					zCurrentUser.instance.save( UserDataStore.LocalAndServer );
				}
				break;
			case "outfit_info":
				if ( m_HelpPopup == null && m_HelpPopupPrefab != null )
				{
					m_HelpPopup = UIGlobal.instance.showModalDialog( m_HelpPopupPrefab );
					UIGlobal.instance.pushPopup( m_HelpPopup );
					m_HelpPopup.GetComponent<ChefShopHelpPopup>().Setup( outfit.MaxHearts, outfit.DailyBonus );
				}
				break;
		}
	}

	/// <summary>
	/// Spends the outfit's coin price; a bought outfit keeps the daily coins it was sold with and is
	/// worn at once.
	/// </summary>
	IEnumerator crBuy( ChefShopManager.ChefOutfit outfit )
	{
		m_bBuying = true;
		CPurchaseResult result = new CPurchaseResult();
		yield return StartCoroutine( CoinPurchaseProducts.instance.tryPurchaseProductCR( outfit.m_CoinProductIdentifier, result ) );
		// Cleared before the result is checked, so after a failed or cancelled purchase the player
		// can try again.
		m_bBuying = false;
		if ( result.m_oPurchaseResult != CoinPurchaseProducts.PurchaseResult.Success )
		{
			yield break;
		}

		zCurrentUser me = zCurrentUser.instance;
		List<int> owned = me.getListInt( "OwnedOutfits" );
		owned.Add( outfit.m_Identifier );
		me.setListInt( "OwnedOutfits", owned );

		// The values form a JSON object keyed by outfit identifier; for example, outfit 3 with
		// DailyBonus 50 stores "3": "50". A missing or undecodable string starts a new table.
		Hashtable purchasedValues = ZMiniJSON.Decode( me.getString( "OwnedOutfitPurchasedValues", string.Empty, UserDataStore.LocalAndServer ) ) as Hashtable;
		if ( purchasedValues == null )
		{
			purchasedValues = new Hashtable();
		}
		purchasedValues[ outfit.m_Identifier.ToString() ] = outfit.DailyBonus.ToString();
		me.setString( "OwnedOutfitPurchasedValues", ZMiniJSON.Encode( purchasedValues ), UserDataStore.LocalAndServer );

		Wear( outfit );
		me.save( UserDataStore.LocalAndServer );
	}

	void Wear( ChefShopManager.ChefOutfit outfit )
	{
		zCurrentUser.instance.setInt( "EquippedOutfit", outfit.m_Identifier, UserDataStore.LocalAndServer );
		// The variation goes back to 0 whenever the outfit changes.
		zCurrentUser.instance.setInt( "EquippedOutfitVariation", 0, UserDataStore.LocalAndServer );
		Refresh();
		if ( m_ChefBuilder != null )
		{
			m_ChefBuilder.BuildChef( true );
		}
	}

	void CloseHelp()
	{
		if ( m_HelpPopup == null || UIGlobal.instance == null )
		{
			return;
		}
		UIGlobal.instance.closeModalPopup( m_HelpPopup );
		m_HelpPopup = null;
	}
}
