/*
 * Each test plays the game through the same calls a player makes: it clicks named objects with
 * GameHost.Click, advances time with EngineHost.Step or Run at 30 frames a second, and then reads
 * labels, KeychainPrefs and the inventory. RunTests starts and drives the runs. The local helpers
 * build on RunTests: RunThroughRings collects rings, RunIntoTheNextHazard plays until the runner
 * dies, and CloseEarnedAchievements gets the results onto the screen. Coin checks compare counts
 * taken before and after a run, so they don't depend on the starting balance. NoEndsExceptions
 * ends most tests and fails on any logged exception raised in the pause, HUD, game-over or
 * resurrect code.
 */
using UnityEngine;
using Xunit;

// The ends of a run: pause, resume, retry and main menu from the pause panel; game over and its results
// on the menu; the resurrect offer.
public class EndsTests
{
	/// <summary>
	/// These are properties, so each access reads GetInstance again instead of holding an object
	/// from an earlier world or run.
	/// </summary>
	static PlayerController Player { get { return PlayerController.GetInstance; } }
	static GameHud Hud { get { return GameHud.GetInstance; } }
	static bool Paused { get { return PauseHandler.GetInstance.IsPaused; } }

	/// <summary>
	/// EngineHost.Find gives null for a name that is not present, and then this throws. Tests that
	/// expect an object to be absent call Find directly instead.
	/// </summary>
	static string Text(string label) { return EngineHost.Find(label).GetComponent<UILabel>().text; }
	static int Count(InventoryManager.ComsumableType type) { return InventoryManager.GetConsumableCount(type); }
	/// <summary>
	/// Goes through InventoryManager.instance.AddItemCount with TransactionType.Earned rather than
	/// setting a count directly.
	/// </summary>
	static void Give(InventoryManager.ComsumableType type, int amount) { InventoryManager.instance.AddItemCount(type, amount, InventoryManager.TransactionType.Earned); }

	static void NoEndsExceptions()
	{
		RunTests.NoRunExceptions();
		// The "" + turns a null stack trace into an empty string, so Contains can't throw.
		// Matching is by substring, so "Pause" also catches any name that contains it.
		foreach (System.Exception e in EngineHost.Exceptions)
			foreach (string part in new[] { "Pause", "GameHud", "GameOverScript", "ResurrectScript", "ConsumableRinger" })
				Assert.False(("" + e.StackTrace).Contains(part), e.ToString());
	}

	// Plays to the first rings and through them, so the run has some to save.
	static int RunThroughRings()
	{
		RunTests.StartRun();
		// Stops once a tile has an active ring group in the front/center lane. The Drive that
		// follows carries the runner through the rings.
		RunTests.RunUpTo(t => t.ringGroup != null && t.ringGroup.on && t.ringLane == TurnOrLaneOrientation.FRONT_OR_CENTER, 9f);
		RunTests.Drive(1.5f);
		int rings = (int)RingCollect.GetInstance.currRings;
		// At least one ring is required, so the later coin checks compare against a nonzero gain.
		Assert.True(rings > 0);
		return rings;
	}

	// Runs on, taking the turns only when told, until the runner has died and the run has ended (or offers to resurrect).
	static void RunIntoTheNextHazard(bool takeTurns)
	{
		Tile handled = null;
		// The loop is capped at 60 * 30 = 1800 frames, a minute of play at 30 frames a second.
		for (int i = 0; i < 60 * 30 && !Player.dead; i++)
		{
			Tile next = Player.currentTile.nextTile;
			// Swipes at most once per turn tile: handled holds the last tile swiped, so the
			// following frames, while the runner is still within 9 units, don't swipe again.
			if (takeTurns && next != null && next != handled && next.turn && Vector3.Distance(Player.transform.position, next.transform.position) < 9f)
			{
				handled = next;
				// Any exit orientation other than LEFT gives a right swipe.
				EngineHost.Swipe(next.ExitIsOriented() == TurnOrLaneOrientation.LEFT ? "left" : "right");
			}
			EngineHost.Step(GameHost.Frame);
		}
		Assert.True(Player.dead, "the runner never died");
		// The extra second after death lets the resurrect panel or the game-over screen come up.
		EngineHost.Run(1f, GameHost.Frame);
	}

	// Game over: the achievements the run completed show first; closing them shows the results.
	static void CloseEarnedAchievements()
	{
		// The achievements close button exists only when the run completed an achievement, so the
		// check lets the helper serve either case.
		if (EngineHost.Find("AchievementsCloseButton") != null) GameHost.Click("AchievementsCloseButton");
		EngineHost.Run(1f, GameHost.Frame);
	}

