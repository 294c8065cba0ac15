// Not SDK API: the host's part shared by the SDK stand-ins (Prime31, Amazon, Tapjoy, AdColony, FLIP, ...).
// Native SDKs answer later, on the main thread; here an answer is queued with Later and delivered on the
// next frame by one "SdkCallbacks" object (made on demand, kept across level loads, dropped with the world
// on EngineHost.Reset, which drops its pending answers too). Reset() puts every SDK stand-in back to its
// first state (signed out, nothing registered, kept or recorded).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SdkHost
{
	static SdkCallbacks pump;

	public static int Pending { get { return pump == null ? 0 : pump.queue.Count; } }

	internal static void Later(Action answer)
	{
		if (pump == null)
		{
			GameObject go = new GameObject("SdkCallbacks");
			UnityEngine.Object.DontDestroyOnLoad(go);
			pump = go.AddComponent<SdkCallbacks>();
		}
		pump.queue.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
	}

	// Finds the active GameObject of that name and sends it a message, as a native plugin's UnitySendMessage.
	internal static bool Send(string objectName, string method, string arg)
	{
		GameObject go = string.IsNullOrEmpty(objectName) ? null : GameObject.Find(objectName);
		if (go == null) return false;
		go.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	public static void Reset()
	{
		if (pump != null) pump.queue.Clear();
		GoogleIAB.ResetState();
		AmazonIAP.ResetState();
		Facebook.ResetState();
		TwitterAndroid.ResetState();
		FlurryAndroid.ResetState();
		ResultLogger.Logged.Clear();
		GameCircle.ResetState();
		UnityEngine.SocialPlatforms.Local.ResetState();
		GoogleMobileAds.Api.InterstitialAd.Shown.Clear();
		TapjoyPlugin.ResetState();
		AdColony.ResetState();
		PHManager.ResetState();
		iOSAdLib.InterstitialManager.ResetState();
		FLIPUnityBinding.ResetState();
		FLIPAnalyticsBinding.ResetState();
		FLIPCallbacks.ResetState();
		FLIPAppSettings.Instance = new FLIPAppSettings();
		AndroidNotificationBinding.PurgeNotifications();
		AndroidSwipeBinding.ResetState();
		com.brinerex.currency.CurrencyManager.Balance = 0f;
	}
}

// Delivers the queued answers, each on a frame after the one it was queued in.
public class SdkCallbacks : MonoBehaviour
{
	internal readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

	void Update()
	{
		// One at a time, removed before it runs: an answer may queue more, and one that throws leaves the rest.
		for (int i = 0; i < queue.Count; )
		{
			if (queue[i].Key >= Time.frameCount) { i++; continue; }
			Action answer = queue[i].Value;
			queue.RemoveAt(i);
			answer();
		}
	}
}

namespace UnityEngine
{
	// EngineHost.Reset puts the SDK stand-ins back too.
	public static partial class EngineHost
	{
		static partial void ResetSdks() { SdkHost.Reset(); }
	}
}
