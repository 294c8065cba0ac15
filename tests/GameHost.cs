// Shared set-up for the tests: a fresh engine world with the example's scene builders.
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class GameHost
{
	public const float Frame = 1f / 30f;

	// A fresh world with an empty prefs folder; the scenes registered.
	public static void NewWorld()
	{
		EngineHost.PersistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
		EngineHost.Reset();
		Scenes.Register();
	}

	// Loads the boot scene as the start does and runs its first frame.
	public static void Boot()
	{
		Application.LoadLevel(Scenes.Boot);
		EngineHost.Step(Frame);
	}

	public static void Click(string name)
	{
		GameObject go = EngineHost.Find(name);
		Xunit.Assert.True(go != null, "no active object named " + name);
		EngineHost.Click(go);
		EngineHost.Step(Frame);
	}
}
