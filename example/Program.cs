// The start: the host's part. Registers the scene builders, loads the boot scene, runs frames
// and reads host events from standard input, one a line:
//   wait SECONDS | click NAME | swipe left|right|up|down | tilt X | key NAME | back | screen | quit
using System;
using UnityEngine;

public static class Program
{
	const float Frame = 1f / 30f;

	public static void Main()
	{
		// No run reaches the internet: the storage host is a folder on this machine unless GAME_URL_REWRITE says otherwise.
		EngineHost.UrlRewrites.TryAdd("https://s3.amazonaws.com/", System.IO.Path.Combine(EngineHost.PersistentDataPath, "storage"));
		Scenes.Register();
		Application.LoadLevel(Scenes.Boot);
		EngineHost.Step(Frame);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			string arg = words.Length > 1 ? words[1].Trim() : "";
			switch (words[0])
			{
				case "wait": EngineHost.Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture), Frame); break;
				case "click": Click(arg); break;
				case "swipe": EngineHost.Swipe(arg); EngineHost.Run(0.3f, Frame); break;
				case "tilt": EngineHost.Tilt(new Vector3(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture), 0, 0)); EngineHost.Step(Frame); break;
				case "key": EngineHost.Key((KeyCode)Enum.Parse(typeof(KeyCode), arg, true), true); EngineHost.Step(Frame); EngineHost.Key((KeyCode)Enum.Parse(typeof(KeyCode), arg, true), false); EngineHost.Step(Frame); break;
				case "back": FLIPCallbacks.PressBackButton(); EngineHost.Step(Frame); break;
				case "screen": Console.Write(Screen()); break;
				case "quit": return;
				default: Console.WriteLine("? " + line); break;
			}
			if (EngineHost.QuitRequested) return;
		}
	}

	static void Click(string name)
	{
		GameObject go = EngineHost.Find(name);
		if (go == null) { Console.WriteLine("no active object named " + name); return; }
		EngineHost.Click(go);
		EngineHost.Step(Frame);
	}

	// The active panels and the text of every active label.
	public static string Screen()
	{
		System.Text.StringBuilder text = new System.Text.StringBuilder();
		foreach (UIPanel panel in UnityEngine.Object.FindObjectsOfType(typeof(UIPanel)))
			if (panel.gameObject.activeInHierarchy && panel.enabled) text.AppendLine("panel " + panel.name);
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType(typeof(UILabel)))
			if (label.gameObject.activeInHierarchy && label.enabled) text.AppendLine("label " + label.name + ": " + label.text);
		return text.ToString();
	}
}
