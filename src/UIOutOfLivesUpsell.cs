/*
 * Offers a lives bundle. If the player's coins cover its cost, Start shows the coin product;
 * otherwise it shows the store product with its price. The button messages start one of two
 * purchases. The store purchase runs behind a busy dialog. The coin purchase credits lives, saves
 * user data, grants the included gifts and shows queued gifts. Both success paths raise
 * UpsellPurchasedEvent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIOutOfLivesUpsell : MonoBehaviour
{
	public GameObject m_HasBars;
	public GameObject m_NoBars;
	public UILabel m_Cost;
		
	public UIPurchaseContentsList m_Contents;

	private CoinPurchaseProduct m_CoinProduct;
	private IAPManager.zIAPProduct m_IAPProduct;

	public static bool ShouldShowLivesUpsell()
	{
		// A player who has never bought gets DateTime.MinValue, so the elapsed time is very large
		// and passes the day check.
		System.TimeSpan xTimeSinceLastPurchase = System.DateTime.Now - zCurrentUser.instance.getDate("LastBoughtOutOfLives", FBUtil.GetDateFormat(), System.DateTime.MinValue, UserDataStore.LocalAndServer);

		if (	xTimeSinceLastPurchase.TotalDays > GameConfig.getValue<int>("MinDaysSinceLastOutOfLivesPurchaseForUpsell", 21) &&
			GameConfig.getValue<bool>("ShowLivesUpsell", true) == true)
		{
			// Showings are rate-limited: with the 48-hour default, an upsell last seen 30 hours
			// ago is skipped. Passing also stores the current time, so calling this method counts
			// as a showing.
			if ((System.DateTime.Now - LocalSaveData.getDate("LastSeenLivesUpsell", System.DateTime.MinValue)).TotalHours > GameConfig.getValue<int>("LivesUpsellFrequencyHours",48))
			{
				LocalSaveData.setDate("LastSeenLivesUpsell", System.DateTime.Now, FBUtil.GetDateFormat());
				return true;
			}
		}

		return false;
	}

	void OnEnable()
	{
		ZEventSystem.AddListener<UIMessageEvent>(OnUIMessageEvent);
	}

	void OnDisable()
	{
		ZEventSystem.RemoveListener<UIMessageEvent>(OnUIMessageEvent);
	}

	void Start()
	{
		m_CoinProduct = SelectCoinPurchaseProduct();

		bool bCanCoinBuyProduct = (zFriendFlixUser.coins(zCurrentUser.instance) >= m_CoinProduct.Cost);
		if (bCanCoinBuyProduct == false)
		{
			// m_IAPProduct is assigned only here, so it is set only when the coin branch was not
			// chosen.
			m_IAPProduct = SelectIAPProduct();
		}

		m_HasBars.SetActive(bCanCoinBuyProduct);
		m_NoBars.SetActive(!bCanCoinBuyProduct);

		if (bCanCoinBuyProduct)
		{
			m_Contents.Setup(m_CoinProduct, zFriendFlixUser.GiftTypes.life);
		}
		else
		{
			m_Contents.Setup(m_IAPProduct);
			// The label's starting text is a localization key; its translated text serves as the
			// format string, with the display price as argument {0}.
			m_Cost.text = string.Format(Localization.Get(m_Cost.text), m_IAPProduct.displayPrice);
		}
	}

	private CoinPurchaseProduct SelectCoinPurchaseProduct()
	{
		return CoinPurchaseProducts.instance.getProduct("livesupsell");
	}

	private IAPManager.zIAPProduct SelectIAPProduct()
	{
		return IAPManager.instance.getIAPProduct("com.renrobexgames.ccs.livesupsell");
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		switch (e.buttonZ.m_ClickCommand)
		{
		case "buyiap":
			ZEventSystem.Raise(new ShowBusyDialogEvent(true, true));
			IAPManager.instance.purchaseIAP(m_IAPProduct.m_Identifier, IAPDone);
			break;
		case "buycoinproduct":
			StartCoroutine(BuyCoinProduct());
			break;
		}
	}


	private void IAPDone(bool success, int cents, IAPManager.PurchaseStatus eStatus)
	{
		if (success)
		{
			zFriendFlixUser.DoIAPPurchase(m_IAPProduct, cents, 0f);
			ZEventSystem.Raise(new UpsellPurchasedEvent());
		}
		// The busy dialog raised for "buyiap" is hidden whether or not the purchase succeeded.
		ZEventSystem.Raise(new ShowBusyDialogEvent(false, true));
	}

	private IEnumerator BuyCoinProduct()
	{
		CPurchaseResult result = new CPurchaseResult();

		yield return StartCoroutine(CoinPurchaseProducts.instance.tryPurchaseProductCR(m_CoinProduct.ID, result));
		if (result.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.Success)
		{
			yield return StartCoroutine(CreditCoinPurchase(result));
			ZEventSystem.Raise(new UpsellPurchasedEvent());
		}
	}

	private IEnumerator CreditCoinPurchase(CPurchaseResult oPurchase)
	{
		Game.Get.progressTracking.life.BuyLives("BuyLivesUpsell", oPurchase.m_nTotalPurchaseCents);

		zCurrentUser.instance.save(UserDataStore.LocalAndServer); // Save to server for conversion tracking.
		ZEventSystem.Raise(new LivesUpdatedEvent());

		if (m_CoinProduct.m_IncludedGifts != null && m_CoinProduct.m_IncludedGifts.Count > 0)
		{
			foreach (CoinPurchaseProduct.IncludedGift gift in m_CoinProduct.m_IncludedGifts)
			{
				// Gifts flagged m_InBox are queued for display, and the others are granted at
				// once; ShowQueuedGifts then presents whatever is queued.
				if (gift.m_InBox)
				{
					var param = new GiftParameters(gift.m_GiftType, gift.m_Quantity, "#MapReward_PostCollect_Title");
					UIGlobal.instance.EnqueueGift(param);
				}
				else
				{
					zFriendFlixUser.acceptGift(gift.m_GiftType, gift.m_Quantity, false, "Lives Upsell");
				}
			}
		}

		yield return StartCoroutine(UIGlobal.instance.ShowQueuedGifts());
	}

	public class UpsellPurchasedEvent : ZGameEvent {}
}
