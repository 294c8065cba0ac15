/*
 * Plays runs that pick up and use powerups and mounts, checking what each does to the runner and
 * to the saved counts. StartRun seeds the owned items before boot, asserts that the tile weights
 * give a pickup rate, and presses Play unless told not to. RunToPickup drives until a pickup of a
 * type is taken and checks the tile it lay on, and RunWithout steps with only turns, or no input,
 * asserting the runner never dies. The mount tests pass play as false so they can click through
 * the mount chooser themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PickupTests
{
	static PlayerController Player { get { return PlayerController.GetInstance; } }

	// A returning player owning what `owned` sets, at the menu; they press Play.
	static void StartRun(Action owned, bool play = true)
	{
		GameHost.NewWorld();
		KeychainPrefs.SetInt("StartupCount", 1);
		KeychainPrefs.SetInt("ShowTutorial", 0);
		owned();
		GameHost.Boot();
		EngineHost.Run(2f, GameHost.Frame);
		// Checked before Play, so a missing pickup rate fails here rather than as a timeout in
		// RunToPickup.
		Assert.True(TileWeightManager.GetInstance.powerupsPer1000m > 1, "no pickup rate in the tile weights");
		if (!play) return;
		GameHost.Click("PlayButton");
		WaitForStart();
	}

	static void WaitForStart()
	{
		for (int i = 0; i < 900 && !GameHud.GetInstance.startGame; i++) EngineHost.Step(GameHost.Frame);
		Assert.True(GameHud.GetInstance.startGame, "the run never started");
	}

	// Plays on until the runner has taken a pickup of that type (cash and spins are not held: `taken` tells);
	// it must have lain on a tile the rules allow.
	static PowerupControl RunToPickup(PowerupManager.PowerupType type, Func<bool> taken = null)
	{
		Tile seenOn = null;
		for (int i = 0; i < 60 * 30; i++)
		{
			// Each frame scans from the current tile along nextTile and keeps the furthest tile
			// with a pickup of this type; that tile must not be a turn, carry a blocking object or
			// be an obstacle.
			for (Tile t = Player.currentTile; t != null; t = t.nextTile)
				if (t.currentPowerUp != null && t.currentPowerUp.powerupType == type) seenOn = t;
			RunTests.Drive(GameHost.Frame);
			// Without taken, success means currPowerup is of this type; cash and spins are not
			// held, so the check given in taken replaces it.
			if (taken != null ? taken() : Player.currPowerup != null && Player.currPowerup.powerupType == type)
			{
				Assert.NotNull(seenOn);
				Assert.False(seenOn.turn || seenOn.blockingObject != null || seenOn.obstacle, "on " + seenOn.name);
				return Player.currPowerup;
			}
		}
		// Thrown after 60 s worth of steps without the pickup being taken.
		throw new Xunit.Sdk.XunitException("no " + type + " was taken");
	}

	// Runs with no input but the turns (dodge false: hazards are not jumped or slid under), or no input at all.
	static List<Tile> RunWithout(bool turn, Func<bool> until, float maxSeconds)
	{
		// Each tile stood on, in the order first reached, with no duplicates.
		List<Tile> passed = new List<Tile>();
		Tile handled = null;
		for (int i = 0; i < maxSeconds * 30 && !until(); i++)
		{
			Tile next = Player.currentTile.nextTile;
			if (turn && next != null && next != handled && next.turn && Vector3.Distance(Player.transform.position, next.transform.position) < 9f)
			{
				handled = next;
				EngineHost.Swipe(next.ExitIsOriented() == TurnOrLaneOrientation.LEFT ? "left" : "right");
			}
			EngineHost.Step(GameHost.Frame);
			// Asserted on every step, so a death or dying state fails at the distance and tile
			// where it happened.
			Assert.False(Player.dead || Player.dying, "the runner died at " + Player.Distance + " m on " + Player.currentTile.name);
			if (!passed.Contains(Player.currentTile)) passed.Add(Player.currentTile);
		}
		Assert.True(until(), "still going after " + maxSeconds + " s");
		return passed;
	}

	// What a runner must jump, slide or lean past: a pit, a trench, a truck, a row of cars, an obstacle in the middle.
	static bool Hazard(Tile t)
	{
		return t.pit || t.trench || t.slide || t.currentType == TileType.StumbleCenter || t.currentType == TileType.CarRow || t.currentType == TileType.SlideAvoidDeath || t.currentType == TileType.JumpSlideAvoidDeath;
	}

	[Fact]
	public void TheGhostTakenOnTheTrackLetsTheRunnerPassThroughHazardsForItsTime()
	{
		// The ghost swaps the runner's material for the ShadowManager's alpha material and must
		// put origMaterial back when it ends.
		StartRun(() => { KeychainPrefs.SetInt("ShadowMode", 1); KeychainPrefs.SetFloat("ShadowModeValue", 30f); });
		PowerupControl ghost = RunToPickup(PowerupManager.PowerupType.Shadow);
		Assert.True(Player.shadowing);
		Assert.Same(Scenes.Root.GetComponentInChildren<ShadowManager>().alphaMaterial, Player.playerRenderer.material);
		// Turns only, no dodging, until shadowing stops; at least one crossed tile must be a
		// hazard, so crossing it unharmed is down to the ghost.
		List<Tile> passed = RunWithout(true, () => !Player.shadowing, 40f);
		Assert.Contains(passed, Hazard);
		Assert.Same(Player.origMaterial, Player.playerRenderer.material);
		Assert.Null(Player.currPowerup);
		Assert.False(ghost.isBeingUsed);
		RunTests.NoRunExceptions();
	}

	[Fact]
	public void ThePelicanCarriesTheRunnerThroughTurnsAndHazardsUntilItEnds()
	{
		StartRun(() => KeychainPrefs.SetInt("Invulnerability", 1));
		BoxCollider body = Player.GetComponent<BoxCollider>();
		// Saved so the test can check the pelican leaves the collider size as it found it.
		Vector3 size = body.size;
		PowerupControl pelican = RunToPickup(PowerupManager.PowerupType.Invulnerable);
		float from = Player.Distance;
		Assert.True(Player.boosting);
		Assert.Same(Player.handBoneForPelican, pelican.powerUpAccessory1Instance.transform.parent);
		Assert.True(pelican.particleOnFollow.isPlaying);
		// No input at all, not even turns: the ride must cover at least PELICAN_DISTANCE and cross
		// a turn and a hazard or ToRoof tile.
		List<Tile> passed = RunWithout(false, () => !Player.boosting, 60f);
		Assert.True(Player.Distance >= from + GameValues.PELICAN_DISTANCE, "carried " + (Player.Distance - from) + " m");
		Assert.Contains(passed, t => t.turn);
		Assert.Contains(passed, t => Hazard(t) || t.currentType == TileType.ToRoof);
		Assert.Null(Player.currPowerup);
		Assert.Equal(size, body.size);
		RunTests.Drive(2f);
		RunTests.NoRunExceptions();
	}

	[Fact]
	public void TheVacuumPullsInNearbyRingsAndCountsEachTwiceWhileItRuns()
	{
		StartRun(() => { KeychainPrefs.SetInt("CoinVacuum", 1); KeychainPrefs.SetFloat("CoinVacuumValue", 5f); });
		PowerupControl vacuum = RunToPickup(PowerupManager.PowerupType.Vacuum);
		Assert.True(Player.vacuuming);
		Assert.Same(Player.rightWristBone, vacuum.powerUpAccessory1Instance.transform.parent);
		float rings = RingCollect.GetInstance.currRings, started = Time.time;
		HashSet<Ring> pulled = new HashSet<Ring>();
		while (Player.vacuuming)
		{
			RunTests.Drive(GameHost.Frame);
			pulled.UnionWith(RingCollect.GetInstance.collecting);
		}
		// The seeded CoinVacuumValue of 5 is the expected run time, allowed between 4.5 and 5.5 s.
		Assert.InRange(Time.time - started, 4.5f, 5.5f);
		// Rings still flying when it stops count once; every one that arrived before counted twice.
		int arrived = pulled.Count - RingCollect.GetInstance.collecting.Count - RingCollect.GetInstance.collectingToHud.Count;
		int credited = (int)(RingCollect.GetInstance.currRings - rings);
		Assert.True(arrived > 5 && credited >= 2 * arrived && credited % 2 == 0, arrived + " rings arrived, " + credited + " credited");
		RunTests.NoRunExceptions();
	}

	// Each owned pickup is drawn once before any comes again.
	[Fact]
	public void EveryOwnedPickupIsDrawnOnceBeforeAnyRepeats()
	{
		// play is false: only the draw order is tested and no run starts.
		StartRun(() => { KeychainPrefs.SetInt("Invulnerability", 1); KeychainPrefs.SetInt("ShadowMode", 1); KeychainPrefs.SetInt("CoinVacuum", 1); }, false);
		for (int round = 0; round < 3; round++)
		{
			HashSet<PowerupManager.PowerupType> drawn = new HashSet<PowerupManager.PowerupType>();
			// Three owned types and three draws per round: the set must hold all three, so none
			// repeats within a round, over three rounds.
			for (int i = 0; i < 3; i++) drawn.Add(PowerupManager.instance.GetRandomPowerup().powerupType);
			Assert.Equal(new HashSet<PowerupManager.PowerupType> { PowerupManager.PowerupType.Invulnerable, PowerupManager.PowerupType.Shadow, PowerupManager.PowerupType.Vacuum }, drawn);
		}
	}

	// A player 10 m short of today's cash milestone (1000 m) and free spin milestone (500 m), with network time known.
	[Fact]
	public void CashAndAFreeSpinComeAtTheDailyMilestonesAndAddTheirBucksAndSpin()
	{
		string server = FetchTime.ntpServer;
		// FetchTime is pointed at a local NtpServer for the test and its address put back in
		// finally, even when an assertion fails.
		using (NtpServer ntp = new NtpServer(DateTime.Now))
		{
			FetchTime.ntpServer = ntp.Address;
			try
			{
				StartRun(() => { KeychainPrefs.SetString("bucksTimer", DateTime.Now.ToString()); KeychainPrefs.SetFloat("dailyRuns", 990f); KeychainPrefs.SetFloat("dailyRunsSpins", 490f); });
				int spins = KeychainPrefs.GetInt("Spins");
				// Cash comes first: 10 bucks, also added to totalBucksCollected, with milestone 1
				// stored; the spin then adds one to the saved Spins and leaves the bucks at 10.
				RunToPickup(PowerupManager.PowerupType.WadOCash, () => Player.bucksCollected > 0);
				Assert.Equal(10, Player.bucksCollected);
				Assert.Equal(10, KeychainPrefs.GetInt("totalBucksCollected"));
				Assert.Equal(1, KeychainPrefs.GetInt("currentBucksMilestone"));
				RunToPickup(PowerupManager.PowerupType.FreeSpin, () => Player.spinsCollected > 0);
				Assert.Equal(1, Player.spinsCollected);
				Assert.Equal(spins + 1, KeychainPrefs.GetInt("Spins"));
				Assert.Equal(1, KeychainPrefs.GetInt("currentSpinsMilestone"));
				Assert.Equal(10, Player.bucksCollected);
				RunTests.NoRunExceptions();
			}
			finally { FetchTime.ntpServer = server; }
		}
	}

	static ChooseMountButton MountButton(string productKey)
	{
		// A button is matched by its icon texture's name against the product key; null when none
		// matches.
		foreach (ChooseMountButton b in Scenes.MountChooser.GetComponentsInChildren<ChooseMountButton>())
			if (b.buttonIconSprite.mainTexture.name == productKey) return b;
		return null;
	}

	[Fact]
	public void WithAMountOwnedPlayShowsTheChooserAndTheChosenMountIsUsedUpRiddenAndKnockedOffByAHit()
	{
		StartRun(() => KeychainPrefs.SetInt("Pogo", 2), false);
		GameHost.Click("PlayButton");
		EngineHost.Run(1.5f, GameHost.Frame);
		Assert.True(Scenes.MountChooser.gameObject.activeInHierarchy);
		Assert.NotNull(MountButton("OldSchool"));
		Assert.Equal("2", MountButton("Pogo").badge.numberLabel.text);
		GameHost.Click("ChooseMountBackButton"); // not now: back to the menu, nothing used
		EngineHost.Run(1.5f, GameHost.Frame);
		Assert.False(Scenes.MountChooser.gameObject.activeInHierarchy);
		Assert.False(GameHud.GetInstance.startGame);
		Assert.Equal(2, KeychainPrefs.GetInt("Pogo"));

		GameHost.Click("PlayButton");
		EngineHost.Run(1.5f, GameHost.Frame);
		// Choosing the pogo uses one of the two owned.
		EngineHost.Click(MountButton("Pogo").gameObject);
		WaitForStart();
		Assert.False(Scenes.MountChooser.gameObject.activeInHierarchy);
		Assert.Equal(1, KeychainPrefs.GetInt("Pogo"));
		PowerupControl pogo = Player.currMount;
		Assert.Equal(PowerupManager.PowerupType.Pogo, pogo.powerupType);
		Assert.True(Player.pogoing);
		Assert.Same(Player.modelOffset, pogo.powerUpAccessory1Instance.transform.parent);
		RunTests.Drive(1f);
		Assert.True(Player._animation.IsPlaying("pogoRun"));

		// The rider does not jump the next obstacle in the middle of the road.
		Tile obstacle = RunTests.RunUpTo(t => t.currentType == TileType.StumbleCenter, 12f);
		bool knockedOff = false;
		for (int i = 0; i < 30 * 10 && Player.currMount != null; i++)
		{
			// Drives normally except when the next tile is the obstacle, where frames are stepped
			// with no input so the rider runs into it without dying.
			if (Player.currentTile.nextTile != obstacle) RunTests.Drive(GameHost.Frame);
			else { EngineHost.Step(GameHost.Frame); Assert.False(Player.dead); }
			// Records a frame where the mount is still held but pogoing has stopped and
			// stumbleDismount plays.
			knockedOff |= Player.currMount != null && !Player.pogoing && Player._animation.IsPlaying("stumbleDismount");
		}
		Assert.True(knockedOff, "the pogo was not lost to a hit");
		Assert.Null(Player.currMount);
		Assert.False(Player._animation.IsPlaying("pogoRun"));
		RunTests.NoRunExceptions();
	}

	[Fact]
	public void TheChooserShowsAnOwnedTricycleOnceBesideTheOtherMounts()
	{
		StartRun(() => { KeychainPrefs.SetInt("OldSchool", 2); KeychainPrefs.SetInt("Pogo", 1); }, false);
		GameHost.Click("PlayButton");
		EngineHost.Run(1.5f, GameHost.Frame);
		ChooseMountButton[] buttons = Scenes.MountChooser.GetComponentsInChildren<ChooseMountButton>();
		// OldSchool appears once, first, with a badge of 2, followed by Pogo.
		Assert.Equal(new[] { "OldSchool", "Pogo" }, Array.ConvertAll(buttons, b => b.buttonIconSprite.mainTexture.name));
		Assert.Equal("2", buttons[0].badge.numberLabel.text);
	}

	// A second Play while the buttons still fly in starts them over: all show, and back closes the chooser.
	[Fact]
	public void PlayPressedTwiceShowsTheChooserOnceAndBackClosesIt()
	{
		StartRun(() => KeychainPrefs.SetInt("Pogo", 1), false);
		GameHost.Click("PlayButton");
		GameHost.Click("PlayButton");
		EngineHost.Run(1.5f, GameHost.Frame);
		Assert.NotNull(MountButton("OldSchool"));
		Assert.True(MountButton("Pogo").gameObject.activeInHierarchy);
		GameHost.Click("ChooseMountBackButton");
		EngineHost.Run(1.5f, GameHost.Frame);
		Assert.False(Scenes.MountChooser.gameObject.activeInHierarchy);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void AChosenSkateboardRollsWithItsLoopForItsTimeThenDropsOff()
	{
		StartRun(() => KeychainPrefs.SetInt("Skateboard", 1), false);
		GameHost.Click("PlayButton");
		EngineHost.Run(1.5f, GameHost.Frame);
		EngineHost.Click(MountButton("Skateboard").gameObject);
		WaitForStart();
		// The only skateboard owned is used up.
		Assert.Equal(0, KeychainPrefs.GetInt("Skateboard"));
		SkateboardManager board = SkateboardManager.selfRef;
		Assert.True(Player.skateboarding);
		Assert.True(board.audioLoop.isPlaying);
		float started = Time.time;
		RunTests.Drive(1f);
		Assert.True(Player._animation.IsPlaying("skateboardIdle") || Player._animation.IsPlaying("skateboardStep"));
		while (Player.currMount != null) RunTests.Drive(GameHost.Frame);
		// The ride lasts board.duration, from 1 s under to 2 s over; afterwards audioLoop is null
		// and usedSkateboard is set.
		Assert.InRange(Time.time - started, board.duration - 1f, board.duration + 2f);
		Assert.False(Player.skateboarding);
		Assert.Null(board.audioLoop);
		Assert.True(Player.usedSkateboard);
		RunTests.NoRunExceptions();
	}
}
