using UnityEngine;

/// <summary>
/// The starter pack offer shown when a puzzle runs out of moves: its product's price and
/// contents, and a buy button ("buystarterpack") that buys it in-app. A bought pack is given to
/// the player and StarterPackBoughtEvent is raised; "cancelstarterpack" is the puzzle's.
/// </summary>
public class UIStarterPack : MonoBehaviour
{
	public string m_ProductID;
	public UILabel m_Price;
	public UIPurchaseContentsList m_Contents;

	private IAPManager.zIAPProduct m_Product;
	private bool m_bPurchasing;
	private ZEventBank m_EventBank;

	void Start()
	{
		m_Product = IAPManager.instance.getIAPProduct(m_ProductID);
		if (m_Product != null)
		{
			UIGlobal.setLabelTextSafe(m_Price, m_Product.displayPrice);
			if (m_Contents != null)
				m_Contents.Setup(m_Product);
		}
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		if (e.buttonZ.m_ClickCommand != "buystarterpack" || m_Product == null || m_bPurchasing)
			return;
		m_bPurchasing = true;
		ZEventSystem.Raise(new ShowBusyDialogEvent(true, true, true));
		IAPManager.instance.purchaseIAP(m_Product.m_Identifier, OnPurchaseCompleted);
	}

	void OnPurchaseCompleted(bool bSuccess, int nTotalPurchaseCents, IAPManager.PurchaseStatus eStatus)
	{
		m_bPurchasing = false;
		ZEventSystem.Raise(new ShowBusyDialogEvent(false, true, true));
		if (!bSuccess)
			return;
		zFriendFlixUser.DoIAPPurchase(m_Product, nTotalPurchaseCents, 0.0f);
		Analytics.Offer("ComboPackOffer", Analytics.eAMOfferAction.accepted);
		ZEventSystem.Raise(new StarterPackBoughtEvent());
	}
}
