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

	// Plays on as a player would: turns where the track turns, jumps pits and centre obstacles, slides under
	// trucks (sooner the faster it runs), and leans to the side of a trench or a row of cars while one is near.
	static Tile handled;
	internal static bool LeanBy(Tile t) { return t != null && (t.trench || t.currentType == TileType.CarRow); }
	internal static void Drive(float seconds)
	{
		for (int i = 0; i < seconds * 30; i++)
		{
			Tile next = Player.currentTile.nextTile;
			EngineHost.Tilt(new Vector3(LeanBy(Player.currentTile) || LeanBy(next) ? 0.3f : 0f, 0, 0));
			if (next != null && next != handled && Vector3.Distance(Player.transform.position, next.transform.position) < (next.turn ? 9f : Mathf.Max(9f, Player.runSpeed * 0.7f)))
			{
				handled = next;
				if (next.turn) EngineHost.Swipe(next.ExitIsOriented() == TurnOrLaneOrientation.LEFT ? "left" : "right");
				else if ((next.pit && !next.trench) || next.currentType == TileType.StumbleCenter) EngineHost.Swipe("up");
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
		// Past the first band the road may turn into a yard, onto the roofs or into a run of turns.
		Assert.True(TileGenerator.GetInstance.roadCounter < 0);
		Assert.Subset(drawn, new HashSet<TileType> { TileType.ToYard, TileType.ToRoof, TileType.FastTurn });
	}

	// A returning player whose last downloaded weights send the road into a yard first and onto the
	// roofs past 250 m: the bundled weights rarely bring both in one short run.
	[Fact]
	public void TheRunGoesIntoAYardAndOntoTheRoofsAndBack()
	{
		GameHost.NewWorld();
		string weights = "{0}\n*Straight* *4*\n*ToYard* *1*\n*MinStraight* *1*\n{250}\n*Straight* *4*\n*ToRoof* *1*\n*MinStraight* *1*\n{Yard}\n*Straight* *1*\n{Roof}\n*Straight* *8*\n*Turn* *1*\n";
		System.IO.Directory.CreateDirectory(EngineHost.PersistentDataPath); // a download kept from an earlier session: the file and its signature
		System.IO.File.WriteAllText(System.IO.Path.Combine(EngineHost.PersistentDataPath, "weights.txt"), weights);
		PlayerPrefs.SetString("FetchTileWeightsSignature", string.Concat(System.Array.ConvertAll(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(weights)), b => b.ToString("x2"))));
		KeychainPrefs.SetInt("StartupCount", 1);
		KeychainPrefs.SetInt("ShowTutorial", 0);
		GameHost.Boot();
		EngineHost.Run(2f, GameHost.Frame);
		GameHost.Click("PlayButton");
		for (int i = 0; i < 900 && !GameHud.GetInstance.startGame; i++) EngineHost.Step(GameHost.Frame);
		handled = null;
		List<TileSet> sets = new List<TileSet>();
		float roofY = 0;
		for (int i = 0; i < 90 * 30 && sets.Count < 5; i++)
		{
			Drive(GameHost.Frame);
			TileSet set = Player.currentTile.myTileSet;
			if (set == TileSet.Roof) roofY = Player.transform.position.y;
			if (set != TileSet.StartingScene && (sets.Count == 0 || sets[sets.Count - 1] != set)) sets.Add(set);
		}
		Assert.Equal(new[] { TileSet.Road, TileSet.Yard, TileSet.Road, TileSet.Roof, TileSet.Road }, sets);
		Assert.Equal(GameValues.roofFloor - 1.5f, roofY, 2); // ran on the roofs
		Drive(2f);
		Assert.Equal(-1.5f, Player.transform.position.y, 2); // and came down to the road
		NoRunExceptions();
	}

	[Fact]
	public void AFullRingMeterAddsItsBonusToTheScore()
	{
		StartRun();
		GameHud hud = GameHud.GetInstance;
		for (int i = 0; i < 90 * 30 && RingCollect.GetInstance.currRings < 100; i++) Drive(GameHost.Frame);
		int rings = (int)RingCollect.GetInstance.currRings;
		Assert.True(rings >= 100, "rings " + rings);
		EngineHost.Step(GameHost.Frame);
		float withoutBonus = ((int)Player.Distance + 5f * rings) * hud.multiplier;
		Assert.InRange(hud.currScore - withoutBonus, 600 * hud.multiplier - 20, 600 * hud.multiplier + 20);
		Assert.Equal((rings - 100) / 100f, hud.inGameHud.scoreProgBar.fillAmount, 3); // the meter starts again
		Assert.True(hud.inGameHud.x2.gameObject.activeSelf && !hud.inGameHud.x1.gameObject.activeSelf, "the multiplier icon did not move to x2");
		NoRunExceptions();
	}

	// A popup asked for in the banner's last tenth of a second shows the banner again with its text, then it leaves.
	[Fact]
	public void APopupAskedForAsTheBannerLeavesShowsItAgain()
	{
		StartRun();
		GameHud hud = GameHud.GetInstance;
		System.Reflection.FieldInfo left = typeof(GameHud).GetField("untilDistanceDismiss", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		GameObject banner = hud.inGameHud.distancePanel.gameObject;
		hud.ShowText("FIRST");
		for (int i = 0; i < 10 * 30 && !(banner.activeSelf && (float)left.GetValue(hud) == 0f); i++) Drive(GameHost.Frame);
		Assert.True(banner.activeSelf && (float)left.GetValue(hud) == 0f, "the banner never came to its end");
		hud.ShowText("SECOND");
		Drive(0.5f);
		Assert.True(banner.activeSelf);
		Assert.Equal("SECOND", hud.inGameHud.bonusText.text);
		Drive(8f);
		Assert.False(banner.activeSelf);
		NoRunExceptions();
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
			EngineHost.AwaitDownloads();
			EngineHost.Run(0.5f, GameHost.Frame);
			Assert.Equal(10, FetchTileWeights.GetInstance.weights0[TileType.Straight]);
			Assert.Equal(3, FetchTileWeights.GetInstance.weights0[TileType.Turn]);
			Assert.Equal(8, FetchTileWeights.GetInstance.weights250[TileType.Straight]);
		}
		finally { EngineHost.UrlRewrites["https://s3.amazonaws.com/"] = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-no-storage"); }
	}
}
