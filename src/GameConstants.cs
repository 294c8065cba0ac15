/*
 * Build-wide constants. Values nothing in the code fixes are chosen plainly: an Android build for
 * Google Play ("Google"; "Amazon" is the other Android store, anything else the iOS build),
 * version "1.0" under the storage folder "game", AB tag "default" (the tag the fetch services use
 * when none is set), 500 coins / 1 spin / 0 bucks for a new player, live (not sandboxed) billing,
 * content download on, and the prefs key "everFBConnect"; keys, secrets, the app id and the
 * default share links are empty strings (the links come from the settings' socialDetails).
 */
using System.Collections.Generic;
using UnityEngine;

public static class GameConstants
{
	public static string app_platform = "Google";
	public static string appId = "";
	public static string versionNumber = "1.0";
	public static string bucketFolder = "game";
	public static string AB_TAG = "default";

	public const int START_COINS_AMOUNT = 500;
	public const int START_SPINS_AMOUNT = 1;
	public const int START_BUCKS_AMOUNT = 0;

	public const bool GOOGLE_STORE_IS_SANDBOXED = false;
	public static string googlePublicKey = "";
	public static bool downloadContentEnabled = true;
	public static Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

	public const string EVER_FB_CONNECT_PARAM = "everFBConnect";
	public static string TWITTER_KEY = "";
	public static string TWITTER_SECRET = "";
	public static string STREAKER_URL = "";
	public static string STREAKER_FB_URL = "";
	public static string STREAKER_FB_ICON_URL = "";

	public static bool IS_TRAINER()
	{
		return AB_TAG == "trainer";
	}

	public static string FLURRY_ANDROID_KEY()
	{
		return "";
	}
}