	[Fact]
	public void ThePauseButtonStopsTheRunWithItsFiguresAndResumeCountsDownBeforePlayGoesOn()
	{
		RunTests.StartRun();
		RunTests.Drive(3f);
		GameHost.Click("PauseButton");
		Assert.True(Paused);
		Assert.Equal(0f, Time.timeScale);
		float distance = Player.Distance;
		Assert.Equal("[FFEB04]" + (int)Hud.currScore, Text("PauseScore"));
		// The distance is cut to an int and followed by "<", after the same colour tag as the
		// score.
		Assert.Equal("[FFEB04]" + (int)distance + "<", Text("PauseDistance"));
		Assert.Equal("[FFEB04]10*", Text("PauseMultiplier"));
		// Only the part after the colour tag's closing "]" is checked, because the prefix of the
		// gems label isn't fixed here.
		Assert.EndsWith("]" + (int)RingCollect.GetInstance.currRings, Text("PauseGems"));
		EngineHost.Run(2f, GameHost.Frame);
		Assert.Equal(distance, Player.Distance);

		GameHost.Click("ResumeButton");
		Assert.False(Hud.pausePanel.gameObject.activeInHierarchy);
		// Resume hides the panel and starts a countdown from "3". After 1.1 seconds it shows "2",
		// and the game is still paused with the distance frozen.
		Assert.Equal("3", Text("Countdown3"));
		EngineHost.Run(1.1f, GameHost.Frame);
		Assert.Equal("2", Text("Countdown2"));
		Assert.True(Paused);
		Assert.Equal(distance, Player.Distance);
		EngineHost.Run(2f, GameHost.Frame);
		Assert.False(Paused);
		Assert.Null(EngineHost.Find("Countdown1"));
		// After the countdown, no Countdown1 label remains and the time scale is back at 1.5, the
		// speed of play in these tests.
		Assert.Equal(1.5f, Time.timeScale);
		RunTests.Drive(1f);
		// The runner must cover more than 5 units in one second of driving.
		Assert.True(Player.Distance > distance + 5, "no play after resuming: " + Player.Distance);
		NoEndsExceptions();
	}

	[Fact]
	public void TheAppGoingToTheBackgroundPausesARunButNotTheMenu()
	{
		GameHost.NewWorld();
		// Saved before Boot so the boot takes the returning-player path seen in BootTests.
		KeychainPrefs.SetInt("StartupCount", 1);
		KeychainPrefs.SetInt("ShowTutorial", 0);
		GameHost.Boot();
		EngineHost.Run(2f, GameHost.Frame);
		// Going to the background and back while on the menu must neither pause the game nor bring
		// up the pause panel.
		EngineHost.SendPause(true);
		EngineHost.SendPause(false);
		EngineHost.Step(GameHost.Frame);
		Assert.False(Paused);
		Assert.Null(EngineHost.Find("PausePanel"));

		RunTests.StartRun();
		// The same pair during a run leaves the game paused, with the panel shown and a time scale
		// of 0.
		EngineHost.SendPause(true);
		EngineHost.SendPause(false);
		EngineHost.Run(1f, GameHost.Frame);
		Assert.True(Paused);
		Assert.NotNull(EngineHost.Find("PausePanel"));
		Assert.Equal(0f, Time.timeScale);
	}

	[Fact]
	public void RetryAsksFirstThenSavesTheRunsCoinsAndStartsANewRun()
	{
		int rings = RunThroughRings();
		int coins = Count(InventoryManager.ComsumableType.Coins);
		GameHost.Click("PauseButton");
		GameHost.Click("RetryButton");
		Assert.Equal("Restart Game?", Text("DialogTitle"));
		// Answering No returns to the pause with the coins unchanged, so the run's rings are not
		// credited before a Yes.
		GameHost.Click("DialogNoButton");
		Assert.True(Paused);
		Assert.NotNull(EngineHost.Find("PausePanel"));
		Assert.Equal(coins, Count(InventoryManager.ComsumableType.Coins));

		GameHost.Click("RetryButton");
		GameHost.Click("DialogYesButton");
		EngineHost.Run(2f, GameHost.Frame);
		// With 100 coins before and 12 rings, the balance becomes 112. totalCollected equals the
		// rings because the world started with empty prefs.
		Assert.Equal(coins + rings, Count(InventoryManager.ComsumableType.Coins));
		Assert.Equal(rings, KeychainPrefs.GetFloat("totalCollected"));
		Assert.Equal(1, KeychainPrefs.GetInt("GamesPlayed"));
		Assert.False(Paused);
		Assert.Null(EngineHost.Find("PausePanel"));
		Assert.Null(EngineHost.Find("MainMenuPanel"));
		Assert.True(Player.Distance < 1f);
		// Waits up to 900 frames (30 seconds) for the new run to start moving, then checks that it
		// covers ground.
		for (int i = 0; i < 900 && Player.Distance < 1f; i++) EngineHost.Step(GameHost.Frame);
		RunTests.Drive(1f);
		Assert.True(Player.Distance > 5f, "the new run did not start");
		NoEndsExceptions();
	}

