/*
 * Drives the spinner end to end through the game host: each test boots a game from preset prefs,
 * opens the spinner panel, rigs the prize weights, clicks buttons and advances frames, then reads
 * labels, saved prefs and scheduled notifications. Start, OpenSpinner, Rig and SpinToTheEnd must
 * run in that order, since rigging edits the panel's live prize list. Tests needing network time
 * start a local NtpServer and point FetchTime at it. Static state changed by a test is restored in
 * Dispose, and NoExceptions checks the engine's exception log for errors thrown on the spinner's
 * path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds a fresh instance for each test and calls Dispose after it, so the static resets
/// below run between tests.
/// </summary>
public class SpinnerTests : IDisposable
{
	/// <summary>
	/// Set only by tests that need network time; stays null otherwise.
	/// </summary>
	NtpServer ntp;

	public void Dispose()
	{
		if (ntp != null) ntp.Dispose();
		FetchTime.ntpServer = null;
		// Restores the debug default that the reminder test turns off, so later tests see the
		// editor build again.
		EngineHost.DebugBuild = true;
	}

	// A returning player's game up with its main menu (a first launch starts a run at once); prefs set
	// before the boot as a saved game would have them.
	static void Start(Dictionary<string, int> prefs = null, Action saved = null)
	{
		GameHost.NewWorld();
		// Runs after NewWorld and before Boot, so the boot reads these values.
		KeychainPrefs.SetInt("StartupCount", 1);
		if (prefs != null) foreach (var p in prefs) KeychainPrefs.SetInt(p.Key, p.Value);
		if (saved != null) saved();
		GameHost.Boot();
		// Two seconds of frames let the main menu come up before any click.
		EngineHost.Run(2f, GameHost.Frame);
	}

	static void OpenSpinner()
	{
		GameHost.Click("SpinnerButton");
		EngineHost.Run(1f, GameHost.Frame);
	}

	// The draw falls on this prize: every other prize weighs nothing.
	static void Rig(string prizeTag)
	{
		// With weight 1 on one prize and 0 on all others, the weighted draw can only land on the
		// rigged prize.
		foreach (SpinPrize p in Scenes.Spinner.spinPrizes) p.weight = p.prizeTag == prizeTag ? 1 : 0;
	}

	static void SpinToTheEnd(string button = "SpinButton")
	{
		GameHost.Click(button);
		// Eleven seconds covers a whole spin: the first test sees the reels still turning at 2 s
		// and stopped after 9 more.
		EngineHost.Run(11f, GameHost.Frame);
	}

	static string Text(string label) { return EngineHost.Find(label).GetComponent<UILabel>().text; }

	// None thrown on the spinner's path (its panel, reels, prizes, notifications, ringer).
	static void NoExceptions()
	{
		// A null stack trace counts as empty, so it never matches the spinner patterns.
		List<Exception> ours = EngineHost.Exceptions.FindAll(e => System.Text.RegularExpressions.Regex.IsMatch(e.StackTrace ?? "", "Spin|Reel|Prize|Payout|Notification|ConsumableRinger"));
		Assert.True(ours.Count == 0, string.Join("\n", ours));
	}

	[Fact]
	public void ASpinRunsTheThreeReelsToAStopShowsThePrizeAndCreditsIt()
	{
		Start();
		OpenSpinner();
		Assert.Equal("1 SPIN LEFT", Text("SpinsLeft"));
		Rig("Coins");
		GameHost.Click("SpinButton");
		EngineHost.Run(2f, GameHost.Frame);
		// Two seconds in, the last reel has not stopped yet.
		Assert.Equal(ReelState.SPINNING, Scenes.Spinner.reelSet.rightReel.state);
		EngineHost.Run(9f, GameHost.Frame);
		Assert.Equal("500 Coins", Text("PrizeDescription"));
		// The 500 won is added to the balance and saved at once, so the player held 500 before the
		// spin.
		Assert.Equal(1000, KeychainPrefs.GetInt("Coins"));
		Assert.Equal(0, KeychainPrefs.GetInt("Spins"));
		Assert.Equal(1, KeychainPrefs.GetInt("SpinPrize.Coins"));
		// One more second lets the coin counter finish ringing up.
		EngineHost.Run(1f, GameHost.Frame);
		Assert.Equal(">  [000000]1000[-]", Text("SpinnerCoins")); // rung up, it shows as the inventory shows it
		// Every reel must land with the Coins symbol centred, within three decimal places.
		foreach (Reel reel in new[] { Scenes.Spinner.reelSet.leftReel, Scenes.Spinner.reelSet.midReel, Scenes.Spinner.reelSet.rightReel })
			Assert.Equal(0f, reel.transform.Find("Coins").localPosition.y, 3);
		GameHost.Click("WinOkButton");
		Assert.Null(EngineHost.Find("WinDialog"));
		// With the last spin used, the panel offers to buy one for 15 Bucks.
		Assert.Equal("SPIN FOR [15", Text("BuySpinLabel"));
		NoExceptions();
	}

	// Past six seconds a reel still idling is made to take its last spin: it slows from idle speed to its stop.
	[Fact]
	public void AReelStillIdlingAfterSixSecondsSlowsDown()
	{
		Start();
		OpenSpinner();
		Reel reel = Scenes.Spinner.reelSet.leftReel;
		GameHost.Click("SpinButton");
		EngineHost.Run(1f, GameHost.Frame);
		while (Time.fixedTime - reel.startSpinTime < 7f) EngineHost.Step(GameHost.Frame);
		Transform symbol = reel.transform.Find("Coins");
		float y = symbol.localPosition.y;
		EngineHost.Step(GameHost.Frame);
		float moved = y - symbol.localPosition.y;
		// A negative distance means the symbol wrapped from bottom to top, so one full strip
		// (height × symbol count) is added back.
		if (moved < 0) moved += reel.symbolHeight * reel.symbols.Count; // wrapped round to the top
		// Over one frame the reel may move no faster than its idle speed, which shows it is
		// slowing down.
		Assert.True(moved <= reel.idleSpinSpeed * GameHost.Frame, "moved " + moved);
		NoExceptions();
	}

	[Fact]
	public void WithNoSpinBuyingOneCostsItsBucks()
	{
		Start(new Dictionary<string, int> { { "Spins", 0 }, { "Bucks", 20 } });
		OpenSpinner();
		// With no spins left, only the buy button is shown.
		Assert.Null(EngineHost.Find("SpinButton"));
		Rig("Bucks");
		SpinToTheEnd("BuySpinButton");
		Assert.Equal("5 Bucks", Text("PrizeDescription"));
		// 20 Bucks, minus 15 for the spin, plus 5 won, gives 10.
		Assert.Equal(20 - 15 + 5, KeychainPrefs.GetInt("Bucks"));
		Assert.Equal(0, KeychainPrefs.GetInt("Spins"));
		NoExceptions();
	}

	[Fact]
	public void WithTooFewBucksTheBucksStoreOpensAndTheSpinButtonsStillWork()
	{
		Start(new Dictionary<string, int> { { "Spins", 0 }, { "Bucks", 10 } });
		OpenSpinner();
		GameHost.Click("BuySpinButton");
		EngineHost.Run(2f, GameHost.Frame);
		// With 10 Bucks, below the 15 price, the store opens and nothing is charged.
		Assert.True(Scenes.Hud.inAppStorePopup.gameObject.activeInHierarchy);
		Assert.Equal(10, KeychainPrefs.GetInt("Bucks"));
		// Simulates an in-app purchase, raising the balance to 20.
		InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Bucks, 10, InventoryManager.TransactionType.IAP);
		Rig("Nothing");
		SpinToTheEnd("BuySpinButton");
		Assert.Equal("No prize this time", Text("PrizeDescription"));
		// 20 minus the 15 price, with nothing won, leaves 5.
		Assert.Equal(5, KeychainPrefs.GetInt("Bucks"));
		NoExceptions();
	}

	[Fact]
	public void AFreeSpinIsEarnedByNetworkTimeSinceTheLastRewardAndWithoutItTheDisclaimerShows()
	{
		Start();
		OpenSpinner();
		// With no NTP server set, no free spin is granted and the disclaimer shows.
		Assert.Equal("Free spins need a network connection", Text("SpinDisclaimer"));
		Assert.Equal("1 SPIN LEFT", Text("SpinsLeft"));

		DateTime now = new DateTime(2026, 12, 18, 12, 0, 0, DateTimeKind.Local);
		ntp = new NtpServer(now);
		FetchTime.ntpServer = ntp.Address;
		// Last reward 25 hours before server time, saved in UTC, so a free spin is due.
		Start(saved: () => KeychainPrefs.SetString("SpinnerManager.lastRewarded", now.AddHours(-25).ToUniversalTime().ToString("u")));
		OpenSpinner();
		Assert.Null(EngineHost.Find("SpinDisclaimer"));
		Assert.Equal("2 SPINS LEFT", Text("SpinsLeft"));
		Assert.Equal(1, KeychainPrefs.GetInt("SpinnerManager.freeSpinCount"));
		// Granting the spin resets the reward time to the server's current time.
		Assert.Equal(now, DateTime.Parse(KeychainPrefs.GetString("SpinnerManager.lastRewarded")));

		Start(new Dictionary<string, int> { { "Spins", 0 } }, () => KeychainPrefs.SetString("SpinnerManager.lastRewarded", now.AddHours(-23).ToUniversalTime().ToString("u")));
		OpenSpinner();
		// Rewarded 23 hours ago, the countdown shows just under one hour, consistent with a
		// 24-hour period.
		Assert.StartsWith("Next Free Spin in 00:59:5", Text("FreeSpinCountdown"));
		NoExceptions();
	}

	[Fact]
	public void ThePrizeTableListsEveryPrizeButTheLosingOne()
	{
		Start();
		OpenSpinner();
		GameHost.Click("PrizeListButton");
		EngineHost.Run(1f, GameHost.Frame);
		List<string> rows = new List<string>();
		foreach (PayoutButton row in EngineHost.Find("PrizeList").GetComponentsInChildren<PayoutButton>())
			rows.Add(row.payoutDescription.text);
		// The losing Nothing prize is left out, and the rows keep this order.
		Assert.Equal(new[] { "5 Bucks", "500 Coins", "A Free Spin", "Double gems on your next run", "Play your next run as Hot Blonde", "A Tricycle ride" }, rows);
		GameHost.Click("PrizeTableBackButton");
		Assert.Null(EngineHost.Find("PrizeList"));
		NoExceptions();
	}

	[Fact]
	public void RemindersAreScheduledOutsideDoNotDisturbAndTurningThemOffPurgesThem()
	{
		EngineHost.DebugBuild = false; // a release build: the editor's one-minute reminders are off
		DateTime now = new DateTime(2026, 12, 18, 23, 30, 0, DateTimeKind.Local);
		ntp = new NtpServer(now);
		FetchTime.ntpServer = ntp.Address;
		Start();
		OpenSpinner();
		EngineHost.SendPause(true); // to the background: the reminders are rebuilt
		List<DateTime> times = new List<DateTime>();
		foreach (AndroidNotification n in AndroidNotificationBinding.Scheduled)
			times.Add(DateTimeOffset.FromUnixTimeMilliseconds(n.notifyTime).LocalDateTime);
		// 24, 120 and 336 hours after 23:30 fall in the 22:00-09:00 window: each moves to the next 09:00.
		Assert.Equal(new[] { new DateTime(2026, 12, 20, 9, 0, 0), new DateTime(2026, 12, 24, 9, 0, 0), new DateTime(2027, 1, 2, 9, 0, 0) }, times);

		EngineHost.SendPause(false);
		GameHost.Click("SpinnerLeaveButton");
		EngineHost.Run(1f, GameHost.Frame);
		GameHost.Click("OptionsButton");
		EngineHost.Run(1f, GameHost.Frame);
		GameHost.Click("NotificationsCheckbox");
		// Unticking reminders removes every scheduled notification and saves the setting as 0.
		Assert.Empty(AndroidNotificationBinding.Scheduled);
		Assert.Equal(0, KeychainPrefs.GetInt(LocalNotificationsManager.NOTIFICATION_KEY));
		NoExceptions();
	}

	[Fact]
	public void GoingToTheBackgroundSchedulesRemindersWithoutTheSpinnerEverOpened()
	{
		// Server time is now, so reminders can be built without the spinner ever opened.
		ntp = new NtpServer(DateTime.Now);
		FetchTime.ntpServer = ntp.Address;
		Start();
		EngineHost.SendPause(true);
		Assert.Equal(3, AndroidNotificationBinding.Scheduled.Count);
		NoExceptions();
	}

	[Fact]
	public void EachKindOfPrizeIsAwarded()
	{
		// Four spins allow three draws, and 25 prior losing spins keep the Tricycle from being
		// held back as on a first spin.
		Start(new Dictionary<string, int> { { "Spins", 4 }, { "SpinPrize.Nothing", 25 } });
		OpenSpinner();
		Rig("Tricycle");
		SpinToTheEnd();
		Assert.Equal(1, KeychainPrefs.GetInt("OldSchool"));
		GameHost.Click("WinOkButton");
		Rig("FreeSpin");
		SpinToTheEnd();
		// 4 − 1 for the Tricycle spin, then − 1 + 1 for the free spin, gives 3.
		Assert.Equal(3, KeychainPrefs.GetInt("Spins"));
		GameHost.Click("WinOkButton");
		Rig("GemMultiplier");
		SpinToTheEnd();
		Assert.Equal(2, KeychainPrefs.GetInt("SpinPrizeGemMultiplier.multiplier"));
		NoExceptions();
	}

	[Fact]
	public void ATrialPrizeEquipsItsItemAndItsButtonStartsTheRun()
	{
		Start();
		OpenSpinner();
		Rig("Streaker");
		SpinToTheEnd();
		Assert.Equal("Girl", KeychainPrefs.GetString("EQUIPPED.Streaker"));
		// A trial prize relabels the win button so clicking it starts a run.
		Assert.Equal("streak_now", Text("WinOkLabel"));
		GameHost.Click("WinOkButton");
		EngineHost.Run(1f, GameHost.Frame);
		Assert.Null(EngineHost.Find("SpinnerPanel"));
		// The spinner closes and the game leaves the main menu, so the run has begun.
		Assert.False(Scenes.Hud.inMainMenu);
		NoExceptions();
	}

	[Fact]
	public void BigWinsAreHeldBackForTheFirstSpins()
	{
		Start();
		OpenSpinner();
		// Both prizes weigh 1, yet the first spin must land on Nothing.
		foreach (SpinPrize p in Scenes.Spinner.spinPrizes) p.weight = p.prizeTag == "Tricycle" || p.prizeTag == "Nothing" ? 1 : 0;
		SpinToTheEnd();
		Assert.Equal("No prize this time", Text("PrizeDescription"));
		Assert.Equal(0, KeychainPrefs.GetInt("OldSchool"));
		NoExceptions();
	}

	[Fact]
	public void ADownloadedTableWithAWholeTrialProbabilityIsRead()
	{
		Start(saved: () =>
		{
			// Starts from the bundled table, sets the trial probability to a whole 1, and renames
			// the coin prize so the downloaded table can be told apart.
			string table = System.IO.File.ReadAllText(System.IO.Path.Combine(EngineHost.ResourcesPath, "Prizes.txt"))
				.Replace("\"trialProb\": 0.5", "\"trialProb\": 1").Replace("500 Coins", "600 Coins");
			System.IO.File.WriteAllText(System.IO.Path.Combine(Application.persistentDataPath, "prizes.txt"), table);
			// The stored signature is the hash of the written text, so the downloaded file matches
			// it and is used.
			PlayerPrefs.SetString("FetchPrizesSignature", Sig(table));
		});
		OpenSpinner();
		// The renamed prize proves the downloaded table, not the bundled one, was read.
		Assert.Contains(Scenes.Spinner.spinPrizes, p => p.description == "600 Coins");
		NoExceptions();
	}

	static string Sig(string text)
	{
		// MD5 over the UTF-8 bytes, returned as 32 lowercase hex characters.
		byte[] hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(text));
		return Convert.ToHexString(hash).ToLowerInvariant();
	}
}
