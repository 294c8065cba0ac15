// Stand-in for Prime31's Twitter plugin for Android: TwitterAndroid, TwitterAndroidManager. The login dialog signs
// in the local user the host names (default "local-user") unless the host refuses logins; updates posted while
// signed in are kept in Tweets. Events come on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;

public static class TwitterAndroidManager
{
	public static event Action<string> loginDidSucceedEvent;
	public static event Action<string> loginDidFailEvent;
	public static event Action<object> requestSucceededEvent;

	internal static void Login(string userName, string failure)
	{
		if (failure == null) { if (loginDidSucceedEvent != null) loginDidSucceedEvent(userName); }
		else if (loginDidFailEvent != null) loginDidFailEvent(failure);
	}

	internal static void Request(object response) { if (requestSucceededEvent != null) requestSucceededEvent(response); }

	internal static void ClearHandlers() { loginDidSucceedEvent = null; loginDidFailEvent = null; requestSucceededEvent = null; }
}

public static class TwitterAndroid
{
	public static string UserName = "local-user";
	public static bool RefuseLogin;
	public static readonly List<string> Tweets = new List<string>();
	public static string ConsumerKey, ConsumerSecret;
	static bool loggedIn;

	public static void init(string consumerKey, string consumerSecret) { ConsumerKey = consumerKey; ConsumerSecret = consumerSecret; }

	public static bool isLoggedIn() { return loggedIn; }

	public static void showLoginDialog()
	{
		SdkHost.Later(() => {
			if (RefuseLogin) { TwitterAndroidManager.Login(null, "login refused"); return; }
			loggedIn = true;
			TwitterAndroidManager.Login(UserName, null);
		});
	}

	// An update from a signed-out user is dropped, as the service refuses it (the plugin's failure event is not
	// used by the game).
	public static void postUpdate(string status)
	{
		SdkHost.Later(() => {
			if (!loggedIn) return;
			Tweets.Add(status);
			UnityEngine.Debug.Log("Twitter: tweeted " + status);
			TwitterAndroidManager.Request(new Hashtable { { "id", (long)Tweets.Count }, { "text", status }, { "user", new Hashtable { { "screen_name", UserName } } } });
		});
	}

	internal static void ResetState()
	{
		UserName = "local-user"; RefuseLogin = false; loggedIn = false; ConsumerKey = ConsumerSecret = null;
		Tweets.Clear();
		TwitterAndroidManager.ClearHandlers();
	}
}
