/*
 * Shows one coin promotion offer and buys it on request. OnEnable chooses the product, fills the
 * labels and registers the click listener. OnDisable removes the listener and drops the product. A
 * click with the command below starts the purchase, and a successful callback records it, asks for
 * this popup to close and logs the offer as accepted.
 */
using UnityEngine;

public class UICoinPromotionOffer : MonoBehaviour 
{
	public UILabel m_AmountLabel;
	public UILabel m_OldAmountLabel;
	public UILabel m_BonusCoinsLabel;
	public UILabel m_PriceLabel;

	public UILabelRenderTexture m_Title;

	// ============================================================
	// ============================================================

	private IAPManager.zIAPProduct m_Product;

	private ZEventBank m_EventBank;



	private void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent));

		m_Product = null;

		// Takes the first product, in list order, that has a positive promotion bonus percentage.
		foreach(var product in IAPManager.instance.GetIAPProducts())
		{
			if(product.promotionBonusPercentage > 0)
			{
				m_Product = product;
				break;
			}
		}

		// 어드미스로부터 promotion 보너스 퍼센티지가 주어지지 않은 경우
		// 아무거나 골라서라도 표시해준다.
		if(m_Product == null)
		{
			// The first product in the list is kept unless a later one has a positive
			// quantityBonus, which then wins. For [A bonus 0, B bonus 50], B is chosen; for [A 0,
			// C 0], A is chosen. On an empty list m_Product stays null and the labels keep their
			// old text.
			foreach(var product in IAPManager.instance.GetIAPProducts())
			{
				if(m_Product == null)
				{
					m_Product = product;
				}

				if(product.quantityBonus > 0)
				{
					m_Product = product;
					break;
				}
			}
		}

		if(m_Product != null)
		{
			string totalQuantity, originalQuantity, bonusQuantity;

			totalQuantity = UIGlobal.Localize(new string[]{ "#Dynamic_Coins", m_Product.quantityTotal.ToString() });
			originalQuantity = UIGlobal.Localize(new string[]{ "#Dynamic_Coins", m_Product.quantity.ToString() });
			// The bonus label shows quantityBonusPercentage, not the promotionBonusPercentage used
			// to choose the product.
			bonusQuantity = UIGlobal.Localize(new string[]{ "#Bonus_Coin_Percentage", m_Product.quantityBonusPercentage.ToString() });

			UIGlobal.setLabelTextSafe(m_AmountLabel, totalQuantity);
			UIGlobal.setLabelTextSafe(m_OldAmountLabel, originalQuantity);
			UIGlobal.setLabelTextSafe(m_BonusCoinsLabel, bonusQuantity);
			UIGlobal.setLabelTextSafe(m_PriceLabel, m_Product.displayPrice);

			if(m_Title != null)
			{
				m_Title.RequestTextChange(m_Product.m_Title);
			}
		}
	}

	private void OnDisable()
	{
		m_EventBank.RemoveAll();
		m_EventBank = null;

		m_Product = null;
	}

	private void OnUIMessageEvent(UIMessageEvent e)
	{
		switch(e.buttonZ.m_ClickCommand)
		{
		case "buy coin promotion offer now":
			{
				if(m_Product != null)
				{
					IAPManager.instance.purchaseIAP(m_Product.m_Identifier, OnCoinPurchaseCompleted);
				}
			}
			break;
		}
	}

	private void OnCoinPurchaseCompleted(bool success, int nTotalPurchaseCents, IAPManager.PurchaseStatus eStatus)
	{
		if(success == true)
		{
			zFriendFlixUser.DoIAPPurchase(m_Product, nTotalPurchaseCents, 0.0f);

			// Close self
			ZEventSystem.Raise( new ClosePopupEvent( this.gameObject));

			Analytics.Offer("CoinBonus", Analytics.eAMOfferAction.accepted);
		}
	}
}
