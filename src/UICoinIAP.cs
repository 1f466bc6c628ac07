using UnityEngine;
using System;



/// <summary>
/// One coin pack entry in the bank; setup must run before Update or ApplyValueDisplays, since both
/// read the product and gold sprite info it stores.
/// </summary>
public class UICoinIAP : MonoBehaviour
{
#region UXUI TYPES

	public UILabel		m_Title;
	public UILabel		m_Quantity;
	public UILabel		m_Price;
	public UISprite		m_Icon;
	public UILabel		m_DealText;
	public GameObject	m_DealObject;

	//Bonus Coins information
	public GameObject m_BonusInfoGroup;
	public UILabel m_BonusInfoOriginalQuantity;
	public GameObject m_BonusBadge;
	public UILabel m_BonusPercentLabel;

	// US Value Displays
	public GameObject m_ValueDisplayGroupUS;
	public UILabel m_ValueDisplayLabelUS;

	// Foreign Value Displays
	public GameObject m_ValueDisplayGroupForeign;
	public GameObject m_ValueDisplayForeign1;
	public GameObject m_ValueDisplayForeign2;
	public GameObject m_ValueDisplayForeign3;

	public GameObject	m_GiftBundleGroup;

	public GameObject	m_CoinFX;
	public GameObject	m_HeartBonus;

#endregion

#region INTERNAL APIS

	[HideInInspector]public IAPManager.zIAPProduct m_Product;

	private GoldSpriteRes.GoldSpriteInfo  m_GoldSpriteInfo;

	private ZEventBank	m_EventBank;

	private bool		m_bIconIsVisible = true;
	private bool		m_bFXIsVisible = true;

#endregion

#region COMPONENT MESSAGING

