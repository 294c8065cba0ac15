/*
 * Drives the game through its host to check progress and social features: achievements, the
 * death-photo collection, tweeting, Facebook connect, score posting and leaderboards, Game Center
 * friends' scores and GameCircle reporting. Each test starts with BootToMenu, which builds a new
 * world and boots it as a returning player. The test then works the game as a player would,
 * through Press, which clicks a widget and lets frames run, or by calling a manager directly.
 * PlayAndGetCaught plays a run from the menu and ends it with a caught death, which unlocks a
 * photo and can complete the photo set's achievement.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

public class ProgressTests
{
	/// <summary>
	/// The prefs are written after NewWorld and before Boot so that the booted game reads them. A
	/// startup count of 1 with the tutorial off starts on the main menu, and the 3 s of frames let
	/// that menu come up.
	/// </summary>
	static void BootToMenu()
	{
		GameHost.NewWorld();
		KeychainPrefs.SetInt("StartupCount", 1);
		KeychainPrefs.SetInt("ShowTutorial", 0);
		GameHost.Boot();
		EngineHost.Run(3f, GameHost.Frame);
	}

	static void Press(Component button)
	{
		// Click returns false when the widget could not be clicked, which the message reports as
		// not active. The 0.2 s of frames afterwards let the screen change settle before the
		// caller looks at it.
		Assert.True(EngineHost.Click(button.gameObject), button.name + " is not active");
		EngineHost.Run(0.2f, GameHost.Frame);
	}

	static int Bucks() { return InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Bucks); }

	// A run ended as the chaser ends it: caught.
	static void PlayAndGetCaught()
	{
		Press(Scenes.Hud.mainMenuPlayButton);
		// Waits at most 900 frames for the intro to hand over to play. Nothing asserts here, so a
		// run that never starts fails at a later check.
		for (int i = 0; i < 900 && !Scenes.Hud.startGame; i++) EngineHost.Step(GameHost.Frame);
		// The death type is set before GameOver because the photo shown follows it: Caught gives
		// the one captioned Tackled!.
		Scenes.Player.currentDeathType = GameOverScript.DeathType.Caught;
		Scenes.Player.GameOver(true);
		EngineHost.Run(1f, GameHost.Frame);
	}

	[Fact]
	public void TheRunThatCompletesThePhotoSetCompletesItsAchievementOnceWithItsRewardAndClosingGoesOnToTheMenu()
	{
		BootToMenu();
		// Two photos are marked unlocked beforehand, so the Caught photo this run unlocks is the
		// last of the three and completes the set.
		KeychainPrefs.SetInt("col_Any_Pit_unlocked", 1);
		KeychainPrefs.SetInt("col_SkinnyGuy_Car_unlocked", 1);
		int spins = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Spins);
		PlayAndGetCaught();
		Press(CollectionWonScript.instance.closeTrophyButton);
		AchievementsManager achievements = AchievementsManager.instance;
		Assert.True(achievements.earnedTitleText.activeInHierarchy);
		string rows = "";
		foreach (AchievementListItem row in achievements.scrollListObject.GetComponentsInChildren(typeof(AchievementListItem)))
			rows += row.achievementName.text + ";";
		Assert.Contains("[FFFFFF]allPhotos;", rows);
		Assert.Equal(spins + 5, InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Spins));
		Press(achievements.closeButton);
		EngineHost.Run(1f, GameHost.Frame);
		Assert.False(AchievementsManager.achievementsIsActive);
		Assert.True(Scenes.Menu.activeInHierarchy);
		// A second report of the same achievement returns false, and the unchanged spin count
		// shows that its 5-spin reward came once.
		Assert.False(achievements.ReportAchievementComplete("streaker.allPhotos"));
		Assert.Equal(spins + 5, InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Spins));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void TheNextRunDoesNotShowTheAchievementEarnedBeforeAgain()
	{
		BootToMenu();
		KeychainPrefs.SetInt("col_Any_Pit_unlocked", 1);
		KeychainPrefs.SetInt("col_SkinnyGuy_Car_unlocked", 1);
		PlayAndGetCaught();
		Press(CollectionWonScript.instance.closeTrophyButton);
		Press(AchievementsManager.instance.closeButton);
		EngineHost.Run(1f, GameHost.Frame);
		PlayAndGetCaught(); // the photo is unlocked already: nothing completes
		EngineHost.Run(1f, GameHost.Frame);
		Assert.False(AchievementsManager.achievementsIsActive);
	}

	[Fact]
	public void IncrementalAchievementsAddUpAcrossRunsToTheirTarget()
	{
		BootToMenu();
		AchievementsManager achievements = AchievementsManager.instance;
		// hitBanana adds up across calls: 4 then 5 store 9 under its ".c" key without completing
		// it, and 3 more (12) completes it, so its target lies between 10 and 12. After that, a
		// further increment returns false, as does an id with no achievement.
		Assert.False(achievements.IncrementAchievementCount("streaker.hitBanana", 4));
		Assert.False(achievements.IncrementAchievementCount("streaker.hitBanana", 5));
		Assert.Equal(9, KeychainPrefs.GetInt("streaker.hitBanana.c"));
		Assert.Equal(0, achievements.GetCompletedAchievementCount());
		Assert.True(achievements.IncrementAchievementCount("streaker.hitBanana", 3));
		Assert.False(achievements.IncrementAchievementCount("streaker.hitBanana", 1));
		Assert.False(achievements.IncrementAchievementCount("streaker.noSuchOne", 1));
		Assert.Equal(1, achievements.GetCompletedAchievementCount());

		// One completed by an outside count stays complete through a progress sync: its reward comes once.
		int spins = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Spins);
		// allPhotos is reported with a count of 1, a progress sync and 6 s of frames run, and the
		// same report comes again; the spins must rise by the 5-spin reward only once.
		achievements.CheckAchievement("streaker.allPhotos", 1, true);
		achievements.UpdateAchievementProgress();
		EngineHost.Run(6f, GameHost.Frame);
		achievements.CheckAchievement("streaker.allPhotos", 1, true);
		Assert.Equal(spins + 5, InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Spins));
	}

	[Fact]
	public void ACaughtDeathUnlocksItsPhotoOnceAndTheCollectionShowsItAmongTheLockedOnes()
	{
		BootToMenu();
		PlayAndGetCaught();
		Assert.Equal("Tackled!", CollectionWonScript.instance.description.text);
		Press(CollectionWonScript.instance.closeTrophyButton);
		EngineHost.Run(1f, GameHost.Frame);
		Press(Scenes.Hud.collectionButton);
		string captions = "";
		foreach (CollectionListItem cell in CollectionManager.instance.scrollListObject.GetComponentsInChildren(typeof(CollectionListItem)))
			captions += cell.caption.text + ";";
		// The collection lists three cells in child order: the unlocked photo shows its caption
		// and each still-locked one shows ???.
		Assert.Equal("Tackled!;???;???;", captions);
		Press(CollectionManager.instance.backButton);
		EngineHost.Run(1f, GameHost.Frame);
		PlayAndGetCaught();
		Assert.False(CollectionWonScript.instance.gameObject.activeSelf);
	}

	[Fact]
	public void ThePhotoSetIsCompleteOnlyOnceEveryPhotoIsUnlocked()
	{
		BootToMenu();
		CollectionManager collection = CollectionManager.instance;
		// FindCollectable returns null for a character and death pair with no photo.
		// MarkCollectionCompleted turns true only when the last of the three photos is marked:
		// false, false, then true.
		Assert.False(collection.MarkCollectionCompleted(collection.FindCollectable("SkinnyGuy", GameOverScript.DeathType.Car)));
		Assert.Null(collection.FindCollectable("Girl", GameOverScript.DeathType.Car));
		Assert.False(collection.MarkCollectionCompleted(collection.FindCollectable("Girl", GameOverScript.DeathType.Pit)));
		Assert.True(collection.MarkCollectionCompleted(collection.FindCollectable("Girl", GameOverScript.DeathType.Caught)));
	}

	[Fact]
	public void TweetingFromGameOverSignsInFirstPostsTheScoreAndHidesTheButton()
	{
		BootToMenu();
		// The tweet text is built from the lastScoreGO pref, so setting it to 1234 lets the test
		// match the start of the posted text.
		PlayerPrefs.SetString("lastScoreGO", "1234");
		int bucks = Bucks(), coins = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins);
		GameObject tweet = Scenes.GameOver.twitterButton.gameObject;
		Press(tweet.GetComponent<UIButton>());
		Assert.StartsWith("I got 1234 points", Assert.Single(TwitterAndroid.Tweets));
		Assert.Equal("Post Succeeded", SocialManager.instance.dialog.titleText.text);
		Assert.False(tweet.activeSelf);
		Assert.Equal(bucks, Bucks()); // the code grants nothing for a tweet
		Assert.Equal(coins, InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins));
	}

	[Fact]
	public void ARefusedTwitterLoginPostsNothingAndSaysSo()
	{
		BootToMenu();
		TwitterAndroid.RefuseLogin = true;
		Press(Scenes.GameOver.twitterButton);
		Assert.Empty(TwitterAndroid.Tweets);
		Assert.Equal("Login Failed", SocialManager.instance.dialog.titleText.text);
		Assert.True(Scenes.GameOver.twitterButton.gameObject.activeSelf);
	}

	[Fact]
	public void FacebookConnectGrantsItsRewardOnceThenSharesInvitesAndLogsOut()
	{
		BootToMenu();
		SocialManager social = SocialManager.instance;
		FBConnectScreen screen = social.fbConnectScreen;
		int bucks = Bucks();
		GameHost.Click("StatsButton");
		GameHost.Click("StatsFbLeaderboardButton");
		Assert.Equal("CONNECT TO", screen.titleText.text);
		Press(screen.connectButton);
		Assert.True(social.IsConnectedToFB());
		Assert.Equal(bucks + social.GetFbReward(), Bucks());

		// PromptFbConnect on a connected account shows the screen in its connected state. It is
		// opened again before each press, and Facebook.Posts records the share as a feed post and
		// the invite as an apprequests call, in that order.
		social.PromptFbConnect(delegate { });
		Assert.Equal("CONNECTED TO", screen.titleText.text);
		Press(screen.shareButton);
		Assert.Equal("Post Succeeded", social.dialog.titleText.text);
		social.PromptFbConnect(delegate { });
		Press(screen.inviteButton);
		Assert.Equal(new[] { "feed", "apprequests" }, Facebook.Posts.ConvertAll(p => p.Key).ToArray());

		bool loggedOut = false;
		// The logout callback has run by the time DoFacebookLogout returns. Connecting again
		// afterwards leaves bucks at the single reward, so the connect reward is not paid twice.
		social.DoFacebookLogout(delegate { loggedOut = true; });
		Assert.True(loggedOut);
		GameHost.Click("StatsFbLeaderboardButton");
		Press(screen.connectButton);
		Assert.True(social.IsConnectedToFB());
		Assert.Equal(bucks + social.GetFbReward(), Bucks());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void ARefusedFacebookLoginGrantsNothingAndSaysSo()
	{
		BootToMenu();
		Facebook.RefuseLogin = true;
		int bucks = Bucks();
		SocialManager.instance.PromptFbConnect(delegate { });
		Press(SocialManager.instance.fbConnectScreen.connectButton);
		Assert.False(SocialManager.instance.IsConnectedToFB());
		Assert.Equal("Unavailable", SocialManager.instance.dialog.titleText.text);
		Assert.Equal(bucks, Bucks());
	}

	[Fact]
	public void ScoreIsPostedOnlyAboveTheBestAndTheLeaderboardPlacesTheRunAmongFriends()
	{
		BootToMenu();
		// The fake service holds two friends at 300 and 900 and the player's best of 500 under
		// Facebook.UserId. Logging in and half a second of frames load them.
		Facebook.AddFriend("2", "Ann", 300);
		Facebook.AddFriend("3", "Bob", 900);
		Facebook.Scores[Facebook.UserId] = 500;
		SocialManager.instance.DoFacebookLogin();
		EngineHost.Run(0.5f, GameHost.Frame);
		FBScoreManager scores = SocialManager.instance.scoreManager;
		// ReportScore posts only above the stored best: 400 is refused, and 700 replaces 500 once
		// frames let the post finish.
		Assert.False(scores.ReportScore(400));
		Assert.True(scores.ReportScore(700));
		EngineHost.Run(0.2f, GameHost.Frame);
		Assert.Equal(700, Facebook.Scores[Facebook.UserId]);

		// The panel ranks the run's 800, not the stored 700, among the friends: Bob at 900 first,
		// the local user second and Ann at 300 third. Each row's object name begins with its rank,
		// read here as the part before the first space.
		Scenes.Hud.FBLeaderboardActivate(800, 800);
		EngineHost.Run(1f, GameHost.Frame);
		FBLeaderboard board = Scenes.Hud.fbLeaderboardPanel;
		Assert.Equal("800", board.runScoreLabel.text);
		string rows = "";
		foreach (FBLeaderboardListItem row in board.itemList.GetComponentsInChildren(typeof(FBLeaderboardListItem)))
			rows += row.name.Split(' ')[0] + ":" + row.nameLabel.text + "=" + row.scoreLabel.text + " ";
		Assert.Equal("1:Bob=900 2:local-user=800 3:Ann=300 ", rows);
		Press(board.closeButton);
		EngineHost.Run(1f, GameHost.Frame);
		Assert.False(board.gameObject.activeSelf);
	}

	// Ten or more rows stay in rank order in the name-sorted table; a row whose picture found none loads a later one.
	[Fact]
	public void TheLeaderboardKeepsTenFriendsInRankOrderAndARowWithoutAPictureLoadsALaterOne()
	{
		BootToMenu();
		// Eleven friends with ids 2 to 12 and scores 100 to 1100; with the local user's row, the
		// panel holds 12.
		for (int i = 1; i <= 11; i++) Facebook.AddFriend("" + (i + 1), "F" + i, 100 * i);
		SocialManager.instance.DoFacebookLogin();
		EngineHost.Run(0.5f, GameHost.Frame);
		Scenes.Hud.FBLeaderboardActivate(null, 50);
		EngineHost.Run(1f, GameHost.Frame);
		FBLeaderboard board = Scenes.Hud.fbLeaderboardPanel;
		Component[] rows = board.itemList.GetComponentsInChildren(typeof(FBLeaderboardListItem));
		Assert.Equal(12, rows.Length);
		Array.Sort(rows, (a, b) => a.transform.localPosition.x.CompareTo(b.transform.localPosition.x)); // the table's order
		// Sorted by x position, the scores run from 1100 down to the local row's 0, so the rank
		// order holds even though the children are ordered by name.
		string scores = "";
		foreach (FBLeaderboardListItem row in rows) scores += row.scoreLabel.text + " ";
		Assert.Equal("1100 1000 900 800 700 600 500 400 300 200 100 0 ", scores);

		FBProfilePicSprite picture = ((FBLeaderboardListItem)rows[0]).profilePic; // the friend has no picture
		string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".png");
		System.IO.File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
		picture.LoadImage("file://" + file);
		EngineHost.Run(0.5f, GameHost.Frame);
		UITexture texture = picture.GetComponent<UITexture>();
		Assert.NotNull(texture.mainTexture);
		Assert.True(texture.enabled && texture.gameObject.activeInHierarchy);
	}

	[Fact]
	public void ResumingSignsInToGameCenterLoadsFriendsScoresAndNamesEachOnePassed()
	{
		BootToMenu();
		Local.Friends["f1"] = "Ann";
		Local.Friends["f2"] = "Bob";
		Local.AddScore(LeaderboardManager.distanceLeaderboardID, "f1", 300, DateTime.Now.AddDays(-1));
		Local.AddScore(LeaderboardManager.distanceLeaderboardID, "f2", 900, DateTime.Now.AddDays(-30));
		Local.AddScore(LeaderboardManager.distanceLeaderboardID, "stranger", 500, DateTime.Now);
		EngineHost.SendPause(true);
		EngineHost.SendPause(false);
		EngineHost.Run(0.2f, GameHost.Frame);
		LeaderboardManager boards = LeaderboardManager.instance;
		// CheckForFriendsScore names a friend the given run score has passed, else it returns
		// null. 100 passes nobody and 350 passes Ann. 600 names no one, because the 500 belongs to
		// a non-friend. 950 passes Bob, and 320 after 950 names Ann again.
		Assert.Null(boards.CheckForFriendsScore(100));
		Assert.Equal("Ann", boards.CheckForFriendsScore(350));
		Assert.Null(boards.CheckForFriendsScore(600));
		Assert.Equal("Bob", boards.CheckForFriendsScore(950));
		Assert.Equal("Ann", boards.CheckForFriendsScore(320)); // a new run starts over
	}

	[Fact]
	public void WithoutAGameCenterFriendWhoScoredThisWeekNoneIsNamed()
	{
		BootToMenu();
		Local.Friends["f1"] = "Ann";
		Local.AddScore(LeaderboardManager.distanceLeaderboardID, "f1", 300, DateTime.Now.AddDays(-30));
		EngineHost.SendPause(false);
		EngineHost.Run(0.2f, GameHost.Frame);
		Assert.Null(LeaderboardManager.instance.CheckForFriendsScore(350));
	}

	[Fact]
	public void OnGameCircleCompletedAchievementsAndScoresGoToTheServiceInOneBatch()
	{
		// Amazon selects the GameCircle path; the finally puts Google back so that later tests run
		// on the default platform.
		GameConstants.app_platform = "Amazon";
		try
		{
			BootToMenu();
			EngineHost.Run(2.5f, GameHost.Frame); // the first connect attempt waits two seconds
			AchievementsManager achievements = AchievementsManager.instance;
			Assert.True(achievements.IsAGCConnected());
			// A repeat report of 2500m returns false. The completion and the leaderboard score
			// wait until CommitReporting sends both in one batchGameCircle Java call, where the
			// achievement id has underscores for dots and progress 100.
			Assert.True(achievements.ReportAchievementComplete("streaker.2500m"));
			Assert.False(achievements.ReportAchievementComplete("streaker.2500m"));
			achievements.ReportLeaderboard("lead_distance", 2600);
			achievements.CommitReporting();
			string call = EngineHost.JavaCalls.FindLast(c => c.Contains("batchGameCircle")); // after the connect's own batch
			Assert.Contains("\"achievementId\":\"streaker_2500m\",\"progress\":100", call);
			Assert.Contains("\"leaderboardId\":\"lead_distance\",\"score\":2600", call);
		}
		finally { GameConstants.app_platform = "Google"; }
	}
}
