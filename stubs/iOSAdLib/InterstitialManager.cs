// Stand-in for the iOSAdLib plugin's InterstitialManager: keeps the ad providers it was given, their parameters
// and their order. No provider runs here, so it is never busy (IsRunning stays false).
using System.Collections.Generic;

namespace iOSAdLib
{
	public class InterstitialManager
	{
		public class ProviderSettings
		{
			public string ClassName { get; private set; }
			public string Name { get; set; }
			public Dictionary<string, object> Parameters { get; private set; }

			public ProviderSettings(string className)
			{
				ClassName = className;
				Name = className;
				Parameters = new Dictionary<string, object>();
			}

			public void SetParameter(string key, object value) { Parameters[key] = value; }
		}

		public static InterstitialManager Instance { get; private set; }
		public bool IsRunning { get; private set; }
		public readonly List<ProviderSettings> Providers = new List<ProviderSettings>();

		static InterstitialManager() { Instance = new InterstitialManager(); }

		public void Initialize(List<ProviderSettings> providers)
		{
			Providers.Clear();
			foreach (ProviderSettings p in providers)
			{
				ProviderSettings copy = new ProviderSettings(p.ClassName) { Name = p.Name };
				foreach (KeyValuePair<string, object> kv in p.Parameters) copy.SetParameter(kv.Key, kv.Value);
				Providers.Add(copy);
			}
		}

		public void SetParameterForAll(string key, object value)
		{
			foreach (ProviderSettings p in Providers) p.SetParameter(key, value);
		}

		public void SetProviderParameter(string name, string key, object value)
		{
			ProviderSettings p = Providers.Find(x => x.Name == name);
			if (p != null) p.SetParameter(key, value);
		}

		// Providers named in order come first, in that order; the others keep theirs after them.
		public void SetOrder(List<string> order)
		{
			List<ProviderSettings> sorted = new List<ProviderSettings>();
			foreach (string name in order)
			{
				ProviderSettings p = Providers.Find(x => x.Name == name);
				if (p != null && !sorted.Contains(p)) sorted.Add(p);
			}
			foreach (ProviderSettings p in Providers) if (!sorted.Contains(p)) sorted.Add(p);
			Providers.Clear();
			Providers.AddRange(sorted);
		}

		internal static void ResetState() { Instance = new InterstitialManager(); }
	}
}
