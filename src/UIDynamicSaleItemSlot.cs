using UnityEngine;

/// <summary>
/// One product of a dynamic sale in its popup: title, price and contents. Its buy button sends
/// "buy_sale_item" with this slot as owner.
/// </summary>
public class UIDynamicSaleItemSlot : MonoBehaviour
{
	public UILabel m_Title;
	public UILabel m_Price;
	public UIPurchaseContentsList m_Contents;
	public UIButtonZ m_BuyButton;

	public IAPManager.zIAPProduct m_IAPProduct { get; private set; }
	public DynamicSaleSystem.Sale sale { get; private set; }

	public void Setup(string sProductID, DynamicSaleSystem.Sale oSale)
	{
		sale = oSale;
		m_IAPProduct = IAPManager.instance.getIAPProduct(sProductID);
		if (m_BuyButton != null)
			m_BuyButton.m_Owner = gameObject;
		if (m_IAPProduct == null)
		{
			UIGlobal.setActiveSafe(m_BuyButton, false);
			return;
		}
		UIGlobal.setLabelTextSafe(m_Title, Localization.Get(m_IAPProduct.m_Title));
		UIGlobal.setLabelTextSafe(m_Price, m_IAPProduct.displayPrice);
		if (m_Contents != null)
			m_Contents.Setup(m_IAPProduct);
	}
}
