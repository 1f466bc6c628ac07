/*
 * Drives the chef shop from the map, starting from EventsTests.BootToMap. With enough coins, an
 * outfit is bought, worn by the shop's chef and paid out as a daily coin bonus back on the map.
 * Without enough coins, the player is sent to the coin store and nothing changes. A third test has
 * the body pool dress a friend's body in that friend's equipped outfit. Prices and bonuses are
 * read from UILabel text through Label.
 */
using StandIn;
using zFriendFlix.Data.Models;
using UnityEngine;
using Xunit;

/// <summary>The chef shop and outfits.</summary>
public class ChefShopTests
{
	/// <summary>
	/// Reads the text of the UILabel on the object at path; the Find result is used unchecked, so a
	/// missing object fails the test here with an exception.
	/// </summary>
	static string Label(string path)
	{
		return EngineHost.Find(path).GetComponent<UILabel>().text;
	}

	[Fact]
	public void AnOutfitBoughtInTheShopIsWornAndPaysItsDailyCoinsOnTheMap() => TestGame.InNewWorld(() =>
	{
		EventsTests.BootToMap();
		// Sixty coins are added so the 50-coin price is affordable from any start, and nCoins is
		// read after the gift so later sums count from it.
		zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.Coins, 60, true, "savings");
		int nCoins = zFriendFlixUser.coins();
		TestGame.Tap("ChefShopButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("PastryChefSlot/BuyButton") != null, 5f), "the chef shop did not open");
		Assert.Equal(Game.eStates.chefshop, Game.Get.gameState);
		Assert.Equal("50", Label("PastryChefSlot/Price"));
		Assert.Equal("+25", Label("PastryChefSlot/Bonus"));

		TestGame.Tap("PastryChefSlot/BuyButton");
		// The price leaves the balance at once: nCoins before the tap, nCoins - 50 after it.
		Assert.Equal(nCoins - 50, zFriendFlixUser.coins());
		Assert.True(zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, 1));
		Assert.NotNull(EngineHost.Find("PastryChefSlot/Worn"));
		Assert.Null(EngineHost.Find("PastryChefSlot/BuyButton"));
		// The shop's chef wears the outfit's body and hat; no outfit effects in the shop.
		Assert.NotNull(EngineHost.Find("ChefShopScreen(Clone)/Chef/Body_Chef_Pastry(Clone)"));
		// The hat sits under the head's accessories transform, as it does for the friend's head in
		// the last test.
		Assert.NotNull(EngineHost.Find("accessories/pf_hat_pastry(Clone)"));
		Assert.Null(EngineHost.Find("OutfitSparkles(Clone)"));

		TestGame.Tap("ChefShopBackButton");
		// Leaving the shop brings the outfit bonus on the map; its reward grid holds two children.
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("OutfitBonusCollectButton") != null, 10f), "the outfit bonus did not come on the map");
		Assert.Equal(2, EngineHost.Find("OutfitReward(Clone)/Grid").transform.childCount);
		TestGame.Tap("OutfitBonusCollectButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("OutfitReward(Clone)") == null, 5f), "the outfit bonus did not close");
		// Collecting pays the +25 shown on the slot, so the balance becomes nCoins - 50 + 25, and
		// CheckForDailyBonus then reports no bonus left to give.
		Assert.Equal(nCoins - 50 + 25, zFriendFlixUser.coins());
		Assert.False(ChefShopManager.Get.CheckForDailyBonus());
		// The map's chef wears it too, with the outfit's effects.
		Assert.NotNull(EngineHost.Find("Map/Chef/Body_Chef_Pastry(Clone)/torso_joint/OutfitSparkles(Clone)"));
	});

	[Fact]
	public void APlayerShortOfCoinsIsSentToTheCoinStoreAndGetsNoOutfit() => TestGame.InNewWorld(() =>
	{
		EventsTests.BootToMap();
		TestGame.Tap("ChefShopButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("GrillMasterSlot/BuyButton") != null, 5f), "the chef shop did not open");
		int nCoins = zFriendFlixUser.coins();
		// The test needs fewer than 150 coins so the grill master outfit cannot be paid for.
		Assert.True(nCoins < 150);

		TestGame.Tap("GrillMasterSlot/BuyButton");
		Assert.NotNull(EngineHost.Find("CoinStore(Clone)"));
		Assert.False(zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, 2));
		Assert.Equal(nCoins, zFriendFlixUser.coins());
		// The slot keeps its buy button, since no outfit was bought.
		Assert.NotNull(EngineHost.Find("GrillMasterSlot/BuyButton"));
	});

	[Fact]
	public void AFriendWearingAnOutfitGetsItsBodyAndHat() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		// The friend is a new local user with EquippedOutfit 1, the outfit the pastry slot sells
		// in the first test, and is handed to the body pool by its localID.
		zUser friend = zFriendFlixUser.addNewLocalUser();
		friend.setInt("EquippedOutfit", 1);
		GameObject anchor = new GameObject("Anchor");

		// The body is parented under the anchor's transform and takes the default head use and
		// neutral gender.
		Actor actor = Game.Get.bodyPool.GetBody(anchor.transform, HeadUse.defaultUse, eGender.nuetral, friend.localID);
		// A friend gets the guest variant of the body, Body_Guest_Pastry, not the Body_Chef_Pastry
		// worn by the player's chef, and its head keeps a reference to that same zUser.
		Assert.StartsWith("Body_Guest_Pastry", actor.name);
		Assert.Same(friend, actor.headBase.m_User);
		Assert.NotNull(actor.headBase.transform.Find("accessories/pf_hat_pastry(Clone)"));
	});
}
