// Stand-in for UnityEngine's Application: level loads run the scene builders the host registered with
// EngineHost.RegisterScene (at the end of the frame); platform, language, reachability, the debug-build
// flag and paths come from EngineHost; Quit and OpenURL are only recorded there.
using System;

namespace UnityEngine
{
	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		public static RuntimePlatform platform { get { return EngineHost.Platform; } }
		public static SystemLanguage systemLanguage { get { return EngineHost.Language; } }
		public static NetworkReachability internetReachability { get { return EngineHost.Reachability; } }
		public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static bool isDebugBuild { get { return EngineHost.DebugBuild; } }
		public static bool isEditor { get { return true; } }
		public static bool isPlaying { get { return true; } }

		public static void LoadLevel(string name) { EngineHost.RequestLoad(name, false); }
		public static void LoadLevelAdditive(string name) { EngineHost.RequestLoad(name, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return EngineHost.RequestLoad(name, true); }

		public static void Quit() { EngineHost.QuitRequested = true; }
		public static void OpenURL(string url) { EngineHost.OpenedUrls.Add(url); }
	}
}
