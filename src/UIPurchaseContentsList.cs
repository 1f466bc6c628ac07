using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lists what a purchase gives, one UIPurchaseContentsListItem a gift type (built from the
/// gift's list display prefab) in a grid.
/// </summary>
public class UIPurchaseContentsList : MonoBehaviour
{
	public UIGrid m_Grid;

	/// <summary>
	/// A coin product: its quantity of eMainType, then the gifts it includes.
	/// </summary>
	public void Setup(CoinPurchaseProduct product, zFriendFlixUser.GiftTypes eMainType)
	{
		Clear();
		if (product == null)
			return;
		Add(eMainType, product.Quantity);
		if (product.m_IncludedGifts != null)
		{
			foreach (CoinPurchaseProduct.IncludedGift gift in product.m_IncludedGifts)
				Add(gift.m_GiftType, gift.m_Quantity);
		}
		Layout();
	}

	/// <summary>
	/// An in-app product: its coins, then its bundled gifts.
	/// </summary>
	public void Setup(IAPManager.zIAPProduct product)
	{
		Clear();
		if (product == null)
			return;
		Add(zFriendFlixUser.GiftTypes.Coins, product.quantityTotal);
		if (product.bundledGifts != null)
		{
			foreach (IAPManager.zIAPProduct.BundledGift gift in product.bundledGifts)
				Add(gift.m_GiftType, gift.m_Quantity);
		}
		Layout();
	}

	public void Setup(List<CustomGift> gifts)
	{
		Clear();
		if (gifts == null)
			return;
		foreach (CustomGift gift in gifts)
			Add(gift.gift, gift.quantity);
		Layout();
	}

	private Transform parent { get { return m_Grid != null ? m_Grid.transform : transform; } }

	private void Clear()
	{
		Transform t = parent;
		for (int i = t.childCount - 1; i >= 0; --i)
		{
			GameObject child = t.GetChild(i).gameObject;
			child.SetActive(false);
			ZDestroy.Destroy(child);
		}
	}

	private void Add(zFriendFlixUser.GiftTypes eType, int nQuantity)
	{
		if (eType == zFriendFlixUser.GiftTypes.invalid || nQuantity <= 0)
			return;
		GiftDisplayRes.GiftInfo info = GiftDisplayRes.GetGiftInfo(eType);
		GameObject prefab = info != null ? Prefabber.LoadGameObject(info.m_ListDisplayPrefab) : null;
		if (prefab == null)
			return;
		GameObject go = Prefabber.Build(prefab, parent, true, false);
		UIPurchaseContentsListItem item = go.GetComponent<UIPurchaseContentsListItem>();
		if (item != null)
			item.Setup(nQuantity);
	}

	private void Layout()
	{
		if (m_Grid != null)
			m_Grid.repositionNow = true;
	}
}
