// Stand-in for the AdColony Unity plugin's AdColony class. Every configured zone is filled with a blank
// placeholder video; a zone gives a reward (V4VC) only when the host registered one for it (SetV4VCReward, as
// set up on the network's dashboard). Showing a reward video records it, closes it and raises OnV4VCResult
// on the next frame with the zone's reward.
using System;
using System.Collections.Generic;

public static class AdColony
{
	public static event Action<bool, string, int> OnV4VCResult;
	public static string AppVersion, AppId;
	public static readonly List<string> Zones = new List<string>();
	public static readonly List<string> VideosShown = new List<string>();
	static readonly Dictionary<string, KeyValuePair<string, int>> rewards = new Dictionary<string, KeyValuePair<string, int>>();

	public static void SetV4VCReward(string zoneId, string currencyName, int amount)
	{
		rewards[zoneId] = new KeyValuePair<string, int>(currencyName, amount);
	}

	public static void Configure(string appVersion, string appId, params string[] zoneIds)
	{
		AppVersion = appVersion; AppId = appId;
		Zones.Clear();
		if (zoneIds != null) Zones.AddRange(zoneIds);
	}

	public static bool IsVideoAvailable(string zoneId) { return Zones.Contains(zoneId); }

	public static bool IsV4VCAvailable(string zoneId) { return Zones.Contains(zoneId) && rewards.ContainsKey(zoneId); }

	// Plays the first configured zone that gives a reward.
	public static bool ShowV4VC(bool popupResult)
	{
		string zone = Zones.Find(z => rewards.ContainsKey(z));
		if (zone == null) return false;
		KeyValuePair<string, int> reward = rewards[zone];
		VideosShown.Add(zone);
		UnityEngine.Debug.Log("AdColony: video shown in zone " + zone);
		SdkHost.Later(() => { if (OnV4VCResult != null) OnV4VCResult(true, reward.Key, reward.Value); });
		return true;
	}

	internal static void ResetState()
	{
		AppVersion = AppId = null;
		Zones.Clear(); VideosShown.Clear(); rewards.Clear();
		OnV4VCResult = null;
	}
}
