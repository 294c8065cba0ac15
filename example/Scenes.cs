// The host's part of the game's scenes: scenes are engine assets and are not written, so each
// builder makes the GameObjects of a scene with the game's own components and wires only the
// fields that the start and the jobs touch. Shared by the start (Program) and the tests.
using UnityEngine;

public static class Scenes
{
	public const string Boot = "InitialLoad";
	public const string Game = "Game";

	public static void Register()
	{
		EngineHost.RegisterScene(Boot, BuildBoot);
		EngineHost.RegisterScene(Game, BuildGame);
	}

	// The boot scene: the loading screen camera with its label and background renderer.
	static void BuildBoot()
	{
		GameObject screen = new GameObject("LoadingScreen");
		screen.tag = "MainCamera";
		screen.AddComponent<Camera>();
		GameObject label = Child(screen, "LoadingText");
		GameObject background = Child(screen, "LoadingImage");
		background.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture"));
		InitialLoadScene load = screen.AddComponent<InitialLoadScene>();
		load.loadingText = label.AddComponent<UILabel>();
		load.loadImageRenderer = background.renderer;
	}

	// The game scene: filled in as the game's managers join the build.
	static void BuildGame()
	{
		System.Console.WriteLine("[scene] " + Game);
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}
}
