using System.Collections.Generic;
using StandIn;
using StandIn.Billing;
using UnityEngine;
using Xunit;

// The coin store and in-app purchases, the store's special offer, dynamic sales.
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
	public void APlayerShortOfCoinsForLivesBuysCoinsInTheStoreTheGameOpens() => TestGame.InNewWorld(() =>
	{
		ToMap();
		// A new player, with no coins, loses every life.
		for (int i = 0; i < 10 && !Game.Get.progressTracking.life.outOfLives; i++)
			Game.Get.progressTracking.life.LostLife("FailLevel");
		TestGame.Tap("Node00/1/Button");
		TestGame.Tap("BuyLivesButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find(FirstPack) != null, 10f), "the game did not open the store");
		Assert.Equal(0, Coins);

		GooglePlayBilling.SetPaying(true);
		EngineHost.Tap(EngineHost.Find(FirstPack));
		Assert.True(TestGame.RunUntil(() => Coins == 12 && EngineHost.Find("CoinStore(Clone)") == null, 10f), "the coins did not come");
		Assert.Empty(GooglePlayBilling.Owned);

		// Back in the out-of-lives popup, the coins pay for the refill.
		TestGame.Tap("BuyLivesButton");
		Assert.Equal(3, Coins);
		Assert.Equal(5, Game.Get.progressTracking.life.lives);
	});

	[Fact]
	public void AnUnpaidPurchaseEndsInTheFailureDialogAndGivesNothing() => TestGame.InNewWorld(() =>
	{
		ToMap();
		OpenStore();
		int nCoins = Coins;
		TestGame.Tap(FirstPack);

		Assert.True(TestGame.RunUntil(() => EngineHost.Find("SystemDialog/Message") != null, 5f), "no failure dialog");
		Assert.Equal(Localization.Get("#IAP_PurchaseFailed"), EngineHost.Find("SystemDialog/Message").GetComponent<UILabel>().text);
		Assert.Equal(nCoins, Coins);
		Assert.False(IAPManager.instance.isPurchasing());
		Assert.NotNull(EngineHost.Find("CoinStore(Clone)"));
	});

	[Fact]
	public void APurchasePaidButNotDeliveredIsRestoredAtTheNextStart() => TestGame.InNewWorld(() =>
	{
		ToMap();
		OpenStore();
		GooglePlayBilling.SetPaying(true);
		// The game stops after the store took the money, before the coins were given.
		int nCoins = Coins;
		EngineHost.Tap(EngineHost.Find(FirstPack));
		Assert.True(TestGame.RunUntil(() => GooglePlayBilling.Owned.Count == 1, 5f), "the store did not take the purchase");
		Assert.Equal(nCoins, Coins);

		// The game starts again; the store still holds the paid purchase.
		TestGame.Boot();
		Assert.True(TestGame.RunUntil(() => Coins == nCoins + 12, 10f), "the purchase was not restored");
		Assert.True(TestGame.RunUntil(() => GooglePlayBilling.Owned.Count == 0, 5f), "the restored purchase was not finished");
		Assert.True(zFriendFlixUser.isSpender(zCurrentUser.instance));
	});

	// A purchase the store took but whose receipt the game's server refuses (here: no store key to
	// check it with) gives nothing, ends in the failure dialog and is finished, not restored later.
	[Fact]
	public void APurchaseWhoseReceiptTheServerRefusesGivesNothingAndIsFinished() => TestGame.InNewWorld(() =>
	{
		ToMap();
		OpenStore();
		TestGame.Server.Iap.StorePublicKey = null;
		GooglePlayBilling.SetPaying(true);
		int nCoins = Coins;
		TestGame.Tap(FirstPack);

		Assert.True(TestGame.RunUntil(() => EngineHost.Find("SystemDialog/Message") != null, 5f), "no failure dialog");
		Assert.Equal(Localization.Get("#IAP_PurchaseFailed"), EngineHost.Find("SystemDialog/Message").GetComponent<UILabel>().text);
		Assert.True(TestGame.RunUntil(() => GooglePlayBilling.Owned.Count == 0, 5f), "the refused purchase was not finished");
		Assert.Equal(nCoins, Coins);
		Assert.False(zFriendFlixUser.isSpender(zCurrentUser.instance));
	});

	// Once the player has bought, the store shows a special offer; its gifts come with its
	// coins, each as often as the offer allows.
	[Fact]
	public void ASpendersSpecialOfferGivesItsGiftsOnceAndItsCoinsEachTime() => TestGame.InNewWorld(() =>
	{
		ToMap();
		// A player who has bought before.
		zCurrentUser.instance.setInt("IAPCount", 1);
		SpecialOfferRes.ClearCachedOffer();
		OpenStore();
		GooglePlayBilling.SetPaying(true);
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
	});

	// The starter pack, offered at a level's end of moves from the level the game config
	// names (StarterPackMinLevel, default 6; a server experiment lowers it so that a short test
	// reaches it), once in StarterPackTimeHours (48).
	static void OutOfMovesWithStarterPackFrom(int nMinLevel, int nHoursSinceShown, System.Action then)
	{
		TestGame.Server.Eos.SetAssignment("StoreTests", "A", new Dictionary<string, string> { { "StarterPackMinLevel", nMinLevel.ToString() } });
		try
		{
			ToMap();
			Assert.True(TestGame.RunUntil(() => GameConfig.getValue("StarterPackMinLevel", 6) == nMinLevel, 10f), "the server's config did not come");
			LocalSaveData.setDate("LastSeenStarterPackOfferDate", System.DateTime.Now.AddHours(-nHoursSinceShown), FBUtil.GetDateFormat());
			AdsTests.PlayLevel1sLastMove();
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("StarterPackOffer(Clone)/BuyButton") != null || EngineHost.Find("OutOfMoves(Clone)/QuitButton") != null, 20f), "no out-of-moves offer");
			then();
		}
		finally
		{
			TestGame.Server.Eos.Assignments.RemoveAll(a => a.Experiment == "StoreTests");
		}
	}

	[Fact]
	public void AStarterPackBoughtOutOfMovesGivesItsCoins() => TestGame.InNewWorld(() =>
	{
		OutOfMovesWithStarterPackFrom(1, 100, () =>
		{
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("StarterPackOffer(Clone)/Price").GetComponent<UILabel>().text == "$2.99", 2f), "no price");
			GooglePlayBilling.SetPaying(true);
			TestGame.Tap("StarterPackOffer(Clone)/BuyButton");

			Assert.True(TestGame.RunUntil(() => Coins == 50, 10f), "the pack's coins did not come");
			Assert.Null(EngineHost.Find("StarterPackOffer(Clone)"));
			Assert.True(TestGame.RunUntil(() => GooglePlayBilling.Owned.Count == 0, 5f), "the purchase was not finished");
		});
	});

	[Theory]
	[InlineData(2, 100)] // level 1 is below the pack's level
	[InlineData(1, 1)] // shown an hour ago
	public void NoStarterPackBelowItsLevelOrTwiceIn48Hours(int nMinLevel, int nHoursSinceShown) => TestGame.InNewWorld(() =>
	{
		OutOfMovesWithStarterPackFrom(nMinLevel, nHoursSinceShown, () =>
		{
			Assert.Null(EngineHost.Find("StarterPackOffer(Clone)"));
			Assert.NotNull(EngineHost.Find("OutOfMoves(Clone)/QuitButton"));
		});
	});

	// A dynamic sale. Its file comes from the CDN (compressed JSON); sales are offered from the
	// level the game config names (DynamicSalesRequiredLevel, default 13; a server experiment sets it).
	static void OnMapWithSale(string sDates, int nRequiredLevel, System.Action then)
	{
		string sSale = "{\"SaleID\": \"TestSale\", \"AnalyticsID\": \"test\", \"RequireDynamicPrefab\": false, \"MaxPurchases\": 1, "
			+ "\"Dates\": {\"Method\": \"StartAndEndDates\", \"Data\": " + sDates + "}, "
			+ "\"SaleProducts\": {\"Method\": \"ProductList\", \"Data\": {\"Products\": [\"com.renrobexgames.ccs.coinpack2\"]}}, "
			+ "\"PrefabStrings\": [{\"StringID\": \"Title\", \"NewString\": {\"English\": \"Café sale\"}}]}";
		int nSize;
		byte[] aFile = ZCompression.Compress(System.Text.Encoding.UTF8.GetBytes(sSale), ZCompression.ECompressionMethod.eZip, out nSize);
		TestGame.Server.Cdn.Put("content/DynamicSaleInfo/TestSale", new System.ArraySegment<byte>(aFile, 0, nSize).ToArray());
		TestGame.Server.Eos.SetAssignment("StoreTests", "A", new Dictionary<string, string> { { "DynamicSalesRequiredLevel", nRequiredLevel.ToString() } });
		try
		{
			TestGame.Boot();
			Assert.True(TestGame.RunUntil(() => GameConfig.getValue("DynamicSalesRequiredLevel", 13) == nRequiredLevel
				&& AssetHandler.GetFileKeys("DynamicSaleInfo").Length == 1, 10f), "the config or the sale file did not come");
			TestGame.Tap("PlayButton");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("Node00/1/Button") != null, 10f), "the map did not come");
			TestGame.Run(0.5f);
			then();
		}
		finally
		{
			TestGame.Server.Eos.Assignments.RemoveAll(a => a.Experiment == "StoreTests");
			TestGame.Server.Cdn.Remove("content/DynamicSaleInfo/TestSale");
		}
	}

	const string SaleSlot = "DynamicSalePopup(Clone)/One/Slot0/DynamicSaleItemSlot";

	[Fact]
	public void ADynamicSaleFromTheCdnShowsOnTheMapAndIsBoughtOnce() => TestGame.InNewWorld(() =>
	{
		OnMapWithSale("{\"StartDate\": \"2020-01-01T00:00:00\", \"EndDate\": \"2035-12-31T23:59:59\"}", 0, () =>
		{
			// A new sale surfaces its popup once; closed, the sale's button on the map opens it again.
			Assert.True(TestGame.RunUntil(() => EngineHost.Find(SaleSlot + "/BuyButton") != null, 5f), "the sale's popup did not surface");
			TestGame.Tap("DynamicSalePopup(Clone)/CloseButton");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("DynamicSalePopup(Clone)") == null, 2f), "the popup did not close");
			TestGame.Tap("DynamicSale/DynamicSaleButton(Clone)");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find(SaleSlot + "/BuyButton") != null, 5f), "no sale popup");
			Assert.Equal("Café sale", EngineHost.Find("DynamicSalePopup(Clone)/Title").GetComponent<UILabel>().text);
			Assert.Equal("$4.99", EngineHost.Find(SaleSlot + "/Price").GetComponent<UILabel>().text);
			int nCoins = Coins;
			GooglePlayBilling.SetPaying(true);
			TestGame.Tap(SaleSlot + "/BuyButton");

			Assert.True(TestGame.RunUntil(() => Coins > nCoins && EngineHost.Find("DynamicSalePopup(Clone)") == null, 10f), "the sale's coins did not come");
			Assert.Equal(nCoins + IAPManager.instance.getIAPProduct("com.renrobexgames.ccs.coinpack2").quantityTotal, Coins);
			// Bought as often as it allows (once): the sale and its button are gone.
			Assert.Null(DynamicSaleSystem.instance.GetCurrentAvailableSale());
			TestGame.Run(0.2f);
			Assert.Null(EngineHost.Find("DynamicSale/DynamicSaleButton(Clone)"));
		});
	});

	[Theory]
	[InlineData("{\"StartDate\": \"2020-01-01T00:00:00\", \"EndDate\": \"2021-01-01T00:00:00\"}", 0)] // ended
	[InlineData("{\"StartDate\": \"2020-01-01T00:00:00\", \"EndDate\": \"2035-12-31T23:59:59\"}", 2)] // a level 1 player is below it
	public void NoDynamicSaleAfterItsEndOrBelowItsLevel(string sDates, int nRequiredLevel) => TestGame.InNewWorld(() =>
	{
		OnMapWithSale(sDates, nRequiredLevel, () =>
		{
			Assert.Null(DynamicSaleSystem.instance.GetCurrentAvailableSale());
			Assert.Null(EngineHost.Find("DynamicSale/DynamicSaleButton(Clone)"));
		});
	});
}