	void OnEnable()
	{
		// The listener is rebuilt on every enable so the price label follows IAP info refreshes
		// only while this entry is active.
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<IAPInfoUpdatedEvent>(OnIAPInfoUpdatedEvent)
			);
	}

	void OnDisable()
	{
		if(m_EventBank!=null)
		{
			m_EventBank.RemoveAll();
		}
	}

	void OnIAPInfoUpdatedEvent(IAPInfoUpdatedEvent e)
	{
		// The price text can arrive after setup, so it is refreshed here from the stored product.
		UIGlobal.setLabelTextSafe(m_Price, m_Product.displayPrice);
	}

	public void Update()
	{
		if (m_Icon != null && m_Icon.panel != null && m_CoinFX != null) 
		{
			// The icon counts as visible only when all four corners sit inside the panel clip, so
			// a partly scrolled-out icon hides the coin effect.
			bool bIsVisible = (m_Icon.panel.IsVisible(m_Icon.worldCorners[0]) &&
							   m_Icon.panel.IsVisible(m_Icon.worldCorners[1]) &&
							   m_Icon.panel.IsVisible(m_Icon.worldCorners[2]) &&
							   m_Icon.panel.IsVisible(m_Icon.worldCorners[3]));
			
			// The effect is toggled only on a change of visibility, not every frame.
			if (bIsVisible != m_bIconIsVisible) 
			{
				m_bIconIsVisible = bIsVisible;
				
				UIGlobal.setActiveSafe(m_CoinFX, m_bIconIsVisible && m_GoldSpriteInfo.m_ShowFX);
			}
		}
	}

	public void setup(IAPManager.zIAPProduct product)
	{
		m_Product = product;

		int nCoinQuantity = product.quantity;

		int nFXTargetQuantity = nCoinQuantity;

		//This is the Bonus Coins information for the non-Special Offer IAP bank entries.

		//If quantityBonus is greater than zero,
		//then Show Bonus Quantity display differently for the IAP bonus.

		if (product.quantityBonus > 0)
		{
			// The bonus label shows base plus bonus, e.g. 1000 coins with a 200 bonus shows 1200.
			nFXTargetQuantity += product.quantityBonus;

			if (m_BonusInfoGroup != null)
			{
				m_BonusInfoGroup.SetActive(true);

				UIGlobal.setLabelTextSafe(m_BonusInfoOriginalQuantity, nFXTargetQuantity.ToString());

				// Toggle for right justification
				int digits = Mathf.FloorToInt(Mathf.Log10(nCoinQuantity)) + 1;
				ToggleForType justifierToggle = m_BonusInfoGroup.GetComponent<ToggleForType>();
				if (justifierToggle != null)
				{
					justifierToggle.SetSpecifiedType("OriginalQuantityDigits_" + digits);
				}
			}

			// The percent badge is off unless the config key turns it on.
			bool bShowCoinBonusPercentBadgeInBank = GameConfig.getValue<bool>("DisplayCoinBonusPercentBadgeInBank",false);
			if (bShowCoinBonusPercentBadgeInBank)
			{
				UIGlobal.setActiveSafe(m_BonusBadge, true);

				UIGlobal.setLabelTextSafe(m_BonusPercentLabel, product.quantityBonusPercentage+"%");
			}
		}
		else //No bonus coins
		{
			if(m_BonusInfoGroup!=null)
			{
				m_BonusInfoGroup.SetActive(false);
			}
		}

		UIGlobal.setLabelTextSafe(m_Title, Localization.Get(product.m_Title));
		UIGlobal.setLabelTextSafe(m_Quantity, nCoinQuantity.ToString());
		UIGlobal.setLabelTextSafe(m_Price, product.displayPrice);

		//This is the extra text information that can show up on non-Special Offers, like "Best Deal!", etc.
		if (product.m_DealText.Length > 0)
		{
			UIGlobal.setActiveSafe(m_DealObject, true);
			UIGlobal.setLabelTextSafe(m_DealText, Localization.Get(product.m_DealText));
		}
		else
		{
			UIGlobal.setActiveSafe(m_DealText, false);
			UIGlobal.setActiveSafe(m_DealObject, false);
		}

		// The sprite tier is chosen from the base quantity only, not the bonus.
		m_GoldSpriteInfo = GoldSpriteRes.GetGoldSpriteInfo(nCoinQuantity);
		
		UIGlobal.setSpriteNameSafe(m_Icon, m_GoldSpriteInfo.m_SpriteName);

		bool bIsGiftPack = false;
		UIGlobal.setActiveSafe(m_GiftBundleGroup, bIsGiftPack);

		UIGlobal.setActiveSafe(m_HeartBonus, ProductHasSilverHeart());

		// The effect needs both the current visibility and the sprite tier allowing it.
		UIGlobal.setActiveSafe(m_CoinFX, m_bIconIsVisible && m_GoldSpriteInfo.m_ShowFX);
	}

	public bool ProductHasSilverHeart()
	{
		foreach (IAPManager.zIAPProduct.BundledGift gift in m_Product.bundledGifts)
		{
			if (gift.m_GiftType == zFriendFlixUser.GiftTypes.UnlimitedHeart)
			{
				return true;
			}
		}
		return false;
	}

	public void ApplyValueDisplays(float fWorstDisplayedValue)
	{
		// A value display of zero or less means this entry shows no value badge.
		if (m_Product.m_ValueDisplay <= 0)
		{
			return;
		}

		// An empty currency code is treated as USD.
		bool bIsUSDBasedProduct = (String.IsNullOrEmpty(m_Product.m_CurrencyCode) || m_Product.m_CurrencyCode == "USD");

		//NON-USD based products don't need to calculate a Value Display, because we don't
		//know what exchange rates and conversions will be needed to properly evaluate this on the client.
		if (!bIsUSDBasedProduct)
		{
			m_ValueDisplayGroupForeign.SetActive(true);

			// Only values 1 to 3 show a foreign badge; other values leave the group on with no
			// badge shown.
			switch (m_Product.m_ValueDisplay)
			{
			case 1:
				{
					m_ValueDisplayForeign1.SetActive(true);
				}
				break;
			case 2:
				{
					m_ValueDisplayForeign2.SetActive(true);
				}
				break;
			case 3:
				{
					m_ValueDisplayForeign3.SetActive(true);
				}
				break;
			}

			return;
		}

		//V: Show a Percentage value for deals the offer out the worst deal in the bank
		float fDisplayedValue = (float)m_Product.quantity/(float)m_Product.priceCents;

		//Cancel if we don't have decent enough bonus to make this branded as a deal or bonus value
		if(fDisplayedValue <= fWorstDisplayedValue)
		{
			// The pack with the worst ratio, or any pack tied with it, gets no US badge; this also
			// keeps the ratio below from dividing by a worst value of zero.
			return;
		}

		m_ValueDisplayGroupUS.SetActive(true);

		float fBonusPercentCompared = fDisplayedValue/fWorstDisplayedValue;

		// Relative gain over the worst pack, e.g. 1.25 times the worst ratio shows "+ 25%".
		UIGlobal.setLabelTextSafe(m_ValueDisplayLabelUS, "+ "+Mathf.RoundToInt((fBonusPercentCompared-1f)*100)+"%");

		//The formula is:
		//(Quantity / PriceInCents) / Worst Deal In Bank
	}
#endregion
}
