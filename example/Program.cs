// The start: the host's part. Registers the scene builders, loads the boot scene, runs frames
// and reads host events from standard input, one a line:
//   wait SECONDS | click NAME [N] | slide NAME VALUE | swipe left|right|up|down | tilt X | key NAME | back | screen | quit
//   pause | resume (the app goes to the background / comes back) | message PLACEMENT ACTION | close yes|no | abtag TAG (FLIP's part)
//   fbfriend ID NAME SCORE | gcfriend ID NAME SCORE | offer N | video N (the social and offer services' part)
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public static class Program
{
	const float Frame = 1f / 30f;

	public static void Main()
	{
		// No run reaches the internet: the storage and stats hosts are folders on this machine unless GAME_URL_REWRITE says otherwise.
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_URL_REWRITE")))
		{
			EngineHost.UrlRewrites.TryAdd("https://s3.amazonaws.com/", System.IO.Path.Combine(EngineHost.PersistentDataPath, "storage"));
			EngineHost.UrlRewrites.TryAdd("https://services.example/", System.IO.Path.Combine(EngineHost.PersistentDataPath, "services"));
		}
		// The device: its language and platform, and the build's store (README, "Settings").
		string language = Environment.GetEnvironmentVariable("GAME_LANGUAGE"), platform = Environment.GetEnvironmentVariable("GAME_PLATFORM"), store = Environment.GetEnvironmentVariable("GAME_STORE");
		if (!string.IsNullOrEmpty(language)) EngineHost.Language = Enum.Parse<SystemLanguage>(language, true);
		if (!string.IsNullOrEmpty(platform)) EngineHost.Platform = Enum.Parse<RuntimePlatform>(platform, true);
		GameConstants.app_platform = store == "Amazon" ? "Amazon" : "Google";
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
				case "wait": Wait(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); break;
				case "click": Click(arg); break;
				case "swipe": EngineHost.Swipe(arg); EngineHost.Run(0.3f, Frame); break;
				case "tilt": EngineHost.Tilt(new Vector3(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture), 0, 0)); EngineHost.Step(Frame); break;
				case "key": EngineHost.Key((KeyCode)Enum.Parse(typeof(KeyCode), arg, true), true); EngineHost.Step(Frame); EngineHost.Key((KeyCode)Enum.Parse(typeof(KeyCode), arg, true), false); EngineHost.Step(Frame); break;
				case "back": FLIPCallbacks.PressBackButton(); EngineHost.Step(Frame); break;
				case "screen": Console.Write(Screen()); break;
				case "pause": EngineHost.SendPause(true); EngineHost.Step(Frame); break;
				case "resume": EngineHost.SendPause(false); FLIPCallbacks.RaiseResumeLaunchDetected(); EngineHost.Step(Frame); break;
				case "message": FLIPUnityBinding.AddMessage(arg.Split(' ')[0], arg.Substring(arg.Split(' ')[0].Length).Trim()); break;
				case "close": Console.WriteLine(FLIPUnityBinding.CloseMessage(arg != "no") ? "closed" : "no message shown"); EngineHost.Step(Frame); break;
				case "slide": Slide(arg); break;
				case "fbfriend": Facebook.AddFriend(Word(arg, 0), Word(arg, 1), long.Parse(Word(arg, 2))); break;
				case "gcfriend": Local.Friends[Word(arg, 0)] = Word(arg, 1); Local.AddScore(LeaderboardManager.distanceLeaderboardID, Word(arg, 0), long.Parse(Word(arg, 2)), DateTime.Now); break;
				case "offer": com.brinerex.currency.CurrencyManager.Balance += float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture); break;
				case "video": AdColony.Zones.ForEach(zone => AdColony.SetV4VCReward(zone, "Bucks", int.Parse(arg))); break;
				case "abtag": FLIPUnityBinding.ABTag = arg; FLIPCallbacks.RaiseABTagUpdated(true, arg); EngineHost.Step(Frame); break;
				case "quit": return;
				default: Console.WriteLine("? " + line); break;
			}
			if (EngineHost.QuitRequested) return;
		}
	}

	// Runs frames for that long, letting each request under way end first (as on a quick network).
	static void Wait(float seconds)
	{
		for (int i = 0, n = Math.Max(1, (int)Math.Ceiling(seconds / Frame - 1e-3)); i < n; i++)
		{
			EngineHost.AwaitDownloads(5f);
			EngineHost.Step(Frame);
		}
	}

	// "NAME" or "NAME N": the N-th (from 1) active object of that name.
	static GameObject Find(string arg)
	{
		int n, at = arg.LastIndexOf(' ');
		GameObject go = at > 0 && int.TryParse(arg.Substring(at + 1), out n) ? EngineHost.Find(arg.Substring(0, at), n) : EngineHost.Find(arg);
		if (go == null) Console.WriteLine("no active object " + arg);
		return go;
	}

	static void Click(string arg)
	{
		GameObject go = Find(arg);
		if (go == null) return;
		EngineHost.Click(go);
		EngineHost.Step(Frame);
	}

	// Moves the slider of that name to VALUE (0 to 1), as a drag would.
	static void Slide(string arg)
	{
		GameObject go = Find(arg.Substring(0, Math.Max(0, arg.LastIndexOf(' '))));
		UISlider slider = go == null ? null : go.GetComponent<UISlider>();
		if (slider == null) return;
		slider.sliderValue = float.Parse(arg.Substring(arg.LastIndexOf(' ') + 1), System.Globalization.CultureInfo.InvariantCulture);
		EngineHost.Step(Frame);
	}

	// Word i of "ID NAME SCORE": the name is all between the first and the last word.
	static string Word(string arg, int i)
	{
		int first = arg.IndexOf(' '), last = arg.LastIndexOf(' ');
		return i == 0 ? arg.Substring(0, first) : i == 2 ? arg.Substring(last + 1) : arg.Substring(first + 1, last - first - 1).Trim();
	}

	// The active panels, the text of every active label, the active sliders' values and the scheduled local notifications.
	public static string Screen()
	{
		System.Text.StringBuilder text = new System.Text.StringBuilder();
		foreach (UIPanel panel in UnityEngine.Object.FindObjectsOfType(typeof(UIPanel)))
			if (panel.gameObject.activeInHierarchy && panel.enabled) text.AppendLine("panel " + panel.name);
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType(typeof(UILabel)))
			if (label.gameObject.activeInHierarchy && label.enabled) text.AppendLine("label " + label.name + ": " + label.text);
		foreach (UISlider slider in UnityEngine.Object.FindObjectsOfType(typeof(UISlider)))
			if (slider.gameObject.activeInHierarchy) text.AppendLine("slider " + slider.name + ": " + slider.sliderValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
		foreach (AndroidNotification n in AndroidNotificationBinding.Scheduled)
			text.AppendLine("notification " + DateTimeOffset.FromUnixTimeMilliseconds(n.notifyTime).ToLocalTime().ToString("yyyy-MM-dd HH:mm") + ": " + n.alertBody);
		return text.ToString();
	}
}
