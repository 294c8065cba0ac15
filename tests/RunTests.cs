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

	// A ring group given a RingRotate with its own list of rings left empty turns the group's rings.
	[Fact]
	public void ARingRotateOnARingGroupTurnsItsRings()
	{
		StartRun();
		RingGroup group = RunUpTo(t => t.ringGroup != null && t.ringGroup.on, 40f).ringGroup;
		group.gameObject.AddComponent<RingRotate>();
		float before = group.rings[0].transform.localRotation.eulerAngles.y;
		EngineHost.Run(0.2f, GameHost.Frame);
		Assert.NotEqual(before, group.rings[0].transform.localRotation.eulerAngles.y, 1);
		Assert.DoesNotContain(EngineHost.Exceptions, e => ("" + e.StackTrace).Contains("RingRotate"));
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
	// Counts the footstep events the runner's run clip sends to its model.
	class FootstepCounter : MonoBehaviour { public int steps; void Footstep() { steps++; } }

	static int FootstepsIn(float seconds)
	{
		FootstepCounter counter = Player.modelOffset.GetComponent<FootstepCounter>() ?? Player.modelOffset.gameObject.AddComponent<FootstepCounter>();
		int before = counter.steps;
		Drive(seconds);
		return counter.steps - before;
	}

	// A left swipe on the straight, then pause and back to the menu before its 0.3 s hold is over; the next run has as
	// many footsteps as the first, and a left swipe there is forgotten after its hold instead of turning at a later turn.
	[Fact]
	public void TheNextRunKeepsItsFootstepsAndForgetsASwipeAfterItsHold()
	{
		StartRun();
		Drive(1f);
		int steps = FootstepsIn(2f);
		Assert.True(steps > 2, "footsteps " + steps);
		EngineHost.Swipe("left");
		for (int i = 0; i < 8 && Player.queuedAction != PlayerController.Action.TurnLeft; i++) EngineHost.Step(GameHost.Frame);
		Assert.Equal(PlayerController.Action.TurnLeft, Player.queuedAction);
		GameHost.Click("PauseButton");
		GameHost.Click("PauseMainMenuButton");
		GameHost.Click("DialogYesButton");
		EngineHost.Run(2f, GameHost.Frame);
		GameHost.Click("PlayButton");
		for (int i = 0; i < 900 && !GameHud.GetInstance.startGame; i++) EngineHost.Step(GameHost.Frame);
		handled = null;
		Drive(1f);
		Assert.InRange(FootstepsIn(2f), steps - 1, steps + 1);
		EngineHost.Swipe("left");
		EngineHost.Run(0.6f, GameHost.Frame);
		Assert.Equal(PlayerController.Action.None, Player.queuedAction);
		NoRunExceptions();
	}

	// A bend of the track that takes 2 s to reach, with waits of 0.5 s: it is reached, held, and undone.
	[Fact]
	public void TheTrackBendsToItsTargetAndBackWhenTheWaitIsShorterThanTheBend()
	{
		StartRun();
		GameObject bendy = new GameObject("Bendy");
		BendyManger bend = bendy.AddComponent<BendyManger>();
		BendyUpdate update = bendy.AddComponent<BendyUpdate>();
		update.rate = 1f;
		update.xInterval = update.yInterval = new Vector2(2f, 2f);
		update.WaitTime = new Vector2(0.5f, 0.5f);
		float start = Time.time, reached = -1f;
		for (int i = 0; i < 4 * 30 && (reached < 0f || bend.xBend > 0f); i++)
		{
			Drive(GameHost.Frame);
			if (reached < 0f && bend.xBend == 2f && bend.yBend == 2f) reached = Time.time - start;
		}
		Assert.InRange(reached, 1.9f, 2.3f);
		Assert.Equal(0f, bend.yBend);
		Assert.InRange(Time.time - start - reached, 2.4f, 2.8f);
	}

	// On this host (not a weak device) the camera keeps the depth of field it is set up with.
	[Fact]
	public void TheCameraKeepsItsConfiguredDepthOfField()
	{
		GameHost.NewWorld();
		GameObject cameras = new GameObject("Cameras");
		cameras.SetActive(false);
		SetDoF dof = cameras.AddComponent<SetDoF>();
		dof.PostEffect = cameras.AddComponent<IOSPostEffects>();
		dof.PostEffect_Bilt = cameras.AddComponent<IOSPostEffectsFinalBlit>();
		dof.PostEffect_Camera = new GameObject("DofCamera").AddComponent<Camera>();
		dof.NoDof_Camera = new GameObject("PlainCamera").AddComponent<Camera>();
		dof.dofActive = true;
		cameras.SetActive(true);
		Assert.False(UtilScript.isShittyDevice());
		Assert.True(dof.PostEffect_Camera.enabled && dof.PostEffect.enabled);
		Assert.False(dof.NoDof_Camera.enabled);
	}

	// A tile's renderer tagged DoNotFade keeps the shaders of all its materials when the tile wakes.
	[Fact]
	public void ATilesDoNotFadeRendererKeepsItsShaders()
	{
		GameHost.NewWorld();
		GameObject tile = new GameObject("Tile");
		tile.SetActive(false);
		tile.AddComponent<Tile>();
		GameObject sign = new GameObject("Sign");
		sign.tag = "DoNotFade";
		sign.transform.parent = tile.transform;
		Shader own = Shader.Find("Unlit");
		MeshRenderer renderer = sign.AddComponent<MeshRenderer>();
		renderer.materials = new[] { new Material(own), new Material(own) };
		tile.SetActive(true);
		Assert.All(renderer.materials, m => Assert.Same(own, m.shader));
	}
}
