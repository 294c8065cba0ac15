// Not Unity API: the host's control surface for the UnityEngine stand-in, and the engine's frame loop.
// The host registers scene builders, steps frames (simulated time), sends clicks and pause events, finds
// objects and resets the world between runs. The values and components parts hook in through the partial
// methods below (EngineHost.Values.cs, EngineHost.Components.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		static partial void ResetValues();
		static partial void InputFrame();
		static partial void ResetComponents();
		static partial void PhysicsStep();
		static partial void ComponentsFrame(float deltaTime);
		static partial void ResetSdks();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		sealed class Invocation { public MonoBehaviour mb; public string name; public double at; public float rate; public bool cancelled; }
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		sealed class Load { public string name; public bool additive; public AsyncOperation op; }
		static readonly List<Load> loads = new List<Load>();
		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
		static bool stepping;
		static string dataPath, resourcesPath;

		public static readonly List<string> OpenedUrls = new List<string>();
		public static bool QuitRequested;
		// Exceptions thrown by game code called from the engine (messages, coroutines, Invoke, scene builders):
		// logged and kept here, as Unity logs them and goes on; rethrown at once when RethrowExceptions is set.
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static bool RethrowExceptions;
		public static RuntimePlatform Platform = OperatingSystem.IsWindows() ? RuntimePlatform.WindowsEditor : RuntimePlatform.OSXEditor;
		public static SystemLanguage Language = SystemLanguage.English;
		public static bool DebugBuild = true;	// as in the editor; false plays a release build
		public static NetworkReachability Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static string ResourcesPath
		{
			get { return resourcesPath ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set { resourcesPath = value; Resources.ClearCache(); }
		}
		public static string PersistentDataPath
		{
			get
			{
				if (dataPath == null)
				{
					string env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					dataPath = !string.IsNullOrEmpty(env) ? env : Path.Combine(Path.GetTempPath(), "game-data-" + Environment.ProcessId);
				}
				Directory.CreateDirectory(dataPath);
				return dataPath;
			}
			set { dataPath = value; }
		}

		// Destroys every object (OnDisable/OnDestroy are sent), clears time, coroutines, Invokes, pending
		// loads, the Resources cache and what was recorded; registered scenes and the settings above stay.
		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray()) if (!g.IsDestroyed && g.transform.parentT == null) DestroyNow(g);
			objects.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroys.Clear();
			loads.Clear();
			Time.Clear();
			Application.loadedLevelName = "";
			Resources.ClearCache();
			OpenedUrls.Clear();
			QuitRequested = false;
			Exceptions.Clear();
			ResetValues();
			ResetComponents();
			ResetSdks();
		}

		public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }

		// Loads a registered scene at once (as Application.LoadLevel does at the end of a frame).
		public static void LoadScene(string name, bool additive = false) { RunLoad(new Load { name = name, additive = additive }); }

		public static void Run(float seconds, float deltaTime = 1f / 30f)
		{
			int n = Math.Max(1, (int)Math.Ceiling(seconds / deltaTime - 1e-4));
			for (int i = 0; i < n; i++) Step(deltaTime);
		}

		// One frame: input, fixed steps (FixedUpdate, physics, WaitForFixedUpdate), Start, Update, coroutines,
		// Invoke timers, components (animation, audio, particles), LateUpdate, WaitForEndOfFrame, Destroy, loads.
		public static void Step(float deltaTime = 1f / 30f)
		{
			if (stepping) throw new InvalidOperationException("EngineHost.Step called inside a frame");
			stepping = true;
			try
			{
				Time.frameCount++;
				// Unscaled time is simulated here: it grows by exactly deltaTime on each Step,
				// however much wall time passes, whereas Unity's real time follows the clock.
				Time.realNow += deltaTime;
				Time.frameDelta = deltaTime * Time.timeScale;
				Time.now += Time.frameDelta;
				InputFrame();
				StartPass();
				// Runs every fixed step that the frame's scaled time covers, with no cap. With a
				// fixedDeltaTime of 0.02, Step(1f) runs 50 FixedUpdates in one frame. Unity
				// instead limits a frame's catch-up by Time.maximumDeltaTime.
				while (Time.fixedDeltaTime > 0f && Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-6)
				{
					Time.fixedNow += Time.fixedDeltaTime;
					Time.inFixedStep = true;
					try
					{
						CallAll("FixedUpdate");
						PhysicsStep();
						ResumeCoroutines(Coroutine.Wait.Fixed);
					}
					finally { Time.inFixedStep = false; }
				}
				StartPass();
				CallAll("Update");
				ResumeCoroutines(Coroutine.Wait.Frame);
				RunInvokes();
				ComponentsFrame(Time.deltaTime);
				CallAll("LateUpdate");
				ResumeCoroutines(Coroutine.Wait.EndOfFrame);
				RunDestroys();
				while (loads.Count > 0) { Load l = loads[0]; loads.RemoveAt(0); RunLoad(l); }
			}
			finally { stepping = false; }
		}

		// A UI click as NGUI's camera would send it: "OnClick" to an object active in the hierarchy whose
		// collider, if it has one, is enabled. Returns whether it was sent.
		public static bool Click(GameObject go)
		{
			if (go == null || !go.activeInHierarchy) return false;
			Collider c = go.GetComponent<Collider>();
			if (c != null && !c.enabled) return false;
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			return true;
		}

		public static GameObject Find(string name) { return FindActive(name); }

		// The n-th (from 1) active object of that name, in the order the objects were made.
		public static GameObject Find(string name, int n) { return n < 1 ? null : FindActive(name, n - 1); }

		public static void SendPause(bool paused)
		{
			foreach (MonoBehaviour mb in Behaviours(false)) Messages.Call(mb, "OnApplicationPause", paused);
		}

		// ---- world ----

		internal static void Register(GameObject g) { g.isAsset = false; objects.Add(g); }

		internal static IEnumerable<GameObject> LiveObjects()
		{
			foreach (GameObject g in objects.ToArray()) if (!g.IsDestroyed) yield return g;
		}

		internal static GameObject FindActive(string name, int skip = 0)
		{
			if (name == null) return null;
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject g in LiveObjects())
			{
				if (g.name != parts[parts.Length - 1] || !g.activeInHierarchy) continue;
				Transform t = g.transform;
				int i = parts.Length - 2;
				for (; i >= 0; i--) { t = t.parentT; if (t == null || t.go.name != parts[i]) break; }
				if (i < 0 && (!name.StartsWith("/") || t.parentT == null) && skip-- == 0) return g;
			}
			return null;
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			foreach (GameObject g in LiveObjects())
			{
				if (!g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (Component c in g.components.ToArray()) if (!c.IsDestroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static IEnumerable<T> FindObjects<T>() where T : Object { foreach (Object o in FindObjects(typeof(T))) yield return (T)o; }

		internal static Type FindType(string name)
		{
			if (typeCache.TryGetValue(name, out Type found)) return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && (t.FullName == name || t.Name == name) && typeof(Object).IsAssignableFrom(t)) return typeCache[name] = t;
			}
			return null;
		}

		internal static void Report(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
			if (RethrowExceptions) ExceptionDispatchInfo.Capture(e).Throw();
		}

		// Brings the components of g (and its subtree) in line with their state: Awake once when first active
		// in the scene, then OnEnable and OnApplicationPause(false) (the app is in the foreground);
		// OnEnable/OnDisable as enabled-and-active changes; deactivation stops coroutines.
		internal static void Refresh(GameObject g, bool subtree)
		{
			if (g.isAsset || g.IsDestroyed) return;
			bool active = g.activeInHierarchy;
			foreach (Component c in g.components.ToArray())
			{
				if (c.IsDestroyed || c.go != g) continue;
				if (!active)
				{
					if (c is MonoBehaviour off)
					{
						if (off.live) { off.live = false; Messages.Call(off, "OnDisable"); }
						StopCoroutines(off, null);
					}
					continue;
				}
				bool woke = !c.awoken;
				if (woke)
				{
					c.awoken = true;
					if (c is MonoBehaviour a) Messages.Call(a, "Awake"); else c.EngineAwake();
				}
				if (c is MonoBehaviour mb && !mb.IsDestroyed && g.activeInHierarchy)
				{
					bool want = mb.enabled;
					if (want && !mb.live) { mb.live = true; Messages.Call(mb, "OnEnable"); }
					else if (!want && mb.live) { mb.live = false; Messages.Call(mb, "OnDisable"); }
					if (woke) Messages.Call(mb, "OnApplicationPause", false);	// as Unity does when a script starts, after Awake
				}
			}
			if (subtree) foreach (Transform t in g.transform.children.ToArray()) Refresh(t.go, true);
		}

		// ---- destroy ----

		internal static void ScheduleDestroy(Object o, float t)
		{
			if (o is GameObject g && g.isAsset || o is Component c && c.go != null && c.go.isAsset)
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss: " + o.name);
				return;
			}
			destroys.Add(new KeyValuePair<Object, double>(o, Time.now + Math.Max(0f, t)));
		}

		static void RunDestroys()
		{
			for (int round = 0; round < 10; round++)
			{
				var due = destroys.FindAll(d => d.Value <= Time.now + 1e-6);
				if (due.Count == 0) return;
				destroys.RemoveAll(d => d.Value <= Time.now + 1e-6);
				foreach (var d in due) if (!d.Key.IsDestroyed) DestroyNow(d.Key);
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (o.IsDestroyed) return;
			if (o is GameObject g)
			{
				if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
				g.transform.parentT = null;
				DestroyTree(g);
				objects.RemoveAll(x => x.IsDestroyed);
			}
			else if (o is Transform) Debug.LogError("Destroying the Transform is not allowed; destroy the GameObject instead.");
			else if (o is Component c)
			{
				DestroyComponent(c);
				c.go?.components.Remove(c);
			}
			else { o.IsDestroyed = true; o.OnEngineDestroy(); }
		}

		static void DestroyTree(GameObject g)
		{
			foreach (Transform t in g.transform.children.ToArray()) DestroyTree(t.go);
			foreach (Component c in g.components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
			g.transform.IsDestroyed = true;
			g.IsDestroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.IsDestroyed) return;
			if (c is MonoBehaviour mb)
			{
				if (mb.live) { mb.live = false; Messages.Call(mb, "OnDisable"); }
				if (mb.awoken) Messages.Call(mb, "OnDestroy");
				StopCoroutines(mb, null);
				CancelInvokes(mb, null);
			}
			c.IsDestroyed = true;
			c.OnEngineDestroy();
		}

		// ---- frame passes ----

		static List<MonoBehaviour> Behaviours(bool onlyLive)
		{
			// Scripts are visited in the order their objects were registered, then in the order of
			// each object's components. Unity promises no such order unless a script execution
			// order is set.
			var r = new List<MonoBehaviour>();
			foreach (GameObject g in objects.ToArray())
			{
				if (g.IsDestroyed || !g.activeInHierarchy) continue;
				foreach (Component c in g.components)
					if (c is MonoBehaviour mb && !mb.IsDestroyed && (!onlyLive || mb.live)) r.Add(mb);
			}
			return r;
		}

		static void StartPass()
		{
			foreach (MonoBehaviour mb in Behaviours(true))
				if (!mb.started && mb.live && !mb.IsDestroyed) { mb.started = true; Messages.Call(mb, "Start"); }
		}

		static void CallAll(string message)
		{
			foreach (MonoBehaviour mb in Behaviours(true))
				if (mb.started && mb.live && !mb.IsDestroyed && Messages.Has(mb, message)) Messages.Call(mb, message);
		}

		static void ResumeCoroutines(Coroutine.Wait kind)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done || c.owner.IsDestroyed) { c.done = true; continue; }
				bool due = kind == Coroutine.Wait.Frame ? c.wait != Coroutine.Wait.Fixed && c.wait != Coroutine.Wait.EndOfFrame && c.Ready() : c.wait == kind;
				if (due) c.Advance();
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void StopCoroutines(MonoBehaviour mb, string name)
		{
			foreach (Coroutine c in coroutines)
				if (c.owner == (object)mb && (name == null || c.methodName == name)) c.done = true;
		}

		internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate)
		{
			invokes.Add(new Invocation { mb = mb, name = name, at = Time.now + time, rate = rate });
		}
		internal static void CancelInvokes(MonoBehaviour mb, string name)
		{
			foreach (Invocation i in invokes) if (i.mb == (object)mb && (name == null || i.name == name)) i.cancelled = true;
			invokes.RemoveAll(i => i.cancelled);
		}
		internal static bool IsInvoking(MonoBehaviour mb, string name)
		{
			return invokes.Exists(i => !i.cancelled && i.mb == (object)mb && (name == null || i.name == name));
		}
		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.cancelled || i.at > Time.now + 1e-6) continue;
				if (i.mb.IsDestroyed) { i.cancelled = true; continue; }
				if (i.rate < 0f) i.cancelled = true;
				else i.at += Math.Max(i.rate, 1e-4f);
				if (!Messages.Call(i.mb, i.name)) Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.name + " couldn't be called.");
			}
			invokes.RemoveAll(i => i.cancelled);
		}

		// ---- scenes ----

		internal static AsyncOperation RequestLoad(string name, bool additive)
		{
			var op = new AsyncOperation();
			if (name == null || !scenes.ContainsKey(name))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				op.done = true;
				return op;
			}
			loads.Add(new Load { name = name, additive = additive, op = op });
			return op;
		}

		static void RunLoad(Load l)
		{
			if (!scenes.TryGetValue(l.name ?? "", out Action builder))
			{
				Debug.LogError("Level '" + l.name + "' couldn't be loaded: no scene registered under that name.");
				if (l.op != null) l.op.done = true;
				return;
			}
			if (!l.additive)
			{
				foreach (GameObject g in objects.ToArray())
					if (!g.IsDestroyed && g.transform.parentT == null && !g.dontDestroy) DestroyNow(g);
				Time.levelLoadAt = Time.now;
			}
			Application.loadedLevelName = l.name;
			try { builder(); }
			catch (Exception e) { Report(e); }
			if (l.op != null) l.op.done = true;
		}
	}
}
