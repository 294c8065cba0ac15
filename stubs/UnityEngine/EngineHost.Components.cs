// Not Unity API: the components part of the host's control surface (see EngineHost.cs): URL rewrites for WWW,
// waiting for downloads, the record of Java calls, and the hooks that run physics, animation, audio and particles.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		// URL prefix -> replacement (a folder path, a file:// URL or an http address), e.g.
		// ["https://s3.amazonaws.com/"] = "/srv/storage/". With the entries of GAME_URL_REWRITE ("prefix=replacement;..."):
		// the longest matching prefix wins.
		public static readonly Dictionary<string, string> UrlRewrites = new Dictionary<string, string>();
		// What the game asked of Java classes (see AndroidJavaObject).
		public static readonly List<string> JavaCalls = new List<string>();
		internal static readonly List<WWW> downloads = new List<WWW>();
		static double lastRealNow;

		// Blocks until every http request under way has ended (or the timeout passed); false on timeout.
		public static bool AwaitDownloads(float timeoutSeconds = 30f)
		{
			var tasks = new List<Task>();
			lock (downloads) { foreach (WWW w in downloads) if (w.task != null) tasks.Add(w.task); downloads.RemoveAll(w => w.isDone); }
			return Task.WaitAll(tasks.ToArray(), TimeSpan.FromSeconds(timeoutSeconds));
		}

		internal static string RewriteUrl(string url)
		{
			string best = null, to = null;
			var rules = new List<KeyValuePair<string, string>>(UrlRewrites);
			string env = Environment.GetEnvironmentVariable("GAME_URL_REWRITE");
			if (!string.IsNullOrEmpty(env))
				foreach (string part in env.Split(';'))
				{
					int eq = part.IndexOf('=');
					if (eq > 0) rules.Add(new KeyValuePair<string, string>(part.Substring(0, eq).Trim(), part.Substring(eq + 1).Trim()));
				}
			foreach (var r in rules)
				if (r.Key.Length > 0 && url.StartsWith(r.Key, StringComparison.Ordinal) && (best == null || r.Key.Length > best.Length)) { best = r.Key; to = r.Value; }
			if (best == null) return url;
			if (best.EndsWith("/") && !to.EndsWith("/") && !to.EndsWith("\\")) to += "/";
			return to + url.Substring(best.Length);
		}

		static partial void ResetComponents()
		{
			Physics.Reset();
			Shader.ResetAll();
			AudioListener.volume = 1f;
			Graphics.blits = 0;
			JavaCalls.Clear();
			lock (downloads) downloads.Clear();
			lastRealNow = 0;
		}

		static partial void PhysicsStep() { Physics.Step(); }

		static partial void ComponentsFrame(float deltaTime)
		{
			float real = (float)(Time.realNow - lastRealNow);
			lastRealNow = Time.realNow;
			foreach (Component c in FindObjects<Component>())
			{
				if (c.IsDestroyed) continue;
				if (c is Animation a) a.Advance(deltaTime);
				else if (c is AudioSource s) s.Advance(real);
				else if (c is ParticleSystem p) p.Advance(deltaTime);
			}
		}
	}
}
