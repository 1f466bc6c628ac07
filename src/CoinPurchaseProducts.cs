using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The things the player buys with coins (more moves, lives, powerups...). Costs and quantities
/// come from the serialized list with the game config's "Coin" offsets applied; a purchase spends
/// the coins through a wallet modifier and leaves granting the item to the caller.
/// </summary>
public class CoinPurchaseProducts : MonoBehaviour
{
	public enum PurchaseResult
	{
		None,
		Success,
		FailedNoFunds,
		FailedNoProduct,
	}

	public static CoinPurchaseProducts instance { get; private set; }

	public List<CoinPurchaseProduct> m_Products = new List<CoinPurchaseProduct>();

	private ZEventBank m_EventBank;

	void Awake()
	{
		instance = this;
		SetProducts();
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(ZEventBank.Listener<GameConfigUpdatedEvent>(OnGameConfigUpdatedEvent));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	void OnGameConfigUpdatedEvent(GameConfigUpdatedEvent e)
	{
		SetProducts();
	}

	private void SetProducts()
	{
		foreach (CoinPurchaseProduct product in m_Products)
		{
			product.Set();
		}
	}

	public CoinPurchaseProduct getProduct(string sID)
	{
		return m_Products.Find(p => p.ID == sID);
	}

	/// <summary>
	/// Whether the player has the coins for the product now.
	/// </summary>
	public bool canPurchaseProductLocal(string sID)
	{
		CoinPurchaseProduct product = getProduct(sID);
		return product != null && zFriendFlixUser.coins((zUser)zCurrentUser.instance) >= product.Cost;
	}

	/// <summary>
	/// A product is unlocked once every powerup it gives is unlocked at the player's furthest level.
	/// </summary>
	public bool isProductUnlocked(string sID)
	{
		CoinPurchaseProduct product = getProduct(sID);
		if (product == null)
		{
			return false;
		}
		int nLevel = Game.Get.progressTracking.maxLevel.levelInfo.levelIndex + 1;
		foreach (CoinPurchaseProduct.IncludedGift gift in product.m_IncludedGifts)
		{
			foreach (PowerupInventoryEvent.Inventory inv in Game.Get.powerupInventory.invList)
			{
				if (inv.getPowerup.m_GiftType == gift.m_GiftType && inv.getPowerup.findUnlockLevel > nLevel)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Spends the product's cost (or nCostOverride) through oModifier, a plain spend when none is
	/// given. A player short of coins is sent to the coin store and gets FailedNoFunds.
	/// </summary>
	public IEnumerator tryPurchaseProductCR(string sID, CPurchaseResult oResult, CParseWalletModifierSpend oModifier = null, int? nCostOverride = null)
	{
		CoinPurchaseProduct product = getProduct(sID);
		if (product == null)
		{
			oResult.m_oPurchaseResult = PurchaseResult.FailedNoProduct;
			yield break;
		}

		int nCost = nCostOverride ?? product.Cost;
		if (oModifier == null)
		{
			oModifier = new CParseWalletModifierSpend(product);
		}

		if (!oModifier.Apply(nCost))
		{
			oResult.m_oPurchaseResult = PurchaseResult.FailedNoFunds;
			ZEventSystem.Raise(new ShowCoinStoreEvent(Puzzle.get != null));
			yield break;
		}

		oResult.m_oPurchaseResult = PurchaseResult.Success;
	}
}
