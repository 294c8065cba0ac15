using UnityEngine;
using Xunit;

// The start: from the boot scene a returning player reaches the main menu; a first launch goes into play.
public class MainMenuTests
{
	[Fact]
	public void ReturningPlayerReachesTheMainMenuWithItsButtonsAndBalances()
	{
		GameHost.NewWorld();
		KeychainPrefs.SetInt("StartupCount", 1);
		GameHost.Boot();
		EngineHost.Run(0.5f, GameHost.Frame);
		// The menu is shown twice at launch: its music's second start plays the intro again instead of leaving it stopped.
		Assert.True(SoundManager.GetInstance.currentMusicSource.isPlaying, "no menu music");
		EngineHost.Run(3.5f, GameHost.Frame);
		Assert.True(Scenes.Menu.activeInHierarchy);
		foreach (string button in new[] { "PlayButton", "StoreButton", "SpinnerButton", "OptionsButton", "StatsButton", "AchievementsButton", "CollectionButton" })
			Assert.True(EngineHost.Find("MainMenuPanel/" + button) != null, button);
		Assert.Contains(GameConstants.START_COINS_AMOUNT.ToString(), EngineHost.Find("GemsBalance").GetComponent<UILabel>().text);
		Assert.Null(EngineHost.Find("LoadingText"));
		Assert.True(Scenes.Hud.inMainMenu);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void FirstLaunchGoesStraightIntoTheTutorialRun()
	{
		GameHost.NewWorld();
		GameHost.Boot();
		EngineHost.Run(2f, GameHost.Frame);
		Assert.False(Scenes.Hud.inMainMenu);
		Assert.False(Scenes.Menu.activeInHierarchy);
		Assert.True(Scenes.Tiles.tutorialActive);
		Assert.Equal(0, KeychainPrefs.GetInt("StartupCount")); // a tutorial run is not counted as a start
		Assert.Empty(EngineHost.Exceptions);
	}
}
