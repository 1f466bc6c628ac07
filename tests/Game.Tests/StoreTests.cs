using StandIn;
using StandIn.Billing;
using UnityEngine;
using Xunit;

// Jobs 9 and 10: the coin store and in-app purchases, the store's special offer.
public class StoreTests
{
	const string FirstPack = "CoinStore(Clone)/Ready/ScrollView/Grid/000";

	static int Coins { get { return zFriendFlixUser.coins(); } }

	static void ToMap()
	{
		TestGame.Boot();
		TestGame.Tap("PlayButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("Node00/1/Button") != null, 10f), "the map did not come");
	}

	// The store as the game opens it when the player is short of coins.
	static void OpenStore()
	{
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("CoinStore(Clone)") == null, 5f), "the last store did not close");
		ZEventSystem.Raise(new ShowCoinStoreEvent(false));
		Assert.True(TestGame.RunUntil(() => EngineHost.Find(FirstPack) != null, 10f), "the store's packs did not come");
	}

	[Fact]
	public void APlayerShortOfCoinsForLivesBuysCoinsInTheStoreTheGameOpens()
	{
		ToMap();
		// A player with no coins and no lives (the player's data outlives a re-boot in one process).
		zCurrentUser.instance.setInt(zFriendFlixUser.COINS_FREE_KEY, 0);
		zCurrentUser.instance.setInt(zFriendFlixUser.COINS_PAID_KEY, 0);
		for (int i = 0; i < 10 && !Game.Get.progressTracking.life.outOfLives; i++)
			Game.Get.progressTracking.life.LostLife("FailLevel");
		TestGame.Tap("Node00/1/Button");
		TestGame.Tap("BuyLivesButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find(FirstPack) != null, 10f), "the game did not open the store");
		Assert.Equal(0, Coins);

		GooglePlayBilling.SetPaying(true);
		try
		{
			EngineHost.Tap(EngineHost.Find(FirstPack));
			Assert.True(TestGame.RunUntil(() => Coins == 12 && EngineHost.Find("CoinStore(Clone)") == null, 10f), "the coins did not come");
			Assert.Empty(GooglePlayBilling.Owned);

			// Back in the out-of-lives popup, the coins pay for the refill.
			TestGame.Tap("BuyLivesButton");
			Assert.Equal(3, Coins);
			Assert.Equal(5, Game.Get.progressTracking.life.lives);
		}
		finally
		{
			GooglePlayBilling.Reset();
		}
	}

	[Fact]
	public void AnUnpaidPurchaseEndsInTheFailureDialogAndGivesNothing()
	{
		ToMap();
		OpenStore();
		int nCoins = Coins;
		TestGame.Tap(FirstPack);

		Assert.True(TestGame.RunUntil(() => EngineHost.Find("SystemDialog/Message") != null, 5f), "no failure dialog");
		Assert.Equal("#IAP_PurchaseFailed", EngineHost.Find("SystemDialog/Message").GetComponent<UILabel>().text);
		Assert.Equal(nCoins, Coins);
		Assert.False(IAPManager.instance.isPurchasing());
		Assert.NotNull(EngineHost.Find("CoinStore(Clone)"));
	}

	[Fact]
	public void APurchasePaidButNotDeliveredIsRestoredAtTheNextStart()
	{
		ToMap();
		OpenStore();
		GooglePlayBilling.SetPaying(true);
		try
		{
			// The game stops after the store took the money, before the coins were given.
			int nCoins = Coins;
			EngineHost.Tap(EngineHost.Find(FirstPack));
			Assert.True(TestGame.RunUntil(() => GooglePlayBilling.Owned.Count == 1, 5f), "the store did not take the purchase");
			Assert.Equal(nCoins, Coins);

			TestGame.Boot();
			Assert.True(TestGame.RunUntil(() => Coins == nCoins + 12, 10f), "the purchase was not restored");
			Assert.True(TestGame.RunUntil(() => GooglePlayBilling.Owned.Count == 0, 5f), "the restored purchase was not finished");
			Assert.True(zFriendFlixUser.isSpender(zCurrentUser.instance));
		}
		finally
		{
			GooglePlayBilling.Reset();
		}
	}

	// Job 10: once the player has bought, the store shows a special offer; its gifts come with its
	// coins, each as often as the offer allows.
	[Fact]
	public void ASpendersSpecialOfferGivesItsGiftsOnceAndItsCoinsEachTime()
	{
		ToMap();
		// A player who has bought before and never claimed an offer's gifts.
		zCurrentUser.instance.setInt("IAPCount", 1);
		zCurrentUser.instance.setString("BundledGiftClaims", string.Empty);
		SpecialOfferRes.ClearCachedOffer();
		OpenStore();
		GooglePlayBilling.SetPaying(true);
		try
		{
			IAPManager.zIAPProduct offer = SpecialOfferRes.GetSpecialOffer();
			IAPManager.zIAPProduct.BundledGift gift = offer.bundledGifts[0];
			string sInventory = zFriendFlixUser.getInventoryKey(gift.m_GiftType);
			int nCoins = Coins, nGifts = zCurrentUser.instance.getInt(sInventory, 0);

			TestGame.Tap("SpecialOffer/BuyButton");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("GiftCollect(Clone)/Collect/DoneButton") != null, 10f), "no gift popup");
			Assert.Equal(nCoins + offer.quantityTotal, Coins);
			TestGame.Tap("GiftCollect(Clone)/Collect/DoneButton");
			Assert.Equal(nGifts + gift.m_Quantity, zCurrentUser.instance.getInt(sInventory, 0));

			OpenStore();
			TestGame.Tap("SpecialOffer/BuyButton");
			Assert.True(TestGame.RunUntil(() => Coins == nCoins + 2 * offer.quantityTotal, 10f), "the second offer's coins did not come");
			TestGame.Run(1f);
			Assert.Null(EngineHost.Find("GiftCollect(Clone)"));
			Assert.Equal(nGifts + gift.m_Quantity, zCurrentUser.instance.getInt(sInventory, 0));
		}
		finally
		{
			GooglePlayBilling.Reset();
		}
	}
}
