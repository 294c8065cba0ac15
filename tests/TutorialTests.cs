using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The tutorial: a first launch plays the tutorial run through its triggers; a failed step goes back to
// its checkpoint; finishing it saves that it is done and the next run is a normal one.
public class TutorialTests
{
	static PlayerController Player { get { return PlayerController.GetInstance; } }
	static TileGenerator Generator { get { return TileGenerator.GetInstance; } }

	// Plays as a player who follows the prompts: turns at turns, jumps pits (unless told not to), slides
	// under trucks, tilts to the side of the gems ahead, off a trench and around an obstacle; until the
	// test holds. Adds to messages what the tutorial panel shows.
	static Tile handled;
	static float tilt;
	static void Play(System.Func<bool> until, bool jump, HashSet<string> messages, float maxSeconds = 200f)
	{
		for (int i = 0; i < maxSeconds * 30 && !until(); i++)
		{
			Tile next = Player.currentTile != null ? Player.currentTile.nextTile : null;
			if (next != null && next != handled && Vector3.Distance(Player.transform.position, next.transform.position) < 9f)
			{
				handled = next;
				if (next.turn) EngineHost.Swipe(next.ExitIsOriented() == TurnOrLaneOrientation.LEFT ? "left" : "right");
				else if (next.pit && jump) EngineHost.Swipe("up");
				else if (next.slide) EngineHost.Swipe("down");
			}
			float lane = Lane();
			if (lane != tilt) EngineHost.Tilt(new Vector3(tilt = lane, 0, 0));
			EngineHost.Step(GameHost.Frame);
			TutorialManager panel = GameHud.GetInstance.tutorialPanel;
			if (messages != null && panel != null && panel.message.gameObject.activeInHierarchy) messages.Add(panel.message.text.Trim());
		}
		Assert.True(until(), "not reached; tutorial state " + Generator.tutorialState);
	}

	// The side to steer to (+1 the runner's right) for the tiles up to 20 m ahead.
	static float Lane()
	{
		Vector3 right = Vector3.Cross(Vector3.up, Player.moveDirection);
		for (Tile t = Player.currentTile; t != null && (t == Player.currentTile || !t.turn); t = t.nextTile)
		{
			if (Vector3.Dot(t.transform.position - Player.transform.position, Player.moveDirection) > 20f) break;
			if (t.ringGroup != null && t.ringGroup.on && t.ringLane != TurnOrLaneOrientation.FRONT_OR_CENTER)
				return Mathf.Sign(Vector3.Dot(t.ringGroup.transform.position - t.transform.position, right));
			if (t.trench) return tilt != 0 ? tilt : 1;
			if (t.accessory != null && Vector3.Dot(t.accessory.transform.position - Player.transform.position, Player.moveDirection) > -1f)
				return Mathf.Round(Vector3.Dot(t.accessory.transform.position - t.transform.position, right) / 1.5f) == 0 ? (tilt != 0 ? tilt : 1) : 0;
		}
		return 0;
	}

	static void FirstLaunch()
	{
		GameHost.NewWorld();
		handled = null;
		tilt = 0;
		GameHost.Boot();
		EngineHost.Run(2f, GameHost.Frame);
		Assert.True(Generator.tutorialActive);
	}

	static void NoTutorialExceptions()
	{
		foreach (System.Exception e in EngineHost.Exceptions)
			foreach (string part in new[] { "Tutorial", "TileGenerator", "TilePool", "PlayerController", "Chaser", "Tile.", "GameHud" })
				Assert.False(("" + e.StackTrace).Contains(part), e.ToString());
	}

	[Fact]
	public void FirstLaunchWalksThroughTheTutorialAndTheNextRunIsNormal()
	{
		FirstLaunch();
		HashSet<string> messages = new HashSet<string>();
		Play(() => !Generator.tutorialActive, true, messages);
		Play(() => messages.Contains("GOOD LUCK!"), true, messages, 10f);
		foreach (string shown in new[] { "SWIPE TO TURN", "SWIPE UP TO JUMP", "SWIPE DOWN TO SLIDE", "TILT DEVICE TO COLLECT GEMS", "FILL METER FOR SCORE BONUS!", "HITTING TRASH WILL SLOW YOU DOWN", "GOOD LUCK!" })
			Assert.Contains(shown, messages);
		Assert.Contains(messages, m => System.Array.IndexOf(new[] { "AMAZING!", "AWESOME!", "PERFECT!", "GREAT JOB!", "NICE WORK!" }, m) >= 0);
		Assert.Equal(0, Player.tutorialFails);
		Assert.Equal(0, KeychainPrefs.GetInt("ShowTutorial", 1));
		Assert.Equal(1, KeychainPrefs.GetInt("StartupCount"));
		NoTutorialExceptions();
		// The run goes on as a normal one from the start distance, on generated tiles.
		int state = Generator.tutorialState;
		Play(() => Player.currentTile.turn, true, null, 30f);
		Assert.Equal(state, Generator.tutorialState);
		Assert.False(Player.dead);

		// The next launch, with what was saved, goes to the menu; Play gives a normal run.
		string saved = EngineHost.PersistentDataPath;
		GameHost.NewWorld();
		EngineHost.PersistentDataPath = saved;
		GameHost.Boot();
		EngineHost.Run(4f, GameHost.Frame);
		Assert.True(Scenes.Hud.inMainMenu);
		GameHost.Click("PlayButton");
		for (int i = 0; i < 900 && !GameHud.GetInstance.startGame; i++) EngineHost.Step(GameHost.Frame);
		Assert.True(GameHud.GetInstance.startGame, "the run never started");
		Assert.False(Generator.tutorialActive);
		Assert.Null(GameHud.GetInstance.tutorialPanel);
		EngineHost.Run(3f, GameHost.Frame);
		for (Tile t = Player.currentTile; t != null; t = t.nextTile) Assert.False(t.accessory is TutorialTrigger);
	}

	[Fact]
	public void NotJumpingThePitResetsToTheCheckpoint()
	{
		FirstLaunch();
		Play(() => Generator.tutorialState > 36, true, null);
		int checkpoint = Player.lastTutorialState;
		Vector3 position = Player.lastTutorialPosition;
		Assert.InRange(checkpoint, 26, 36); // saved on the "Nice Job!" trigger after the turns
		Play(() => Player.tutorialFails == 1, false, null, 20f);
		Assert.True(Vector3.Distance(position, Player.transform.position) < 1f, "at " + Player.transform.position);
		Assert.Equal(checkpoint + 1, Generator.tutorialState);
		Assert.True(Generator.tutorialActive);
		EngineHost.Run(0.5f, GameHost.Frame);
		Assert.False(Player.dead);
		Assert.Equal("Try Again!", EngineHost.Find("TryAgainText").GetComponent<UILabel>().text);
		// The step again, jumped this time, and on through the slides.
		Play(() => Generator.tutorialState > 60, true, null, 60f);
		Assert.Equal(1, Player.tutorialFails);
		Assert.Equal(1, KeychainPrefs.GetInt("ShowTutorial", 1));
		NoTutorialExceptions();
	}
}