	[Fact]
	public void MainMenuFromThePauseAsksFirstThenSavesTheRunsCoinsAndGoesBackToTheMenu()
	{
		int rings = RunThroughRings();
		int coins = Count(InventoryManager.ComsumableType.Coins);
		GameHost.Click("PauseButton");
		GameHost.Click("PauseMainMenuButton");
		Assert.Equal("Quit Current Game?", Text("DialogTitle"));
		GameHost.Click("DialogYesButton");
		EngineHost.Run(2f, GameHost.Frame);
		Assert.Equal(coins + rings, Count(InventoryManager.ComsumableType.Coins));
		Assert.Equal(1, KeychainPrefs.GetInt("GamesPlayed"));
		Assert.NotNull(EngineHost.Find("MainMenuPanel"));
		Assert.True(Hud.inMainMenu);
		Assert.False(Paused);
		// Leaving to the menu restores the play speed of 1.5 rather than keeping the pause's 0.
		Assert.Equal(1.5f, Time.timeScale);
		Assert.Null(EngineHost.Find("ProductName")); // no upsell after leaving a run
		GameHost.Click("PlayButton");
		// Up to 900 frames for the HUD to report that the game has started after Play.
		for (int i = 0; i < 900 && !Hud.startGame; i++) EngineHost.Step(GameHost.Frame);
		Assert.True(Hud.startGame);
		NoEndsExceptions();
	}

	[Fact]
	public void GameOverShowsTheRunsResultsMarksANewBestCreditsItsCoinsOnceAndOffersAnItem()
	{
		int rings = RunThroughRings();
		int coins = Count(InventoryManager.ComsumableType.Coins);
		RunIntoTheNextHazard(false);
		CloseEarnedAchievements();
		Assert.NotNull(EngineHost.Find("MainMenuPanel"));
		int distance = KeychainPrefs.GetInt("runDistance");
		Assert.True(distance > 50, "distance " + distance);
		Assert.Equal(distance + "<", Text("Distance"));
		// The prefix ">  [31A8FF]" is 11 characters long, so Substring(11) is the ring count.
		Assert.StartsWith(">  [31A8FF]", Text("Gems"));
		int runRings = int.Parse(Text("Gems").Substring(11));
		Assert.True(runRings >= rings, "rings " + runRings);
		Assert.Equal("10*", Text("Multiplier"));
		float best = KeychainPrefs.GetFloat("bestScore");
		// The multiplier is 10 and each ring is worth 5, so a distance of 80 with 4 rings needs a
		// best of at least (80 + 20) * 10 = 1000.
		Assert.True(best >= (distance + 5 * runRings) * 10, "best " + best);
		Assert.Equal(best.ToString(), Text("Score"));
		Assert.Equal(distance, KeychainPrefs.GetInt("bestDistance"));
		// A new best shows NewHighScore in place of ScoreTitle.
		Assert.NotNull(EngineHost.Find("NewHighScore"));
		Assert.Null(EngineHost.Find("ScoreTitle"));
		// An exact sum means the run's coins were credited once, not twice.
		Assert.Equal(coins + runRings, Count(InventoryManager.ComsumableType.Coins));
		Assert.Equal(runRings, KeychainPrefs.GetFloat("totalCollected"));
		Assert.Equal(">  [000000]" + (coins + runRings) + "[-]", Text("GemsBalance"));
		Assert.Equal(1, KeychainPrefs.GetInt("GamesPlayed"));
		Assert.Equal("Now Able to buy!", Text("ProductHeader"));
		Assert.NotEqual("", Text("ProductName"));

		GameHost.Click("BuySomethingButton");
		EngineHost.Run(1f, GameHost.Frame);
		Assert.True(Scenes.Store.panelParentRoot.activeInHierarchy);
		GameHost.Click("StoreBackButton");
		EngineHost.Run(1f, GameHost.Frame);
		Assert.False(Scenes.Store.panelParentRoot.activeInHierarchy);
		Assert.NotNull(EngineHost.Find("MainMenuPanel"));

		// A second run below the best: not marked, and its coins credited once too.
		KeychainPrefs.SetFloat("bestScore", 1000000f);
		coins = Count(InventoryManager.ComsumableType.Coins);
		float collected = KeychainPrefs.GetFloat("totalCollected");
		GameHost.Click("PlayButton");
		for (int i = 0; i < 900 && !Hud.startGame; i++) EngineHost.Step(GameHost.Frame);
		RunIntoTheNextHazard(false);
		CloseEarnedAchievements();
		Assert.Equal(KeychainPrefs.GetInt("runDistance") + "<", Text("Distance"));
		Assert.Equal(1000000f, KeychainPrefs.GetFloat("bestScore"));
		Assert.Null(EngineHost.Find("NewHighScore"));
		Assert.NotNull(EngineHost.Find("ScoreTitle"));
		// This run's coins are taken from the rise in totalCollected. For example, 12 before and
		// 20 after means the balance must grow by 8.
		Assert.Equal(coins + (int)(KeychainPrefs.GetFloat("totalCollected") - collected), Count(InventoryManager.ComsumableType.Coins));
		Assert.Equal(2, KeychainPrefs.GetInt("GamesPlayed"));
		NoEndsExceptions();
	}

