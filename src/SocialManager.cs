/*
 * Connects the player to Facebook and Twitter to share the last score, grants a one-time in-game
 * currency reward on the first Facebook connect, and reports outcomes through dialogs, stats
 * events and caller-supplied delegates. Awake keeps a single instance in the static field, adds an
 * FBScoreManager and initializes both native plugins. OnEnable and OnDisable add and remove the
 * plugin event handlers in matching pairs. Public entry points either open a native login or go
 * straight to a post, and the plugin callbacks continue the flow: facebookLogin grants the reward,
 * starts a delayed graph request and notifies the score manager, while twitterLogin posts at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class SocialManager : MonoBehaviour {

	public static SocialManager instance;
	
	public delegate void FbConnectSuccess();
	public FbConnectSuccess onFbConnect = null;
	
	public delegate void FbLogoutSuccess();
	public FbLogoutSuccess onFbLogout = null;
	
	public delegate void TweetSuccess();
	public TweetSuccess onTweet = null;
	
	private bool doPostOnLogin = false;

	[HideInInspector] public FBScoreManager scoreManager = null;
	public FBConnectScreen fbConnectScreen = null;
	public GenericDialog dialog = null;
	
	/// <summary>
	/// A second instance destroys its own GameObject and returns before the plugins are initialized
	/// again, so the first one stays in instance.
	/// </summary>
	void Awake() {
		if (instance != null) {
			Destroy(this.gameObject);
			return;
		}
		instance = this;
		scoreManager = gameObject.AddComponent<FBScoreManager>();
		FacebookAndroid.init();
		TwitterAndroid.init(GameConstants.TWITTER_KEY, GameConstants.TWITTER_SECRET);
	}
	
	void Start () {

	}
	
	void OnDisable() {
		TwitterAndroidManager.loginDidSucceedEvent -= twitterLogin;
		TwitterAndroidManager.loginDidFailEvent -= twitterLoginFailed;
		TwitterAndroidManager.requestSucceededEvent -= twitterPost;
		FacebookManager.sessionOpenedEvent -= facebookLogin;
		FacebookManager.loginFailedEvent -= loginFailedEvent;
		FacebookManager.dialogCompletedWithUrlEvent -= facebookDialogCompleted;
		FacebookManager.dialogFailedEvent -= facebookDialogDidntComplete;
	}
	
	void OnEnable() {
		TwitterAndroidManager.loginDidSucceedEvent += twitterLogin;
		TwitterAndroidManager.loginDidFailEvent += twitterLoginFailed;
		TwitterAndroidManager.requestSucceededEvent += twitterPost;
		
		FacebookManager.sessionOpenedEvent += facebookLogin;
		FacebookManager.loginFailedEvent += loginFailedEvent;
		FacebookManager.dialogCompletedWithUrlEvent += facebookDialogCompleted;
		FacebookManager.dialogFailedEvent += facebookDialogDidntComplete;
	}

	public int GetFbReward() {
		return FetchSettings.GetInstance.GetSetting<int>(50, "socialDetails", "facebookReward");
	}
	
	/// <summary>
	/// True only when the stored flag exists and is nonzero; facebookLogin sets it to 1 after
	/// granting the reward, which limits the reward to one grant while that stored value remains.
	/// </summary>
	public bool EverConnectedToFB() {
		return KeychainPrefs.HasKey(GameConstants.EVER_FB_CONNECT_PARAM) && 
		        (KeychainPrefs.GetInt(GameConstants.EVER_FB_CONNECT_PARAM) != 0);
	}
	
	public bool IsConnectedToFB() {
		return FacebookAndroid.isSessionValid();
	}
	
	/// <summary>
	/// Runs on the plugin's session-opened event. onFbConnect is called before the reward check, so
	/// callers hear about the connect even when no reward is due; the feed dialog opens only when
	/// doPostOnLogin is set.
	/// </summary>
	void facebookLogin() {
		UtilScript.Log("Facebook login succeeded, post message = " + doPostOnLogin);

		if (onFbConnect != null) {
			onFbConnect();
		}

		if (!EverConnectedToFB()) {
			StatsTracking.logEvent("FB Connnected");
			StatsTracking.CommitLogTransaction();

			UtilScript.Log("Fb connected, awarding: " + GetFbReward());
			InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Bucks, GetFbReward(), InventoryManager.TransactionType.Earned);
			KeychainPrefs.SetInt(GameConstants.EVER_FB_CONNECT_PARAM, 1);
			KeychainPrefs.Save();
		}

		string token = FacebookAndroid.getAccessToken();
		if (doPostOnLogin) {
			ShowFacebookPostDialog();
		}
		UtilScript.Log("Got token, wait to call graph: " + token);

		// The graph request goes through GetGraphData, which waits two seconds first, while the
		// score manager is told right away.
		StartCoroutine(GetGraphData());
		scoreManager.ConnectedToFacebook();
	}

	private void ShowFacebookPostDialog() {
		string link;
		string comment = GetPostMessage(out link);
		var parameters = new Dictionary<string, string>(){
			{"picture", GetPostImageUrl()},
			{"description", comment},
			{"link", link}};
		
		FacebookAndroid.showDialog("feed", parameters);
	}

	private IEnumerator GetGraphData() {
		yield return new WaitForSeconds(2);
		UtilScript.Log("Performing facebook graph request...");
		Facebook.instance.graphRequest("me", fetchFbDataHandler);
	}

	void loggedOutEvent() {
		if (onFbLogout != null) {
			onFbLogout();
		}
	}

	/// <summary>
	/// A result that is not a Hashtable ends here after logging. Only "male" and "female" map to
	/// "m" and "f"; any other gender value sends nothing.
	/// </summary>
	void fetchFbDataHandler(string error, object result) {
		UtilScript.Log("Facebook graph request came back:");
		if (error != null) {
			UtilScript.LogError(error);
		}
		else {
			ResultLogger.logObject(result);
		}
		UtilScript.Log("Facebook result: " + result);

		Hashtable data = result as Hashtable;
		if (data == null) {
			return;
		}
		
		string gender = null;
		int? age = null;
		
		if (data.ContainsKey ("gender")) {
			string fbGender = (string)data["gender"];
			if (fbGender == "male") {
				gender = "m";
			}
			else if (fbGender == "female") {
				gender = "f";
			}
		}
		
		if (data.ContainsKey ("birthday")) {
			string birthday = (string) data["birthday"];
			
			System.DateTime currentDateTime = System.DateTime.Now;
			System.DateTime? birthDate = UtilScript.ParseFBDate(birthday);
			if (birthDate != null) {
				// Age is whole days divided by 365 and truncated: a birthday 10,000 days ago gives
				// 10000 / 365 = 27.39, so 27. An age of zero or below, or over 150, is dropped and
				// not sent.
				age = (int)((currentDateTime - (System.DateTime)birthDate).TotalDays / 365);
				if (age <= 0 || age > 150) {
					age = null;
				}
			}
		}
		
		if (gender != null) {
			FLIPAnalyticsBinding.SetGender(gender);
		}
		if (age != null) {
			FLIPAnalyticsBinding.SetAge((int)age);
		}
	}

	/// <summary>
	/// Reports success the same way as fbPostCompletionHandler, except that onFbConnect runs after
	/// the dialog and stats instead of before them.
	/// </summary>
	void facebookDialogCompleted(string url) {
		UtilScript.Log("facebokDialogCompleted");
		dialog.ShowOk("Post Succeeded", "Facebook post succeeded!", "Ok");
		StatsTracking.logEvent("Shared Score", "Network", "Facebook");
		StatsTracking.CommitLogTransaction();
		if (onFbConnect != null) {
			onFbConnect();
		}
	}
	
	void facebookDialogDidntComplete(string errorMessage) {
		UtilScript.Log("facebookDialogDidntComplete");
	}
	
	void facebookDialogCompletedWithUrl(string url) {
		UtilScript.Log("facebookDialogCompletedWithUrl: " + url);
	}
	
	void facebookDialogFailed(string error) {
		UtilScript.Log("facebookDialogFailed: " + error);
	}
	
	/// <summary>
	/// Only a null error counts as success; any error string is ignored without a dialog.
	/// </summary>
	void fbPostCompletionHandler(string error, object result) {
		if (error == null) {
			if (onFbConnect != null) {
				onFbConnect();
			}
			dialog.ShowOk("Post Succeeded", "Facebook post succeeded!", "Ok");
			StatsTracking.logEvent("Shared Score", "Network", "Facebook");
			StatsTracking.CommitLogTransaction();
		}
	}

	void loginFailedEvent(string error) {
		UtilScript.Log("Facebook login failed: " + error);
		if (dialog != null) {
			dialog.ShowOk("Unavailable", "Could not reach facebook at this time, please try again later", "Ok");
		}
	}

	/// <summary>
	/// Builds the single-string form used for tweets: the filled-in template, then " Check it out
	/// at " and the share link.
	/// </summary>
	private string GetPostMessage() {
		string link;
		string comment = GetPostMessage(out link);
		return comment + " Check it out at " + link;
	}

	private string GetPostMessage(out string url) {
		FetchSettings fetchSettings = FetchSettings.GetInstance;
		string shareURL = fetchSettings.GetSetting<string>(GameConstants.STREAKER_URL, "socialDetails", "twitterURL");
		string comment = fetchSettings.GetSetting<string>("I got @ points while streaking in #Streaker!", "socialDetails", "twitterPost");
		url = shareURL;
		string score = PlayerPrefs.GetString("lastScoreGO");
		if (string.IsNullOrEmpty(score)) {
			score = "0";
		}
		comment = comment.Replace("@", score);
		return comment;
	}
	
	private string GetPostImageUrl() {
		FetchSettings fetchSettings = FetchSettings.GetInstance;
		return fetchSettings.GetSetting<string>(GameConstants.STREAKER_FB_ICON_URL, "socialDetails", "streakerFbIconUrl");
	}
	
	/// <summary>
	/// Clears doPostOnLogin, then starts the login flow when no session is valid, or opens the feed
	/// dialog directly when one is.
	/// </summary>
	public void DoFacebookLoginOrPost() {
		doPostOnLogin = false;
		if (!IsConnectedToFB()) {
			UtilScript.Log("Facebook session not valid, prompt login with permissions");
			DoFacebookLogin();
		} else {
			UtilScript.Log("Facebook session valid, doing post");
			ShowFacebookPostDialog();
		}
	}

	/// <summary>
	/// Needs a valid session; without one it logs an error and shows nothing.
	/// </summary>
	public void DoFacebookInvite() {
		if (!IsConnectedToFB()) {
			UtilScript.LogError("Trying to invite on FB without logging in!");
			return;
		}

		string inviteMessage = "Nobody likes Streakin' alone!  Join in the fun, download Streaker today!";

		string dialogType = "apprequests";
		var parameters = new Dictionary<string, string>(){
			{"message", inviteMessage},
			{"filters", "app_non_users"}};
		
		FacebookAndroid.showDialog(dialogType, parameters);
	}

	public void DoFacebookLogin() {
		// Blocking native GUI external to the app forces us to do this.
		UnityEngine.Resources.UnloadUnusedAssets();
		System.GC.Collect();

		doPostOnLogin = false;
		// Only the birthday read permission is requested; fetchFbDataHandler uses it to work out
		// the player's age.
		string[] permissionScopes = {"user_birthday"};
		FacebookAndroid.loginWithReadPermissions(permissionScopes);
	}
	
	/// <summary>
	/// Replaces any earlier onFbLogout, even with null, and calls it right after the plugin logout
	/// call rather than waiting for an event.
	/// </summary>
	public void DoFacebookLogout(FbLogoutSuccess logoutDel = null) {
		onFbLogout = logoutDel;
		FacebookAndroid.logout();
		loggedOutEvent();
	}
	
	/// <summary>
	/// Does nothing without fbConnectScreen. The screen's second argument is true only when a
	/// session is already valid, and the reward text appears only when rewards are enabled and the
	/// player has never connected.
	/// </summary>
	public void PromptFbConnect(FbConnectSuccess del) {
		if (fbConnectScreen == null) {
			return;
		}
		onFbConnect = del;
		
		if (!IsConnectedToFB()) {
			if (!FacebookRewardEnabled() || EverConnectedToFB()) {
				fbConnectScreen.Activate("Connect on Facebook\nto share your score?", false);
			}
			else {
				fbConnectScreen.Activate("Get " + instance.GetFbReward() + " [ when you\nconnect on Facebook", false);
			}
		}
		else {
			fbConnectScreen.Activate("Share your score or\ninvite others to play?", true);
		}
	}
	
	/// <summary>
	/// Unlike PromptFbConnect, this checks whether the player ever connected rather than whether a
	/// session is valid now. A past connection skips the prompt and goes to DoFacebookLoginOrPost,
	/// which still logs in if needed; "No Thanks" passes no action.
	/// </summary>
	public void PromptFbConnectAndPost(FbConnectSuccess del) {
		onFbConnect = del;
		if (!EverConnectedToFB()) {
			if (!FacebookRewardEnabled()) {
				dialog.ShowYesNo("Connect to Facebook", "Connect on Facebook to share your score?", 
				             	"Connect", "No Thanks", DoFacebookLoginOrPost, null);
			}
			else {
				dialog.ShowYesNo("Connect to Facebook", "Get " + instance.GetFbReward() + " [ when you connect on Facebook", 
				             	"Connect", "No Thanks", DoFacebookLoginOrPost, null);
			}
		}
		else {
			DoFacebookLoginOrPost();
		}
	}

	/// <summary>
	/// Rewards count as enabled only when the remote setting equals 1; its default is 0, so they
	/// stay off without that setting.
	/// </summary>
	public bool FacebookRewardEnabled() {
		return FetchSettings.GetInstance.GetSetting<int>(0, "socialDetails", "facebookRewardEnabled") == 1;
	}
	
	public int GetTwitterReward() {
		return FetchSettings.GetInstance.GetSetting<int>(250, "socialDetails", "twitterReward");
	}
	
	/// <summary>
	/// Stores del for twitterPost to call after a successful request. When the player is not logged
	/// in, the login dialog opens, and twitterLogin posts once login succeeds.
	/// </summary>
	public void DoTweet(TweetSuccess del = null) {
		onTweet = del;
		
		// Blocking native GUI external to the app forces us to do this.
		UnityEngine.Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		if (TwitterAndroid.isLoggedIn()) {
			UtilScript.Log("Show tweet composer to tweet score " + GameHud.GetInstance.GetScore() + ", formatted to: " + UtilScript.FormatNumber(GameHud.GetInstance.GetScore()));
			TwitterAndroid.postUpdate(GetPostMessage());
		}
		else {
			UtilScript.Log("Show twitter OAuth");
			TwitterAndroid.showLoginDialog();
		}
	}
	
	void twitterLogin(string name = null) {
		UtilScript.Log("Successfully logged in to Twitter, report score " + GameHud.GetInstance.GetScore() + ", formatted to: " + UtilScript.FormatNumber(GameHud.GetInstance.GetScore()));
		TwitterAndroid.postUpdate(GetPostMessage());
	}
	
	void twitterLoginFailed(string error) {
		if (dialog != null) {
			dialog.ShowOk("Login Failed", "Twitter login failed", "Ok");
		}
	}
	
	/// <summary>
	/// Runs on any successful Twitter request. onTweet is not cleared here, so a later successful
	/// request calls the same delegate again.
	/// </summary>
	void twitterPost(object response = null) {
		if (dialog != null) {
			dialog.ShowOk("Post Succeeded", "Twitter post succeeded!", "Ok");
		}
		
		StatsTracking.logEvent("Shared Score", "Network", "Twitter");
		StatsTracking.CommitLogTransaction();

		if (onTweet != null) {
			onTweet();
		}
		else {
			UtilScript.Log("Twitter post: call delegate null?!");
		}
	}
}
