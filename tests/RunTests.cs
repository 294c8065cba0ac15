using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RunTests
{
	static PlayerController Player { get { return PlayerController.GetInstance; } }

	// A returning player at the main menu presses Play and waits out the intro.
	internal static void StartRun()
	{
		GameHost.NewWorld();
		KeychainPrefs.SetInt("StartupCount", 1);
		KeychainPrefs.SetInt("ShowTutorial", 0); // a player who has done the tutorial
		GameHost.Boot();
		EngineHost.Run(2f, GameHost.Frame);
		GameHost.Click("PlayButton");
		for (int i = 0; i < 900 && !GameHud.GetInstance.startGame; i++) EngineHost.Step(GameHost.Frame);
		Assert.True(GameHud.GetInstance.startGame, "the run never started");
	}

	// Runs until the runner is that close to the centre of the next tile matching the test.
	internal static Tile RunUpTo(System.Predicate<Tile> wanted, float closeness, float maxSeconds = 60f)
	{
		for (int i = 0; i < maxSeconds * 30; i++)
		{
			Tile next = Player.currentTile.nextTile;
			if (next != null && wanted(next) && Vector3.Distance(Player.transform.position, next.transform.position) < closeness) return next;
			Drive(GameHost.Frame);
		}
		throw new Xunit.Sdk.XunitException("no such tile came");
	}

	// Plays on as a player would: turns where the track turns, jumps pits and centre obstacles, slides under trucks.
	static Tile handled;
	internal static void Drive(float seconds)
	{
		for (int i = 0; i < seconds * 30; i++)
		{
			Tile next = Player.currentTile.nextTile;
			if (next != null && next != handled && Vector3.Distance(Player.transform.position, next.transform.position) < 9f)
			{
				handled = next;
				if (next.turn) EngineHost.Swipe(next.ExitIsOriented() == TurnOrLaneOrientation.LEFT ? "left" : "right");
				else if (next.pit || next.currentType == TileType.StumbleCenter) EngineHost.Swipe("up");
				else if (next.slide) EngineHost.Swipe("down");
			}
			EngineHost.Step(GameHost.Frame);
			Assert.False(Player.dead, "the runner died at " + Player.Distance + " m on " + Player.currentTile.name);
		}
	}

	internal static void NoRunExceptions()
	{
		foreach (System.Exception e in EngineHost.Exceptions)
			foreach (string part in new[] { "PlayerController", "TileGenerator", "TilePool", "TileWeightManager", "RingCollect", "RingGroup", "Tile.", "Chaser", "OpeningAnimation" })
				Assert.False(("" + e.StackTrace).Contains(part), e.ToString());
	}

	[Fact]
	public void PlayFromTheMenuRunsHundredsOfMetresOnGeneratedTiles()
	{
		StartRun();
		HashSet<Tile> seen = new HashSet<Tile>();
		for (int i = 0; i < 20; i++) { Drive(1f); seen.Add(Player.currentTile); }
		Assert.True(Player.Distance > 300f, "distance " + Player.Distance);
		Assert.True(GameHud.GetInstance.currScore > 300, "score " + GameHud.GetInstance.currScore);
		Assert.Contains(seen, t => t.myTileSet == TileSet.Road);
		// Passed tiles went back to the pool (its child again) and came out anew.
		Assert.Contains(TilePool.GetInstance.GetComponentsInChildren<Tile>(true), t => t.myTileSet == TileSet.Road);
		NoRunExceptions();
	}

	[Fact]
	public void SwipesJumpSlideAndTurn()
	{
		StartRun();
		EngineHost.Swipe("up");
		EngineHost.Run(0.3f, GameHost.Frame);
		Assert.True(Player.jumping && Player.transform.position.y > -1.2f, "no jump: y " + Player.transform.position.y);
		EngineHost.Run(1.5f, GameHost.Frame);
		Assert.False(Player.jumping);
		Assert.Equal(-1.5f, Player.transform.position.y, 2);

		EngineHost.Swipe("down");
		bool slid = false;
		for (int i = 0; i < 15; i++) { EngineHost.Step(GameHost.Frame); slid |= Player.sliding == 1; }
		Assert.True(slid, "no slide");
		EngineHost.Run(1.5f, GameHost.Frame);

		handled = null;
		Tile turn = RunUpTo(t => t.turn, 12f);
		Vector3 before = Player.moveDirection;
		Drive(2f); // swipes toward the turn's exit when it is 9 m off
		Assert.Equal(0f, Vector3.Dot(before, Player.moveDirection), 3);
		Assert.False(Player.dead);

		NoRunExceptions();
	}

	[Fact]
	public void RunningThroughRingsCollectsThemOnTheHudAndMeter()
	{
		StartRun();
		RunUpTo(t => t.ringGroup != null && t.ringGroup.on && t.ringLane == TurnOrLaneOrientation.FRONT_OR_CENTER, 9f);
		Drive(1.5f);
		int rings = (int)RingCollect.GetInstance.currRings;
		Assert.True(rings >= 5, "rings " + rings);
		InGameHUD hud = GameHud.GetInstance.inGameHud;
		Assert.Equal(rings, hud.GemTextNumber);
		Assert.Equal(rings / 100f, hud.scoreProgBar.fillAmount, 3);
		NoRunExceptions();
	}

	[Fact]
	public void TileTypesFollowTheWeightsOfTheDistanceBand()
	{
		StartRun();
		TileWeightManager weights = TileWeightManager.GetInstance;
		Assert.Equal(250, weights.SetDictionaryForDistance(100));
		HashSet<TileType> drawn = new HashSet<TileType>();
		for (int i = 0; i < 300; i++) drawn.Add(weights.GetTileType(TileSet.Road));
		Assert.Subset(new HashSet<TileType> { TileType.Straight, TileType.Turn, TileType.StumbleSide, TileType.StumbleCenter, TileType.JumpLeanAvoidDeath }, drawn);
		Assert.Equal(2, weights.minStraight);

		Assert.Equal(500, weights.SetDictionaryForDistance(300));
		drawn.Clear();
		for (int i = 0; i < 300; i++) drawn.Add(weights.GetTileType(TileSet.Road));
		Assert.Contains(TileType.SlideAvoidDeath, drawn);
		Assert.Equal(1, weights.minStraight);
	}

	[Fact]
	public void ADownloadedWeightsFileWithABrokenLineIsRejectedForTheBundledOne()
	{
		string storage = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-weights-" + System.Guid.NewGuid().ToString("N"));
		string folder = System.IO.Path.Combine(storage, GameConstants.bucketFolder, GameConstants.app_platform, GameConstants.versionNumber, "default");
		System.IO.Directory.CreateDirectory(folder);
		System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "weights.txt"), "{0}\n*Straight* *1*\n*Turn* *50*\n{250}\n*Straight* *lots*\n");
		GameHost.NewWorld();
		EngineHost.UrlRewrites["https://s3.amazonaws.com/"] = storage;
		try
		{
			KeychainPrefs.SetInt("StartupCount", 1);
			GameHost.Boot();
			EngineHost.Run(2f, GameHost.Frame);
			EngineHost.SendPause(false);
			EngineHost.AwaitDownloads();
			EngineHost.Run(0.5f, GameHost.Frame);
			Assert.Equal(10, FetchTileWeights.GetInstance.weights0[TileType.Straight]);
			Assert.Equal(3, FetchTileWeights.GetInstance.weights0[TileType.Turn]);
			Assert.Equal(8, FetchTileWeights.GetInstance.weights250[TileType.Straight]);
		}
		finally { EngineHost.UrlRewrites["https://s3.amazonaws.com/"] = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-no-storage"); }
	}
}