	// With every other condition met, no game-over ad comes where the settings place ads Never.
	[Fact]
	public void NoGameOverAdWhereTheSettingsSayNever()
	{
		RunTests.StartRun();
		KeychainPrefs.SetInt("LaunchCountForAds", 10);
		typeof(GameHud).GetField("runsThisSession", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Hud, 5);
		Hud.runStartTime = Time.realtimeSinceStartup - 60f;
		Assert.True(Hud.ShouldShowGameOverAdBeforeGameOver());
		GameValues.adsPlacement = GameValues.GameOverAdsPlacement.Never; // as adsShownWhen "Never" sets it at a run's start
		// adsPlacement is static, so it is restored in finally; a failing assertion then can't
		// leave Never in place for later tests.
		try { Assert.False(Hud.ShouldShowGameOverAdBeforeGameOver()); }
		finally { GameValues.adsPlacement = GameValues.GameOverAdsPlacement.After; }
	}

	// A stopped throb ends, so the icon can throb again.
	[Fact]
	public void AnIconThrobsAgainAfterItsThrobIsStopped()
	{
		GameHost.NewWorld();
		ThrobbingIcon icon = new GameObject("StartButton").AddComponent<ThrobbingIcon>();
		// One frame is stepped before Throb is called. The second Throb uses the same arguments as
		// the first.
		EngineHost.Step(GameHost.Frame);
		icon.Throb(10f, 2.5f, 1.2f);
		Assert.True(icon.isThrobbing);
		icon.StopThrob();
		Assert.False(icon.isThrobbing);
		icon.Throb(10f, 2.5f, 1.2f);
		Assert.True(icon.isThrobbing);
	}

	// Leaving a run from the pause keeps the saved best, so the next run raises its Best Run stone again.
	[Fact]
	public void EveryRunOfALaunchRaisesTheBestRunTombstone()
	{
		GameHost.NewWorld();
		KeychainPrefs.SetInt("StartupCount", 1);
		KeychainPrefs.SetInt("ShowTutorial", 0);
		KeychainPrefs.SetInt("bestDistance", 60);
		GameHost.Boot();
		EngineHost.Run(2f, GameHost.Frame);
		// Two runs in one launch. The second shows that leaving the first from the pause didn't
		// use up the tombstone.
		for (int run = 1; run <= 2; run++)
		{
			GameHost.Click("PlayButton");
			for (int i = 0; i < 900 && !Hud.startGame; i++) EngineHost.Step(GameHost.Frame);
			for (int i = 0; i < 10 * 30 && !TileGenerator.GetInstance.TombstonePending(); i++) RunTests.Drive(GameHost.Frame);
			Assert.True(TileGenerator.GetInstance.TombstonePending(), "no tombstone in run " + run);
			Assert.InRange(Player.Distance, 60f, 80f);
			GameHost.Click("PauseButton");
			GameHost.Click("PauseMainMenuButton");
			GameHost.Click("DialogYesButton");
			EngineHost.Run(2f, GameHost.Frame);
		}
	}

