using System.Collections.Generic;

/// <summary>
/// A coin spend on the current user's wallet for a coin product: free coins go first, then bought
/// ones. The spend is told to analytics with what it was for.
/// </summary>
public class CParseWalletModifierSpend
{
	public CParseWalletModifierSpend(CoinPurchaseProduct oProduct)
	{
		Product = oProduct;
	}

	public CoinPurchaseProduct Product { get; private set; }

	/// <summary>
	/// What the coins bought, for the record.
	/// </summary>
	public virtual string Item
	{
		get { return Product != null ? Product.ID : "unknown"; }
	}

	/// <summary>
	/// Takes nCost coins; false (and nothing taken) when the wallet holds fewer.
	/// </summary>
	public bool Apply(int nCost)
	{
		zCurrentUser oUser = zCurrentUser.instance;
		if (nCost < 0 || zFriendFlixUser.coins(oUser) < nCost)
			return false;
		int nFree = oUser.getInt(zFriendFlixUser.COINS_FREE_KEY, 0);
		int nFromFree = System.Math.Min(nFree, nCost);
		oUser.setInt(zFriendFlixUser.COINS_FREE_KEY, nFree - nFromFree);
		oUser.addInt(zFriendFlixUser.COINS_PAID_KEY, -(nCost - nFromFree));
		oUser.save(UserDataStore.LocalAndServer);
		Analytics.TrackCount("coins_spent", nCost, Item);
		return true;
	}
}
