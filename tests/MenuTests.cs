/*
 * Drives the main menu through clicks and back presses and checks the saved prefs, labels and
 * sound state behind them. Launch builds a new world, marks the player as returning, lets a
 * callback seed prefs and then boots and runs 4 s so that the menu is up. Text reads a label from
 * an active object, and BackToMenu clicks a back button and expects the main menu panel again.
 * Tests read PlayerPrefs and KeychainPrefs directly to confirm what the menu stored.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
	// A returning player's launch to the main menu, with prefs saved before it.
	static void Launch(System.Action savedBefore = null)
	{
		GameHost.NewWorld();
		KeychainPrefs.SetInt("StartupCount", 1);
		// Runs after StartupCount is set and before Boot, so the game finds the seeded values at
		// launch.
		if (savedBefore != null) savedBefore();
		GameHost.Boot();
		EngineHost.Run(4f, GameHost.Frame);
	}

	static string Text(string name)
	{
		GameObject go = EngineHost.Find(name);
		// Fails with the object's name when nothing active has it, instead of a null reference on
		// GetComponent.
		Assert.True(go != null, "no active object named " + name);
		return go.GetComponent<UILabel>().text;
	}

	static void BackToMenu(string backButton)
	{
		GameHost.Click(backButton);
		// Half a second lets the panel change finish before the main menu is looked for.
		EngineHost.Run(0.5f, GameHost.Frame);
		Assert.NotNull(EngineHost.Find("MainMenuPanel"));
	}

	[Fact]
	public void OptionsSaveAndApplyTheVolumesAndTogglesAndShowThemOnReopening()
	{
		Launch();
		GameHost.Click("OptionsButton");
		OptionsPanelScript options = Scenes.Hud.optionsPanelScript;
		options.musicSlider.sliderValue = 0.25f; // where a drag leaves the thumb
		options.soundSlider.sliderValue = 0.5f;
		// Each click turns off a setting that was on; the notifications one also opens a dialog.
		GameHost.Click("SubtitlesCheckbox");
		GameHost.Click("TutorialCheckbox");
		GameHost.Click("NotificationsCheckbox");
		Assert.Equal("Notifications", Text("DialogTitle"));
		Assert.StartsWith("You will no longer be notified", Text("DialogBody"));
		Assert.Equal("Ok", Text("DialogOkLabel"));
		GameHost.Click("DialogOkButton");
		Assert.Null(EngineHost.Find("Dialog"));
		BackToMenu("OptionsBackButton");
		Assert.Null(EngineHost.Find("OptionsPanel"));

		// The values must be both saved to prefs and applied to the SoundManager, and the tutorial
		// flag must reach the tile generator.
		Assert.Equal(0.25f, PlayerPrefs.GetFloat("MusicVolume"));
		Assert.Equal(0.5f, PlayerPrefs.GetFloat("SoundVolume"));
		Assert.Equal(0.25f, SoundManager.GetInstance.GetMusicVol());
		Assert.Equal(0.5f, SoundManager.GetInstance.GetSoundVol());
		Assert.Equal(0, PlayerPrefs.GetInt("ShowSubtitles"));
		Assert.Equal(0, PlayerPrefs.GetInt("ShowTutorial"));
		Assert.False(Scenes.Tiles.tutorialActive);
		Assert.False(LocalNotificationsManager.Instance.IsLocalNotificationsEnabled());

		// Reopening the same options script must show the saved values again.
		GameHost.Click("OptionsButton");
		Assert.Equal(0.25f, options.musicSlider.sliderValue);
		Assert.Equal(0.5f, options.soundSlider.sliderValue);
		Assert.False(options.captionToggleButton.isChecked);
		Assert.False(options.tutorialToggleButton.isChecked);
		Assert.False(options.notificationsButton.isChecked);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void SavedVolumesAreAppliedAtLaunchAndTheMusicPlaysAtTheNewVolume()
	{
		Launch(() => { PlayerPrefs.SetFloat("MusicVolume", 0.2f); PlayerPrefs.SetFloat("SoundVolume", 0.4f); });
		Assert.Equal(0.2f, SoundManager.GetInstance.GetMusicVol());
		GameHost.Click("OptionsButton");
		Assert.Equal(0.2f, Scenes.Hud.optionsPanelScript.musicSlider.sliderValue);
		Assert.Equal(0.4f, Scenes.Hud.optionsPanelScript.soundSlider.sliderValue);
		// The new slider value reaches the music source's volume after one frame step.
		Scenes.Hud.optionsPanelScript.musicSlider.sliderValue = 0.6f;
		EngineHost.Step(GameHost.Frame);
		Assert.Equal(0.6f, SoundManager.GetInstance.currentMusicSource.volume);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void TurningNotificationsBackOnSchedulesThemAndSaysSo()
	{
		// Starting with LocalNotify at 0, the click turns notifications on and stores 1.
		Launch(() => PlayerPrefs.SetInt("LocalNotify", 0));
		GameHost.Click("OptionsButton");
		Assert.False(Scenes.Hud.optionsPanelScript.notificationsButton.isChecked);
		GameHost.Click("NotificationsCheckbox");
		Assert.StartsWith("You will now be notified", Text("DialogBody"));
		Assert.Equal(1, PlayerPrefs.GetInt("LocalNotify"));
	}

	[Fact]
	public void StatsShowTheSavedTotalsOfTwoRuns()
	{
		Launch(() =>
		{
			PlayerPrefs.SetFloat("bestScore", 1520f);
			PlayerPrefs.SetInt("bestDistance", 830);
			PlayerPrefs.SetInt("gameCount", 2);
			PlayerPrefs.SetInt("totalDistance", 1290);
			PlayerPrefs.SetFloat("totalCollected", 75f);
			PlayerPrefs.SetInt("roundRings", 48);
		});
		GameHost.Click("StatsButton");
		Assert.Null(EngineHost.Find("MainMenuPanel"));
		Assert.Equal("1520", Text("BestScore"));
		// Distances are shown with a trailing '<'; collected totals are checked only at the end of
		// their text, with MostCollected showing roundRings.
		Assert.Equal("830<", Text("BestDistance"));
		Assert.Equal("2", Text("GamesPlayed"));
		Assert.Equal("1290<", Text("TotalDistance"));
		Assert.EndsWith("75", Text("TotalCollected"));
		Assert.EndsWith("48", Text("MostCollected"));
		BackToMenu("StatsBackButton");
		Assert.Null(EngineHost.Find("StatsPanel"));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void StatsButtonsOpenTheGemsStoreTheFacebookConnectOrFriendsBoardAndOnAmazonGameCircle()
	{
		// Set to Amazon before launch and back to Google in finally; on Amazon the Stats panel has
		// a GameCircle button and no GameCenter one.
		GameConstants.app_platform = "Amazon";
		try
		{
			Launch();
			GameHost.Click("StatsButton");
			Assert.Null(EngineHost.Find("StatsGameCenterButton"));
			GameHost.Click("StatsGameCircleButton");
			Assert.Equal(new[] { "leaderboards" }, GameCircle.OverlaysShown.ToArray());
			GameHost.Click("StatsMoreGemsButton");
			Assert.NotNull(EngineHost.Find("InAppStorePanel"));
			GameHost.Click("InAppStoreBackButton");
			// Before login the Facebook leaderboard button shows the connect panel; after
			// connecting and half a second, the same button opens the leaderboard and closes
			// Stats.
			GameHost.Click("StatsFbLeaderboardButton");
			Assert.Equal("CONNECT TO", Text("FBConnectTitle"));
			GameHost.Click("FBConnectButton");
			EngineHost.Run(0.5f, GameHost.Frame);
			GameHost.Click("StatsFbLeaderboardButton");
			EngineHost.Run(1f, GameHost.Frame);
			Assert.NotNull(EngineHost.Find("FBLeaderboardPanel"));
			Assert.Null(EngineHost.Find("StatsPanel"));
			Assert.Empty(EngineHost.Exceptions);
		}
		finally { GameConstants.app_platform = "Google"; }
	}

	[Fact]
	public void ResetClearsProgressAndSeedsTheStartingBalances()
	{
		Launch(() =>
		{
			PlayerPrefs.SetInt("Coins", 1234);
			PlayerPrefs.SetInt("Spins", 7);
			PlayerPrefs.SetFloat("bestScore", 1520f);
			PlayerPrefs.SetInt("gameCount", 2);
		});
		Assert.Contains("1234", Text("GemsBalance"));
		GameHost.Click("ResetButton");
		// Coins and spins are set back to the starting amounts, while bestScore and gameCount are
		// removed outright.
		Assert.Equal(GameConstants.START_COINS_AMOUNT, PlayerPrefs.GetInt("Coins"));
		Assert.Equal(GameConstants.START_SPINS_AMOUNT, PlayerPrefs.GetInt("Spins"));
		Assert.False(PlayerPrefs.HasKey("bestScore"));
		Assert.False(PlayerPrefs.HasKey("gameCount"));
		Assert.Contains(GameConstants.START_COINS_AMOUNT.ToString(), Text("GemsBalance"));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void ResetLeavesNoOldBucksStreakerOrRunCountBehind()
	{
		Launch(() =>
		{
			PlayerPrefs.SetInt("Bucks", 37);
			PlayerPrefs.SetInt("Girl", 1);
			PlayerPrefs.SetString("EQUIPPED.Streaker", "Girl");
			PlayerPrefs.SetInt("gameCount", 7);
		});
		GameHost.Click("ResetButton");
		// The whole label text, markup included, is compared.
		Assert.Equal("[ [000000]0[-]", Text("BucksBalance"));
		Assert.Equal("SkinnyGuy", InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Streaker).productKey);
		GameHost.Click("PlayButton");
		EngineHost.Run(2f, GameHost.Frame);
		// Counts from the reset: one run after it gives 1, not 8.
		Assert.Equal(1, PlayerPrefs.GetInt("gameCount"));
	}

	[Fact]
	public void OptionsOpenedAfterAResetKeepTheToggles()
	{
		// All three toggles start off; options are opened once before the reset and again after
		// it, and each pref must then read 1.
		Launch(() => { PlayerPrefs.SetInt("ShowSubtitles", 0); PlayerPrefs.SetInt("ShowTutorial", 0); PlayerPrefs.SetInt("LocalNotify", 0); });
		GameHost.Click("OptionsButton");
		BackToMenu("OptionsBackButton");
		GameHost.Click("ResetButton");
		GameHost.Click("OptionsButton");
		Assert.Equal(new[] { 1, 1, 1 }, new[] { PlayerPrefs.GetInt("ShowSubtitles"), PlayerPrefs.GetInt("ShowTutorial"), PlayerPrefs.GetInt("LocalNotify") });
	}

	[Fact]
	public void BackButtonLeavesOptionsAndStatsAndAsksBeforeQuittingFromTheMenu()
	{
		Launch();
		GameHost.Click("OptionsButton");
		FLIPCallbacks.PressBackButton();
		EngineHost.Run(0.5f, GameHost.Frame);
		Assert.Null(EngineHost.Find("OptionsPanel"));
		GameHost.Click("StatsButton");
		FLIPCallbacks.PressBackButton();
		EngineHost.Run(0.5f, GameHost.Frame);
		Assert.Null(EngineHost.Find("StatsPanel"));
		Assert.NotNull(EngineHost.Find("MainMenuPanel"));

		// From the menu, a back press needs one frame step to open the quit dialog; No closes it
		// without quitting, and Yes sets QuitRequested.
		FLIPCallbacks.PressBackButton();
		EngineHost.Step(GameHost.Frame);
		Assert.StartsWith("Quit ", Text("DialogTitle"));
		GameHost.Click("DialogNoButton");
		Assert.Null(EngineHost.Find("Dialog"));
		Assert.False(EngineHost.QuitRequested);
		FLIPCallbacks.PressBackButton();
		EngineHost.Step(GameHost.Frame);
		GameHost.Click("DialogYesButton");
		Assert.True(EngineHost.QuitRequested);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void BackButtonDoesNothingDuringARun()
	{
		Launch();
		GameHost.Click("PlayButton");
		for (int i = 0; i < 600 && !Scenes.Hud.startGame; i++) EngineHost.Step(GameHost.Frame); // the intro plays first
		Assert.True(Scenes.Hud.startGame);
		// During a run the press returns false and opens no dialog.
		Assert.False(FLIPCallbacks.PressBackButton());
		Assert.Null(EngineHost.Find("Dialog"));
	}

	[Fact]
	public void TheFreeSpinDialogShowsOnlyOnceADay()
	{
		Launch();
		int shown = 0;
		// Ten checks in a row show the dialog only the first time; it needs one frame step before
		// its labels can be found.
		for (int run = 0; run < 10; run++)
			if (Scenes.Hud.CheckAndShowSpinAwardedDialog()) shown++;
		Assert.Equal(1, shown);
		EngineHost.Step(GameHost.Frame);
		Assert.Equal("Free Spin To Win", Text("DialogTitle"));
		Assert.Equal("Spin Now!", Text("DialogOkLabel"));
	}
}