	// A death past the resurrect distance (the prices' Resurrects initialDistance) offers to resurrect.
	static void DieFarOut(int resurrects = 0)
	{
		RunTests.StartRun();
		Give(InventoryManager.ComsumableType.Resurrects, resurrects);
		// Taking the turns lets the runner get past them and die at a later hazard, beyond the
		// resurrect distance.
		RunIntoTheNextHazard(true);
		Assert.True(Player.Distance > FetchPrices.GetInstance.resurrectInitDist, "died at " + Player.Distance);
		Assert.NotNull(EngineHost.Find("ResurrectPanel"));
		// The panel shows the score truncated to an int.
		Assert.Equal(((int)Hud.currScore).ToString(), Text("ResurrectScore"));
	}

	static void PlayGoesOn()
	{
		Assert.Null(EngineHost.Find("ResurrectPanel"));
		float distance = Player.Distance;
		// Three seconds alive and more than 20 units covered show that the run really resumed.
		EngineHost.Run(3f, GameHost.Frame);
		Assert.False(Player.dead);
		Assert.True(Hud.startGame);
		Assert.True(Player.Distance > distance + 20, "no play after resurrecting: " + Player.Distance);
		Assert.NotNull(EngineHost.Find("InGameHUD"));
		NoEndsExceptions();
	}

	[Fact]
	public void AResurrectItemIsSpentToResurrectAndPlayGoesOn()
	{
		DieFarOut(1);
		Assert.Equal("You have 1\nresurrects remaining", Text("ResurrectText"));
		GameHost.Click("ResurrectButton");
		// The one resurrect item is spent, and the pelican's follow particles are playing.
		Assert.Equal(0, Count(InventoryManager.ComsumableType.Resurrects));
		Assert.True(PowerupManager.instance.GetPelican().particleOnFollow.isPlaying);
		PlayGoesOn();
	}

	[Fact]
	public void WithoutAResurrectItemItsPriceInBucksIsSpent()
	{
		DieFarOut();
		// With no item, the price is 10 bucks. Giving 12 leaves 2 after the click.
		Assert.Equal("Continue your game for\n[[AAFF55]10", Text("ResurrectText"));
		Give(InventoryManager.ComsumableType.Bucks, 12);
		GameHost.Click("ResurrectButton");
		Assert.Equal(2, Count(InventoryManager.ComsumableType.Bucks));
		PlayGoesOn();
	}

	[Fact]
	public void TooFewBucksOpenTheBucksStoreAndNoThanksEndsTheRun()
	{
		DieFarOut();
		Give(InventoryManager.ComsumableType.Bucks, 5);
		// 5 bucks is below the price of 10, so the in-app store opens and nothing is spent. Going
		// back from the store returns to the resurrect panel.
		GameHost.Click("ResurrectButton");
		EngineHost.Run(1f, GameHost.Frame);
		Assert.True(Scenes.InAppStore.panelParentRoot.activeInHierarchy);
		Assert.Equal(5, Count(InventoryManager.ComsumableType.Bucks));
		GameHost.Click("InAppStoreBackButton");
		EngineHost.Run(1f, GameHost.Frame);
		Assert.NotNull(EngineHost.Find("ResurrectPanel"));

		// Declining ends the run with the normal results, and the bucks stay at 5.
		GameHost.Click("NoThanksButton");
		EngineHost.Run(1f, GameHost.Frame);
		CloseEarnedAchievements();
		Assert.Null(EngineHost.Find("ResurrectPanel"));
		Assert.NotNull(EngineHost.Find("MainMenuPanel"));
		Assert.Equal(KeychainPrefs.GetInt("runDistance") + "<", Text("Distance"));
		Assert.True(KeychainPrefs.GetInt("runDistance") > FetchPrices.GetInstance.resurrectInitDist);
		Assert.Equal(5, Count(InventoryManager.ComsumableType.Bucks));
		NoEndsExceptions();
	}

	// The runner stopped at a turn's wall still stands in its turn zone, so the resurrect pelican takes the turn.
	[Fact]
	public void ResurrectingAfterRunningIntoATurnsWallTakesTheTurn()
	{
		RunTests.StartRun();
		Give(InventoryManager.ComsumableType.Resurrects, 1);
		while (Player.Distance < FetchPrices.GetInstance.resurrectInitDist) RunTests.Drive(1f);
		RunTests.RunUpTo(t => t.turn, 12f);
		RunIntoTheNextHazard(false);
		GameHost.Click("ResurrectButton");
		PlayGoesOn();
	}
}
