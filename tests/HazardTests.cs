/*
 * Plays runs through the game host and checks how each hazard ends or slows a run, and also covers
 * tombstone placement and the friends' score tracker. Most run tests start a run and use
 * RunTests.RunUpTo to reach a tile matched by a predicate. They then either hand input to
 * RunTests.Drive or stop giving input so the runner meets the hazard, and RunInto steps frames
 * until the player is dead and returns the recorded death type. The tombstone tests seed saved
 * distances before boot through the local StartRun and reuse the one TileGenerator tombstone for
 * every stone raised in a run.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

public class HazardTests
{
	/// <summary>
	/// Looked up on each access rather than stored, so no reference survives from one test's world
	/// into the next.
	/// </summary>
	static PlayerController Player { get { return PlayerController.GetInstance; } }

	// Turns where the track turns but neither jumps nor slides, until the run ends; gives the death it ended with.
	static GameOverScript.DeathType RunInto(float maxSeconds = 10f)
	{
		// Remembers the turn tile already swiped for: a tile stays the next tile for several
		// frames, and without this the swipe would be sent again on each of them.
		Tile turned = null;
		// Allows maxSeconds * 30 steps, 300 for the default of 10, and stops early on the frame
		// the player is marked dead.
		for (int i = 0; i < maxSeconds * 30 && !Player.dead; i++)
		{
			Tile next = Player.currentTile.nextTile;
			// Only a turn tile within 9 units gets a swipe; no other input is ever given, so
			// nothing is jumped, slid under or leaned past and the next hazard is met head on.
			if (next != null && next != turned && next.turn && Vector3.Distance(Player.transform.position, next.transform.position) < 9f)
			{
				turned = next;
				// A LEFT exit swipes "left"; any other orientation swipes "right".
				EngineHost.Swipe(next.ExitIsOriented() == TurnOrLaneOrientation.LEFT ? "left" : "right");
			}
			EngineHost.Step(GameHost.Frame);
		}
		// Checked before reading the death type, so a run that times out fails with its own
		// message instead of a mismatched death.
		Assert.True(Player.dead, "the run did not end");
		return Player.currentDeathType;
	}

	/// <summary>
	/// Each case pairs a tile name with the death the run must end on: the first approach passes
	/// the obstacle under Drive, and the second RunUpTo finds the next tile of that name, which
	/// RunInto meets without dodging.
	/// </summary>
	[Theory]
	[InlineData("Pit", GameOverScript.DeathType.Pit)]
	[InlineData("SingleTruck", GameOverScript.DeathType.MovingTruck)]
	[InlineData("FlatbedTruck", GameOverScript.DeathType.Flatbed)]
	public void JumpingOrSlidingPassesADeadlyObstacleAndRunningIntoItEndsTheRunWithItsDeath(string tile, GameOverScript.DeathType death)
	{
		RunTests.StartRun();
		RunTests.RunUpTo(t => t.name == tile, 12f, 120f);
		RunTests.Drive(2f); // jumps or slides as it calls for
		RunTests.RunUpTo(t => t.name == tile, 12f, 120f);
		Assert.Equal(death, RunInto());
		RunTests.NoRunExceptions();
	}

	[Fact]
	public void RunningStraightOnAtATurnEndsTheRunAtItsWall()
	{
		RunTests.StartRun();
		// No swipe is given, so the runner keeps straight; it must die within 60 steps and within
		// 6 units of the turn tile, which rules out a death further down the track.
		Tile turn = RunTests.RunUpTo(t => t.turn, 12f);
		for (int i = 0; i < 60 && !Player.dead; i++) EngineHost.Step(GameHost.Frame);
		Assert.True(Player.dead, "ran on past the turn");
		Assert.True(Vector3.Distance(Player.transform.position, turn.transform.position) < 6f, "not stopped at the turn");
		RunTests.NoRunExceptions();
	}

	[Fact]
	public void JumpingAtATruckThatCallsForASlideRunsIntoIt()
	{
		RunTests.StartRun();
		RunTests.RunUpTo(t => t.name == "SingleTruck", 9f, 120f);
		// Swiping up instead of down at this truck must still end the run as MovingTruck.
		EngineHost.Swipe("up");
		Assert.Equal(GameOverScript.DeathType.MovingTruck, RunInto());
		RunTests.NoRunExceptions();
	}

	[Fact]
	public void RunningIntoACentreObstacleSlowsTheRunnerAndBringsTheChaserCloser()
	{
		RunTests.StartRun();
		Chaser chaser = Chaser.instance;
		while (!chaser.stumbleEnabled) RunTests.Drive(1f); // the chaser has fallen back
		RunTests.RunUpTo(t => t.currentType == TileType.StumbleCenter, 12f, 120f);
		// Taken just before the stumble; one second later the run speed must have dropped by more
		// than 3, targetStep by at least 3 and followDistance by any amount, while dying stays
		// false.
		float speed = Player.runSpeed, step = chaser.targetStep, follow = chaser.followDistance;
		EngineHost.Run(1f, GameHost.Frame);
		Assert.True(Player.runSpeed < speed - 3f, "speed " + speed + " -> " + Player.runSpeed);
		Assert.True(chaser.targetStep <= step - 3 && chaser.followDistance < follow, "chaser " + step + " -> " + chaser.targetStep);
		Assert.False(Player.dying);
		RunTests.Drive(3f); // the runner runs on
		RunTests.NoRunExceptions();
	}

	[Fact]
	public void StumblingAgainAndAgainLetsTheChaserTackleTheRunner()
	{
		RunTests.StartRun();
		// handled keeps each tile from being acted on twice; lean holds the tilt chosen for the
		// upcoming tile and is applied again every frame.
		Tile handled = null;
		float lean = 0f;
		for (int i = 0; i < 150 * 30 && !Player.dead; i++)
		{
			// Turns, jumps pits, keeps beside trenches and car rows and slides under trucks, but runs into every stumble:
			// the centre ones and, tilting toward it, the side ones.
			Tile next = Player.currentTile.nextTile;
			if (next != null && next != handled && Vector3.Distance(Player.transform.position, next.transform.position) < 9f)
			{
				handled = next;
				// The x of the accessory's first child in the player's local space: its sign tells
				// which side of the runner the object stands on; a tile without an accessory gives
				// 0.
				float side = next.accessory != null ? Player.transform.InverseTransformPoint(next.accessory.transform.GetChild(0).position).x : 0f;
				// Only a side stumble gets a lean, 0.3 toward the object so the runner hits it;
				// every other tile sets lean back to 0.
				lean = next.currentType == TileType.StumbleSide ? Mathf.Sign(side) * 0.3f : 0f;
				if (next.turn) EngineHost.Swipe(next.ExitIsOriented() == TurnOrLaneOrientation.LEFT ? "left" : "right");
				else if (next.pit && !next.trench) EngineHost.Swipe("up");
				else if (next.slide) EngineHost.Swipe("down");
			}
			// Where RunTests.LeanBy holds for the current or next tile, a fixed tilt of 0.3
			// overrides lean.
			EngineHost.Tilt(new Vector3(RunTests.LeanBy(Player.currentTile) || RunTests.LeanBy(next) ? 0.3f : lean, 0, 0));
			EngineHost.Step(GameHost.Frame);
		}
		// The chaser's tackle must be what ended the run, recorded as Caught; the message gives
		// the actual death otherwise.
		Assert.True(Chaser.instance.tackle, "no tackle; died of " + Player.currentDeathType);
		Assert.Equal(GameOverScript.DeathType.Caught, Player.currentDeathType);
		RunTests.NoRunExceptions();
	}

	// A garden gnome on the track, as a tile holds it: the runner knocks it over; its tile goes back to the pool
	// before it bursts and comes out again, and the runner knocks it over again: now it bursts.
	[Fact]
	public void AGnomeKnockedOverBurstsAlsoAfterItsTileWasPooledMidFlight()
	{
		RunTests.StartRun();
		// A straight tile followed by another straight one, so the gnome placed 3 units ahead is
		// met without a turn in between.
		RunTests.RunUpTo(t => !t.turn && t.nextTile != null && !t.nextTile.turn, 30f);
		GameObject tile = new GameObject("GnomeTile"), gnome = new GameObject("Gnome");
		gnome.tag = "Gnome";
		gnome.transform.parent = tile.transform;
		gnome.AddComponent<MeshRenderer>();
		gnome.AddComponent<BoxCollider>();
		gnome.AddComponent<Rigidbody>().useGravity = false;
		gnome.AddComponent<GnomeHop>();
		GnomeExplode explode = gnome.AddComponent<GnomeExplode>();
		// The burst effect starts stopped, so isPlaying at the end shows that the gnome burst.
		explode.paritcleEffect = new GameObject("Burst").AddComponent<ParticleSystem>();
		explode.paritcleEffect.Stop();
		// Each pass zeroes the gnome's velocity, puts its tile 3 units ahead along moveDirection
		// and sends OnPoolRemoval, then steps up to 30 frames until hitGnomes reaches the pass
		// number.
		for (int hit = 1; hit <= 2; hit++)
		{
			gnome.GetComponent<Rigidbody>().velocity = Vector3.zero;
			tile.transform.position = Player.transform.position + Player.moveDirection * 3f;
			gnome.transform.localPosition = Vector3.zero;
			tile.BroadcastMessage("OnPoolRemoval");
			for (int i = 0; i < 30 && Player.hitGnomes < hit; i++) EngineHost.Step(GameHost.Frame);
			Assert.Equal(hit, Player.hitGnomes);
			// Only after the first hit is the tile sent back to the pool, while the knocked gnome
			// may still be in flight; the second pass takes it out again.
			if (hit == 1) tile.BroadcastMessage("OnPoolReturn");
		}
		// 0.6 s after the second hit, the gnome's renderer must be off and the burst playing.
		EngineHost.Run(0.6f, GameHost.Frame);
		Assert.False(gnome.renderer.enabled, "the gnome never burst");
		Assert.True(explode.paritcleEffect.isPlaying);
		RunTests.NoRunExceptions();
	}

	// RunTests.StartRun with the saved runs given.
	static void StartRun(int lastRun, int bestRun)
	{
		// Set before Boot: a StartupCount of 1 and ShowTutorial 0, plus the two saved distances
		// the tombstones are raised for.
		KeychainPrefs.SetInt("StartupCount", 1);
		KeychainPrefs.SetInt("ShowTutorial", 0);
		KeychainPrefs.SetInt("lastrundistance", lastRun);
		KeychainPrefs.SetInt("bestDistance", bestRun);
		GameHost.Boot();
		EngineHost.Run(2f, GameHost.Frame);
		GameHost.Click("PlayButton");
		// Allows up to 900 steps after Play for startGame to turn true.
		for (int i = 0; i < 900 && !GameHud.GetInstance.startGame; i++) EngineHost.Step(GameHost.Frame);
		Assert.True(GameHud.GetInstance.startGame, "the run never started");
	}

	// Drives until the runner passes a distance the game raises a tombstone for, then until it stands on the
	// track ahead; gives that distance.
	static float RunUpToTombstone(Tombstone stone)
	{
		TileGenerator tiles = TileGenerator.GetInstance;
		// Drives a thirtieth of a second at a time, for at most 60 s, until a tombstone is
		// pending; the distance at that moment is what gets returned.
		for (int i = 0; i < 60 * 30 && !tiles.TombstonePending(); i++) RunTests.Drive(1f / 30f);
		Assert.True(tiles.TombstonePending(), "no tombstone");
		float passed = Player.Distance;
		// Then up to 10 s more for the stone to become active, and it must stand within 60 units
		// of the runner.
		for (int i = 0; i < 10 * 30 && !stone.IsActive(); i++) RunTests.Drive(1f / 30f);
		Assert.True(stone.IsActive(), "the tombstone was never placed");
		Assert.True(Vector3.Distance(stone.transform.position, Player.transform.position) < 60f, "placed at " + stone.transform.position);
		return passed;
	}

	// Drives on until the runner passes it: its effect plays there.
	static void PassTombstone(Tombstone stone)
	{
		// Captured before driving so that, once the stone goes inactive, the runner can be shown
		// to stand within 3 units of where it stood.
		Vector3 at = stone.transform.position;
		for (int i = 0; i < 5 * 30 && stone.IsActive(); i++) RunTests.Drive(1f / 30f);
		Assert.False(stone.IsActive());
		Assert.True(stone.particles.isPlaying);
		Assert.True(Vector3.Distance(at, Player.transform.position) < 3f, "the stone at " + at + " went off with the runner at " + Player.transform.position);
	}

	[Fact]
	public void TombstonesStandAtTheLastAndBestRunsAndGoOffWhenPassed()
	{
		GameHost.NewWorld();
		StartRun(150, 300);
		Tombstone stone = TileGenerator.GetInstance.tombstone;
		// The last run (150) comes first and the best (300) second, each raised within 15 m past
		// its distance, on the same Tombstone object.
		Assert.InRange(RunUpToTombstone(stone), 150f, 165f);
		Assert.Equal("Last Run", stone.friendText.text);
		// A stone for one of the player's own runs hides bestRunText; a friend's stone shows it.
		Assert.False(stone.bestRunText.active);
		PassTombstone(stone);
		Assert.InRange(RunUpToTombstone(stone), 300f, 315f);
		Assert.Equal("Best Run", stone.friendText.text);
		PassTombstone(stone);
		RunTests.NoRunExceptions();
	}

	[Fact]
	public void AFriendsDistanceRaisesATombstoneWithTheirName()
	{
		GameHost.NewWorld();
		// Maps friend id f1 to a display name and gives it a distance score of 120, which must
		// raise a stone labelled with the name.
		Local.Friends["f1"] = "Ann";
		Local.AddScore(LeaderboardManager.distanceLeaderboardID, "f1", 120, System.DateTime.Now);
		StartRun(40, 40); // too short a run for a stone of its own
		Tombstone stone = TileGenerator.GetInstance.tombstone;
		Assert.InRange(RunUpToTombstone(stone), 120f, 135f);
		Assert.Equal("Ann's", stone.friendText.text);
		Assert.True(stone.bestRunText.active);
		PassTombstone(stone);
		RunTests.NoRunExceptions();
	}

	[Fact]
	public void FriendsScoresArePassedOnceEachHighestFirstList()
	{
		FBScore Score(string name, long? score) { return new FBScore { player = new FBPlayer { name = name }, score = score }; }
		// The scores are listed highest first, with an entry that has no score between them.
		FBTombstoneTracker tracker = new FBTombstoneTracker(new System.Collections.Generic.List<FBScore> { Score("Cy", 900), Score("Bo", null), Score("Ann", 100) });
		string name;
		// Trace: 50 is below Ann's 100, so no stone; 120 passes 100, giving Ann; 500 passes
		// nothing new; 1000 passes Cy's 900; 2000 finds none left, so each name comes once and the
		// entry without a score never does.
		Assert.False(tracker.CheckTombstone(50, out name));
		Assert.True(tracker.CheckTombstone(120, out name));
		Assert.Equal("Ann", name);
		Assert.False(tracker.CheckTombstone(500, out name));
		Assert.True(tracker.CheckTombstone(1000, out name));
		Assert.Equal("Cy", name);
		Assert.False(tracker.CheckTombstone(2000, out name));
	}

	// A downloaded weights file that brings rows of parked cars early: leaning to the side runs past them,
	// running on into them ends the run as Car.
	[Fact]
	public void LeaningAsidePassesARowOfCarsAndRunningIntoThemEndsTheRunAsCar()
	{
		GameHost.NewWorld();
		string weights = "{0}\n*Straight* *3*\n*CarRow* *1*\n*MinStraight* *1*\n";
		System.IO.Directory.CreateDirectory(EngineHost.PersistentDataPath);
		// The weights text goes to weights.txt in the persistent data path before the run starts.
		System.IO.File.WriteAllText(System.IO.Path.Combine(EngineHost.PersistentDataPath, "weights.txt"), weights);
		// Its signature is the MD5 of the text's UTF-8 bytes, each byte written as two lowercase
		// hex digits and joined with no separator.
		PlayerPrefs.SetString("FetchTileWeightsSignature", string.Concat(System.Array.ConvertAll(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(weights)), b => b.ToString("x2"))));
		StartRun(0, 0);
		RunTests.RunUpTo(t => t.currentType == TileType.CarRow, 25f);
		bool passed = false;
		// passed turns true once the runner stands on a CarRow tile, and the loop ends after it
		// has left that tile again, or after 6 s.
		for (int i = 0; i < 6 * 30 && !(passed && Player.currentTile.currentType != TileType.CarRow); i++)
		{
			RunTests.Drive(GameHost.Frame); // leans aside
			passed |= Player.currentTile.currentType == TileType.CarRow;
		}
		Assert.True(passed && Player.currentTile.currentType != TileType.CarRow, "no row of cars passed");
		RunTests.RunUpTo(t => t.currentType == TileType.CarRow, 25f);
		// With no tilt the runner keeps its lane into the next row, so the death must be Car and
		// happen on the CarRow tile itself.
		EngineHost.Tilt(Vector3.zero);
		Assert.Equal(GameOverScript.DeathType.Car, RunInto());
		Assert.Equal(TileType.CarRow, Player.currentTile.currentType);
		RunTests.NoRunExceptions();
	}
}
