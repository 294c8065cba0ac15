/*
 * Tests the game's store end to end through a simulated host. Each test resets the world and the
 * static state of the item loader and the starter bundle clock, seeds saved prefs and boots to the
 * main menu. It then clicks UI objects by path and checks saved counts, label text and purchase
 * requests. Start has to run before Open, Text or Count, because it builds the world that they
 * read. NoExceptions checks only exceptions whose stack trace touches the store's code, so faults
 * elsewhere don't fail these tests.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class StoreTests
{
	/// <summary>
	/// Holds the install time in Unix seconds. Start writes the current time minus installedAgo
	/// here, which lets a test place the starter bundle offer anywhere in its window.
	/// </summary>
	const string InstallDateKey = "StarterBundleTimeTracker_InstallDate";

	// A returning player at the main menu; prefs set before the boot as a saved game would have them. The item
	// loader and the starter bundle clock keep static state meant for one launch: put back for a fresh one.
	static void Start(Dictionary<string, int> prefs = null, float installedAgo = 0f)
	{
		GameHost.NewWorld();
		// Reflection reaches these private statics. Without this reset, a second test would reuse
		// the first test's loaded bundle and item list.
		FieldInfo loaded = typeof(StoreItemLoader).GetField("isDefaultBundleLoaded", BindingFlags.NonPublic | BindingFlags.Static);
		loaded.SetValue(null, false);
		((List<StoreItem>)typeof(StoreItemLoader).GetField("storeItems", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		// Makes the starter bundle tracker read the install date written below again.
		typeof(StarterBundleTimeTracker).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		// All prefs are written before Boot, since the boot reads them.
		KeychainPrefs.SetInt("StartupCount", 1);
		KeychainPrefs.SetFloat(InstallDateKey, UtilScript.CurrentUnixTime() - installedAgo);
		// Each entry is stored as an int, so only integer prefs such as counts can be seeded this
		// way.
		if (prefs != null) foreach (var p in prefs) KeychainPrefs.SetInt(p.Key, p.Value);
		GameHost.Boot();
		EngineHost.Run(2f, GameHost.Frame);
	}

	static void Open(string button)
	{
		GameHost.Click(button);
		// Runs two seconds of frames so the opened panel finishes appearing before the test looks
		// at it.
		EngineHost.Run(2f, GameHost.Frame);
	}

	static string Text(string label) { return EngineHost.Find(label).GetComponent<UILabel>().text; }
	static int Count(string key) { return KeychainPrefs.GetInt(key, 0); }

	// None thrown on the store's path.
	static void NoExceptions()
	{
		// The alternation matches any of these names anywhere in the trace. A null trace is
		// treated as empty, so it never matches.
		List<Exception> ours = EngineHost.Exceptions.FindAll(e => System.Text.RegularExpressions.Regex.IsMatch(e.StackTrace ?? "", "Store|ItemButton|Inventory|InAppPurchase|ProductBundle|StarterBundle|FetchPrices"));
		Assert.True(ours.Count == 0, string.Join("\n", ours));
	}

	[Fact]
	public void TheMenuStoreSellsForGemsAndForBucksAndShowsTheNextLevelPrice()
	{
		Start(new Dictionary<string, int> { { "Bucks", 12 } });
		Open("StoreButton");
		// Gem Vacuum is stored under the pref key CoinVacuum, and gems under Coins.
		GameHost.Click("Gem Vacuum/BuyButton");
		GameHost.Click("Hard/BuyButton");
		// 500 starting gems minus 400 for Gem Vacuum's first level leaves 100. 12 bucks minus
		// Hard's 5 leaves 7.
		Assert.Equal(100, Count("Coins"));
		Assert.Equal(7, Count("Bucks"));
		Assert.Equal(1, Count("CoinVacuum"));
		Assert.Equal(">[7cfc00]1200", Text("Gem Vacuum/Price"));
		Assert.Equal(1, Count("Hard"));
		Assert.Equal("Hard", KeychainPrefs.GetString("EQUIPPED.GameMode"));
		Assert.Contains("100", Text("StoreGems"));
		Assert.NotNull(EngineHost.Find("Hard/Equipped"));
		NoExceptions();
	}

	[Fact]
	public void StoreCategoriesListTheirItemsAndAnEquippedStreakerAndGameModeAreSavedForTheRun()
	{
		// Owning Girl and Hard makes their rows offer Equip instead of Buy.
		Start(new Dictionary<string, int> { { "Girl", 1 }, { "Hard", 1 } });
		Open("StoreButton");
		GameHost.Click("StreakersTab");
		// Each tab lists only its own category, so the game mode row is gone under Streakers.
		Assert.Null(EngineHost.Find("Hard"));
		GameHost.Click("Hot Blonde/EquipButton");
		GameHost.Click("ModesTab");
		Assert.Null(EngineHost.Find("Hot Blonde"));
		GameHost.Click("Hard/EquipButton");
		Assert.Equal("Girl", KeychainPrefs.GetString("EQUIPPED.Streaker"));
		Assert.Equal("Hard", KeychainPrefs.GetString("EQUIPPED.GameMode"));
		Assert.NotNull(EngineHost.Find("Hard/Equipped"));
		Assert.Null(EngineHost.Find("Normal/Equipped"));
		// One streaker goes by three names here: the row Hot Blonde, the pref Girl and the
		// streakerName HotBlonde.
		Assert.Equal("HotBlonde", ((StreakerItem)InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Streaker)).streakerName);
		Open("StoreBackButton");
		Open("PlayButton");
		EngineHost.Run(4f, GameHost.Frame);
		Assert.InRange(Scenes.Player.runSpeed, 16f, 26f); // Hard's table: from 16 up to 26; Normal starts at 12.8
		NoExceptions();
	}

	// Gem Vacuum's first level costs 400 gems and a Resurrect 2 bucks: with exactly that, both count as buyable.
	[Fact]
	public void AnItemPricedAtTheBalanceCountsInTheStoreBadgeAndIsOfferedAtGameOver()
	{
		Start(new Dictionary<string, int> { { "Coins", 400 }, { "Bucks", 2 } });
		Assert.Equal("6", Text("StoreBadge/Count")); // the four mounts at 300, Gem Vacuum and Resurrect
		Assert.Equal("CoinVacuum", StoreManager.instance.GetRandomBuyable(true, true).productKey);
	}

	[Fact]
	public void TooFewGemsOrBucksOpenTheCurrencyStoreInsteadOfBuying()
	{
		// With no prefs, the player has 500 gems and 0 bucks. That is short of Hot Blonde's 1500
		// gems and a Resurrect's 2 bucks.
		Start();
		Open("StoreButton");
		GameHost.Click("Hot Blonde/BuyButton");
		EngineHost.Run(2f, GameHost.Frame);
		// The title's last glyph is the one that prices begin with: > for gems and [ for bucks.
		Assert.Equal("Not Enough >!", Text("InAppStoreTitle"));
		Assert.Equal("$0.99", Text("Pile of Gems/Price"));
		GameHost.Click("Resurrect/BuyButton");
		EngineHost.Run(2f, GameHost.Frame);
		Assert.Equal("Not Enough [!", Text("InAppStoreTitle"));
		Assert.NotNull(EngineHost.Find("Stack of Bucks"));
		// Neither click spent any gems or granted an item.
		Assert.Equal(500, Count("Coins"));
		Assert.Equal(0, Count("Girl") + Count("Resurrects"));
		NoExceptions();
	}

	[Fact]
	public void ThePricesFileReplacesPrefabPricesNamesSalesAndLevelCostsAndTunesTheGameModes()
	{
		Start();
		Open("StoreButton");
		Assert.Equal(">[7cfc00]1500", Text("Hot Blonde/Price")); // 2500 in the prefab
		Assert.Equal(">[7cfc00]400", Text("Gem Vacuum/Price")); // 500
		Assert.Equal("[[ffff00]  5", Text("Hard/Price")); // 10
		// the row is named before its item takes the file's values: the prefab's name on a first load
		Assert.Equal("[FFFFFF]Big Head Mode", Text("Big Head/Name")); // "Big Head", on sale at 600
		Assert.Equal(">[7cfc00]600", Text("Big Head/Price"));
		Assert.NotNull(EngineHost.Find("Big Head/Sale"));
		Assert.Null(EngineHost.Find("Hot Blonde/Sale"));
		GameModeItem hard = (GameModeItem)StoreManager.instance.GetProduct("Hard");
		// Comparing object arrays checks each value together with its boxed type, so 2f and 16f
		// must be floats and 500, 6 and 10 ints.
		Assert.Equal(new object[] { 500, 2f, 16f, 26f, 6, 10 }, new object[] { hard.GetStartDistance(), hard.GetMultiplier(), hard.GetStartSpeed(), hard.GetSpeedMax(), hard.GetYardMin(), hard.GetYardMax() });
		NoExceptions();
	}

	[Fact]
	public void AnUnpaidInAppPurchaseEndsCancelledWithNothingGranted()
	{
		Start();
		Open("StoreButton");
		Open("StoreBuyGemsButton");
		Assert.NotNull(EngineHost.Find("InAppStoreGemTitle")); // the store sells gems: their title shows
		Assert.Null(EngineHost.Find("InAppStoreBuckTitle"));
		GameHost.Click("Pile of Gems/BuyButton");
		GameHost.Click("Starter Bundle/BuyButton");
		EngineHost.Run(1f, GameHost.Frame);
		// With no purchase result set, both requests are recorded in order, but neither completes.
		Assert.Equal(new[] { "gems_5000", "starter_bundle" }, GoogleIAB.PurchaseRequests);
		Assert.Equal(500, Count("Coins"));
		Assert.Equal(0, Count("Bucks") + Count("OldSchool") + Count("Girl"));
		NoExceptions();
	}

	[Fact]
	public void APaidPackOrBundleIsGrantedOnce()
	{
		Start();
		// Every request now returns a purchase of the requested sku, so the buy completes.
		GoogleIAB.TestPurchaseResult = sku => new GooglePurchase { productId = sku, signature = "s", originalJson = "{}" };
		Open("StoreButton");
		Open("StoreBuyBucksButton");
		Assert.NotNull(EngineHost.Find("InAppStoreBuckTitle")); // the store sells bucks: their title shows
		Assert.Null(EngineHost.Find("InAppStoreGemTitle"));
		GameHost.Click("Stack of Bucks/BuyButton");
		EngineHost.Run(1f, GameHost.Frame);
		Assert.Equal(25, Count("Bucks"));
		Assert.Empty(GoogleIAB.Owned); // consumed
		GameHost.Click("Starter Bundle/BuyButton");
		EngineHost.Run(1f, GameHost.Frame);
		// The bundle adds 5000 gems (500 to 5500) and 20 bucks (25 to 45), plus 3 OldSchool and
		// the Girl streaker.
		Assert.Equal(new[] { 5500, 45, 3, 1 }, new[] { Count("Coins"), Count("Bucks"), Count("OldSchool"), Count("Girl") });
		NoExceptions();
	}

	// A slide-up panel with no parent root (the payout list has none) closes on back and gives the back button back.
	[Fact]
	public void APanelWithoutAParentRootClosesOnBackAndGivesTheBackButtonBack()
	{
		Start();
		// Keeps the menu's handler so the test can check that the panel hands it back after
		// closing.
		FLIPCallbacks.HwBackButtonPressedDelegate menuBack = FLIPCallbacks.HwBackButtonPressed;
		SlideUpPanelScript panel = new GameObject("Payouts").AddComponent<SlideUpPanelScript>();
		// SendMessage calls SetPanelActive by name with 2.2f.
		panel.SendMessage("SetPanelActive", 2.2f);
		EngineHost.Run(1.5f, GameHost.Frame);
		FLIPCallbacks.PressBackButton();
		EngineHost.Run(1.5f, GameHost.Frame);
		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(menuBack, FLIPCallbacks.HwBackButtonPressed);
		Assert.False(GameHud.GetInstance.loadScreenIsUp);
	}

	[Fact]
	public void TheStarterBundleButtonCountsDownTheOfferAndOpensTheBundle()
	{
		// Installed 2 × 86400 − 3 × 3600 = 162000 seconds ago, three hours short of two days.
		Start(null, 2 * 86400f - 3 * 3600f);
		Open("StarterBundleButton");
		Assert.Contains("Only 2 hours", Text("Starter Bundle/Description"));
		Assert.Equal("$2.99", Text("Starter Bundle/Price"));
		NoExceptions();
	}

	[Fact]
	public void AfterTheOfferTheStarterBundleButtonAndBundleAreGone()
	{
		// Installed 259200 seconds ago, three full days.
		Start(null, 3 * 86400f);
		Assert.Null(EngineHost.Find("StarterBundleButton"));
		Assert.NotNull(EngineHost.Find("StoreButton"));
		Open("StoreButton");
		Open("StoreBuyBucksButton");
		Assert.NotNull(EngineHost.Find("Stack of Bucks"));
		Assert.Null(EngineHost.Find("Starter Bundle"));
		NoExceptions();
	}
}
