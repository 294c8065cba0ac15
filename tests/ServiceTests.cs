/*
 * Checks the service jobs (remote settings, truck ads, game-over and launch ads, FLIP actions,
 * offers, content download, analytics and the launch report) against an HttpListener on a free
 * loopback port. The constructor starts that listener, runs Serve in the background and rewrites
 * the storage and stats URLs to it. A test then fills files with Put and boots the game. It steps
 * frames with Wait so that each download finishes, then asserts on request counts, prefs, cached
 * files, currency and the fake platform services' records. The files lock guards both the served
 * bodies and the request log, which Serve fills from another thread. Dispose removes the rewrites
 * and restores the tags and platform the tests change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The service jobs: remote settings, truck ads, ads, offers, FLIP messages, analytics and the launch report.
// The storage host and the stats host are a loopback server that the test fills and that counts requests.
public class ServiceTests : IDisposable
{
	const string Storage = "https://s3.amazonaws.com/";
	const string Stats = "https://services.example/"; // the launch report goes over HTTPS: only that reaches the server here
	/// <summary>
	/// The folder requested for the default A/B tag, laid out as bucket/platform/version/tag, like
	/// the B and C folders used further down.
	/// </summary>
	const string Default = "game/Google/1.0/default/";
	readonly HttpListener listener = new HttpListener();
	/// <summary>
	/// Served bodies, keyed by path without the leading slash; a path with no body is answered with
	/// 404.
	/// </summary>
	readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
	/// <summary>
	/// Each request's raw URL, query included, so that LastReport can parse the launch report's
	/// parameters.
	/// </summary>
	readonly List<string> requests = new List<string>();

	public ServiceTests()
	{
		// Port 0 lets the system choose a free port. The probe is stopped so that the HttpListener
		// can bind that port.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		listener.Prefixes.Add(url);
		listener.Start();
		// Serve is not awaited: it runs until Dispose closes the listener.
		Task.Run(Serve);
		EngineHost.UrlRewrites[Storage] = url;
		EngineHost.UrlRewrites[Stats] = url;
		GameHost.NewWorld();
	}

	public void Dispose()
	{
		// Undoes the global state these tests change, so that later tests see no URL rewrites, the
		// default A/B tag and the editor platform.
		EngineHost.UrlRewrites.Remove(Storage);
		EngineHost.UrlRewrites.Remove(Stats);
		listener.Close();
		FLIPUnityBinding.ABTag = "";
		GameConstants.AB_TAG = "default";
		EngineHost.Platform = RuntimePlatform.OSXEditor;
	}

	// No exception came out of the named classes (the rest of the scene is other jobs' business).
	static void NoExceptionsIn(params string[] classes)
	{
		// Matching " Class." with the leading space finds a stack frame in that class, and not in
		// one whose name merely ends the same way.
		foreach (Exception e in EngineHost.Exceptions)
			foreach (string c in classes) Assert.False(e.ToString().Contains(" " + c + "."), e.ToString());
	}

	static int Bucks() { return InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Bucks); }

	/// <summary>
	/// The path is unescaped and stripped of its leading slash to match the Put keys, while the log
	/// keeps the raw URL. GetContextAsync throws once the listener closes, which ends the loop.
	/// </summary>
	async Task Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext c;
			try { c = await listener.GetContextAsync(); } catch { return; }
			string path = Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/');
			byte[] body;
			lock (files) { requests.Add(c.Request.RawUrl.TrimStart('/')); files.TryGetValue(path, out body); }
			c.Response.StatusCode = body == null ? 404 : 200;
			if (body != null) c.Response.OutputStream.Write(body, 0, body.Length);
			c.Response.Close();
		}
	}

	void Put(string path, string text) { lock (files) files[path] = System.Text.Encoding.UTF8.GetBytes(text); }
	/// <summary>
	/// Counts exact matches only, so a request that carries a query string does not count toward
	/// the bare path.
	/// </summary>
	int Requests(string path) { lock (files) return requests.FindAll(r => r == path).Count; }

	// Frames, letting each request under way end first.
	static void Wait(float seconds)
	{
		// Steps seconds / GameHost.Frame frames and waits up to 5 s before each for downloads
		// under way. The outcome therefore does not depend on how fast the loopback server
		// answers.
		for (float t = 0; t < seconds; t += GameHost.Frame)
		{
			EngineHost.AwaitDownloads(5f);
			EngineHost.Step(GameHost.Frame);
		}
	}

	// The app is started (boot scene, then the game scene) in the foreground.
	static void Launch()
	{
		GameHost.Boot();
		Wait(1f);
	}

	// A new start of the app on the same device: the world goes, the saved files and prefs stay.
	static void Relaunch()
	{
		EngineHost.Reset();
		Scenes.Register();
		Launch();
	}

	/// <summary>
	/// MessagingTimeout is the setting these tests read to tell which settings text is in force.
	/// </summary>
	static int Timeout() { return FetchSettings.GetInstance.GetSetting<int>(-1, "MessagingTimeout"); }

	[Fact]
	public void NewerSettingsAreDownloadedOnceAppliedCachedAndUsedOnTheNextStart()
	{
		// The served settings declare FetchSettings version 2. The handler is removed in finally
		// so that the static event does not keep it past this test.
		Put(Default + "settings.txt", "{\"FileVersions\": {\"FetchSettings\": 2}, \"MessagingTimeout\": 9}");
		int changes = 0;
		FetchSettings.SettingsChangedDelegate count = () => changes++;
		FetchSettings.SettingsChangedEvent += count;
		try { Launch(); } finally { FetchSettings.SettingsChangedEvent -= count; }

		Assert.Equal(9, Timeout());
		Assert.True(changes > 0);
		// After one request, the text is cached in persistent data, its signature is saved in
		// prefs, and version 2 is saved as FileVersionsFetchSettings.
		Assert.Equal(1, Requests(Default + "settings.txt"));
		string cached = File.ReadAllText(Path.Combine(Application.persistentDataPath, "settings.txt"));
		Assert.Equal(FetchSettings.GetInstance.trustworthySig(cached), PlayerPrefs.GetString("FetchSettingsSignature"));
		Assert.Equal(2, PlayerPrefs.GetInt("FileVersionsFetchSettings"));

		// The next start meets different text under the same version 2: it makes no new request,
		// and the timeout stays at the cached 9.
		Put(Default + "settings.txt", "{\"FileVersions\": {\"FetchSettings\": 2}, \"MessagingTimeout\": 4}");
		Relaunch();
		Assert.Equal(9, Timeout());
		Assert.Equal(1, Requests(Default + "settings.txt"));
		NoExceptionsIn("FetchService", "FetchSettings");
	}

	[Fact]
	public void AStartInTheForegroundFetchesTheRemoteFilesAndReportsTheLaunch()
	{
		GameHost.Boot();
		Wait(0.5f);
		foreach (string file in new[] { "settings.txt", "prices.txt", "weights.txt", "Localizations.txt", "prizes.txt" })
			Assert.True(Requests(Default + file) > 0, file);
		Assert.NotNull(LastReport());
	}

	[Fact]
	public void FailedOrErrorDownloadsAndATamperedCacheKeepTheSettingsInUse()
	{
		// With nothing served, every fetch gets a 404, so the timeout read now is the bundled one.
		Launch(); // nothing on the server: 404
		int bundled = Timeout();
		foreach (string key in new[] { "BucksValues", "BucksMilestones", "SpinsMilestones" }) // the run's values ship bundled
			Assert.NotEmpty(FetchSettings.GetInstance.GetListSetting(new List<int>(), key));
		Assert.Equal(1, Requests(Default + "settings.txt"));

		GameHost.NewWorld();
		// A 200 answer whose body is an XML error document is neither applied nor cached.
		Put(Default + "settings.txt", "<Error><Code>AccessDenied</Code></Error>");
		Launch();
		Assert.Equal(bundled, Timeout());
		Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "settings.txt")));

		Put(Default + "settings.txt", "{\"FileVersions\": {\"FetchSettings\": 2}, \"MessagingTimeout\": 9}");
		GameHost.NewWorld();
		Launch();
		// The cached file is rewritten without its signature and the server is emptied. The
		// relaunch then uses neither the tampered 7 nor the downloaded 9, only the bundled value.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "settings.txt"), "{\"MessagingTimeout\": 7}");
		lock (files) files.Clear();
		Relaunch();
		Assert.Equal(bundled, Timeout());
	}

	[Fact]
	public void ANewABTagFetchesThatTagsSettingsElseTheDefaultOnes()
	{
		Put(Default + "settings.txt", "{\"MessagingTimeout\": 5}");
		Put("game/Google/1.0/B/settings.txt", "{\"MessagingTimeout\": 6}");
		GameHost.Boot();
		Wait(0.5f);
		// Setting the tag and raising the update makes the game fetch from that tag's folder,
		// where B's settings give 6. C has no folder, so after one request for it the default
		// folder's 5 stays.
		FLIPUnityBinding.ABTag = "B";
		FLIPCallbacks.RaiseABTagUpdated(true, "B");
		Wait(0.5f);
		Assert.Equal(6, Timeout());

		GameHost.NewWorld();
		GameHost.Boot();
		Wait(0.5f);
		FLIPUnityBinding.ABTag = "C";
		FLIPCallbacks.RaiseABTagUpdated(true, "C");
		Wait(0.5f);
		Assert.Equal(1, Requests("game/Google/1.0/C/settings.txt"));
		Assert.Equal(5, Timeout());
	}

	// ---- truck ads ----

	static byte[] Bundle(string name)
	{
		// A zip with one entry named after the ad plus .png, holding a fixed 24-byte body.
		// leaveOpen keeps the MemoryStream usable, and disposing the archive completes it before
		// ToArray reads it.
		var mem = new MemoryStream();
		using (var zip = new ZipArchive(mem, ZipArchiveMode.Create, true))
			using (Stream s = zip.CreateEntry(name + ".png").Open())
				s.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 4, 0, 0, 0, 2 }, 0, 24);
		return mem.ToArray();
	}

	void PutCampaign(int maxShows)
	{
		// promo is a priority campaign with trucks truckA and truckB and one game-over ad limited
		// to maxShows. fill names a truck ad that is never served, and broken has no ads. Only
		// promo's three bundles go on the server.
		Put(Default + "ads/truckAds.txt", "[{\"isPriority\": true, \"uniqueId\": \"promo\", \"truckAds\": [\"truckA\", \"truckB\"]," +
			" \"interstitialAds\": [\"bigA\"], \"interstitialURL\": \"http://ads.example/{{{UDID}}}\", \"interstitialMaxShows\": " + maxShows +
			", \"interstitialInterval\": 0}, {\"uniqueId\": \"fill\", \"truckAds\": [\"fillA\"]}, {\"uniqueId\": \"broken\"}]");
		lock (files)
		{
			files[Default + "ads/promo/truck_ads/truckA"] = Bundle("truckA");
			files[Default + "ads/promo/truck_ads/truckB"] = Bundle("truckB");
			files[Default + "ads/promo/gameover_ads/bigA"] = Bundle("bigA");
		}
	}

	[Fact]
	public void TrucksShowTheCampaignsAdsAndItsInterstitialShowsUpToItsLimit()
	{
		PutCampaign(2);
		// truckB's bundle is withdrawn so that its download fails.
		lock (files) files.Remove(Default + "ads/promo/truck_ads/truckB");
		Launch();
		Assert.Equal(1, Requests(Default + "ads/truckAds.txt"));

		// A truck tile taken from the pool onto the track, as the generator does.
		GameObject truck = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Tiles/AlleyTiles/SingleTruck"));
		// The first placement shows truckA and counts one truck seen.
		truck.BroadcastMessage("OnPoolRemoval");
		Wait(0.1f);
		Assert.Equal("truckA", truck.GetComponent<TruckAds>().ads[0].material.mainTexture.name);
		Assert.Equal(1, TruckAdControl.instance.trucksActuallySeen);
		// Back to the pool and out again: truckB's bundle did not download, so the truck shows no ad; after the
		// game over the turn is truckA's again and the truck shows it.
		truck.BroadcastMessage("OnPoolReturn");
		truck.BroadcastMessage("OnPoolRemoval");
		Wait(0.1f);
		Assert.False(truck.GetComponent<TruckAds>().ads[0].enabled);
		TruckAdControl.instance.GameOverHappened();
		// Game over saves the trucks passed for the promo campaign under this prefs key.
		Assert.Equal(1, PlayerPrefs.GetInt("TruckAdCampaign_promo_TrucksPassed"));
		truck.BroadcastMessage("OnPoolReturn");
		truck.BroadcastMessage("OnPoolRemoval");
		Wait(0.1f);
		Assert.True(truck.GetComponent<TruckAds>().ads[0].enabled);

		UIPanel panel = new GameObject("AdPanelProbe").AddComponent<UIPanel>();
		Renderer image = panel.gameObject.AddComponent<MeshRenderer>();
		image.material = new Material(Shader.Find("Unlit/Texture"));
		var shown = new List<bool>();
		// With a limit of 2, the ad shows at the first two game overs and not at the third, and
		// the panel's image takes bigA's texture.
		for (int i = 0; i < 3; i++) { shown.Add(TruckAdControl.instance.GameOver(panel, image)); Wait(0.2f); }
		Assert.Equal(new[] { true, true, false }, shown);
		Assert.Equal("bigA", image.material.mainTexture.name);
		NoExceptionsIn("TruckAdControl", "TruckAds", "TruckAdCampaign");
	}

	// ---- game-over and launch ads, FLIP messages ----

	[Fact]
	public void TheNativeIOSAdRefreshSetsUpTheProvidersInTheSettingsOrder()
	{
		// The settings list provider b before a. RefreshProviders, called by name through
		// SendMessage, builds the interstitial manager's list in that order, with each placement
		// set to interstitial.
		Put(Default + "settings.txt", "{\"iOSNativeAds\": {\"order\": [\"b\", \"a\"], \"providers\": " +
			"{\"a\": {\"class\": \"FlurryProvider\"}, \"b\": {\"class\": \"PlayhavenProvider\"}}}}");
		Launch();
		new GameObject("NativeAds").AddComponent<NativeiOSAdProvider>().SendMessage("RefreshProviders");
		Wait(0.2f);
		Assert.Equal(new[] { "b", "a" }, iOSAdLib.InterstitialManager.Instance.Providers.ConvertAll(p => p.Name));
		Assert.Equal("interstitial", iOSAdLib.InterstitialManager.Instance.Providers[0].Parameters["placement"]);
	}

	[Fact]
	public void TheGameOverAdRunsTheProvidersInTheSettingsOrderUntilOneSucceeds()
	{
		// Providers run in the listed order. TapjoyAndroid asks for a featured app, and a false
		// response passes on. The unknown name Nobody does not stop the chain, and TruckAds shows
		// bigA until AdDone closes the panel with success.
		Put(Default + "settings.txt", "{\"GameOverAdOrder\": [\"TapjoyAndroid\", \"Nobody\", \"TruckAds\"]}");
		PutCampaign(5);
		Launch();
		Scenes.Hud.RunAnAd();
		Wait(0.2f);
		Assert.True(Scenes.AdRunner.Running);
		Assert.Contains(EngineHost.JavaCalls, c => c.EndsWith(".getFeaturedApp(com.brinerex.unityplugin.TapjoyFeaturedAppObserver)"));
		EngineHost.Find("TapjoyAndroidAdListener").SendMessage("Response", "false"); // no fill: the next provider runs
		Wait(0.2f);
		Assert.Equal("bigA", Scenes.Hud.adImage.material.mainTexture.name);
		Assert.True(Scenes.AdRunner.Running);
		GameHost.Click("AdDoneButton");
		Wait(0.2f);
		Assert.Null(EngineHost.Find("AdPanel"));
		Assert.Equal(AdStatus.Success, Scenes.AdRunner.LastResult);

		// This time a true response from TapjoyAndroid shows its full-screen ad and ends with
		// success, so the truck ad panel never opens.
		Scenes.Hud.RunAnAd();
		Wait(0.2f);
		EngineHost.Find("TapjoyAndroidAdListener").SendMessage("Response", "true");
		Wait(0.2f);
		Assert.Contains(EngineHost.JavaCalls, c => c.EndsWith(".showFeaturedAppFullScreenAd()"));
		Assert.Equal(AdStatus.Success, Scenes.AdRunner.LastResult);
		Assert.Null(EngineHost.Find("AdPanel"));
		NoExceptionsIn("GameOverAdRunner", "TapjoyAndroidAdProvider", "TruckAdProvider", "TruckAdControl");
	}

	// Plays a run from the menu, playing on for that long first, and ends it as a player would: dies, declines
	// the resurrect offer and closes the trophies and achievements shown, for 10 s or until the game-over ad runs.
	static void PlayAndEndARun(float seconds)
	{
		// Waits for the Play button to exist and be enabled, then starts the run and drives for
		// the given time. It then steps without input until the runner dies. On each of up to 300
		// frames afterwards it clicks whichever dismiss buttons are present, until the ad runner
		// starts.
		for (int i = 0; i < 300 && (EngineHost.Find("PlayButton") == null || !Scenes.Hud.mainMenuPlayButton.isEnabled); i++) EngineHost.Step(GameHost.Frame);
		GameHost.Click("PlayButton");
		for (int i = 0; i < 900 && !GameHud.GetInstance.startGame; i++) EngineHost.Step(GameHost.Frame);
		if (seconds > 0) RunTests.Drive(seconds);
		for (int i = 0; i < 3000 && !Scenes.Player.dead; i++) EngineHost.Step(GameHost.Frame);
		for (int i = 0; i < 300 && !Scenes.AdRunner.Running; i++)
		{
			EngineHost.Step(GameHost.Frame);
			foreach (string b in new[] { "NoThanksButton", "CloseTrophyButton", "AchievementsCloseButton" })
				if (EngineHost.Find(b) != null) GameHost.Click(b);
		}
	}

	[Fact]
	public void TheRunsEndRunsTheGameOverAdAfterEnoughLaunchesRunsAndPlay()
	{
		Put(Default + "settings.txt", "{\"GameOverAdOrder\": [\"Messaging\", \"TruckAds\"]}");
		PutCampaign(5);
		KeychainPrefs.SetInt("StartupCount", 1);
		KeychainPrefs.SetInt("ShowTutorial", 0);
		KeychainPrefs.SetInt("LaunchCountForAds", 3); // this launch is the fourth
		Launch();
		PlayAndEndARun(0); // the session's first run: no ad
		Assert.False(Scenes.AdRunner.Running);
		Assert.Null(EngineHost.Find("AdPanel"));
		PlayAndEndARun(30f); // the second, 30 s long: no FLIP message, so the truck campaign's ad shows
		Assert.True(Scenes.AdRunner.Running);
		Wait(1f);
		Assert.Equal("bigA", Scenes.Hud.adImage.material.mainTexture.name);
		GameHost.Click("AdDoneButton");
		Wait(1f);
		Assert.Equal(AdStatus.Success, Scenes.AdRunner.LastResult);
		Assert.Null(EngineHost.Find("AdPanel"));
		NoExceptionsIn("GameOverScript", "GameHud", "GameOverAdRunner", "MessagingAdProvider", "TruckAdProvider");
	}

	[Fact]
	public void TheLaunchMessageShowsBehindTheBootOverlayAndItsActionIsGrantedAndReported()
	{
		// The FLIP message for the launch placement carries the action bucks:5. It shows while the
		// boot overlay's LoadingText is still up. Closing it with its action taken grants 5 bucks,
		// reports true, ends with success and removes the overlay.
		FLIPUnityBinding.AddMessage("launch", "bucks:5");
		GameHost.Boot();
		Wait(0.5f);
		int bucks = Bucks();
		Assert.Equal(new[] { "launch" }, FLIPUnityBinding.ShownMessages);
		Assert.NotNull(EngineHost.Find("LoadingText"));
		Assert.True(Scenes.AdRunner.Running);
		FLIPUnityBinding.CloseMessage(true);
		Wait(0.2f);
		Assert.Equal(bucks + 5, Bucks());
		Assert.Equal(new[] { true }, FLIPUnityBinding.ActionOutcomes);
		Assert.Equal(AdStatus.Success, Scenes.AdRunner.LastResult);
		Assert.Null(EngineHost.Find("LoadingText"));
		NoExceptionsIn("MessagingAdProvider", "FLIPHandler", "FLIPAppActionHandler");
	}

	[Fact]
	public void MessageActionsGrantWhatTheyNameAndAnUnknownOneIsReportedAsFailed()
	{
		GameHost.Boot();
		Wait(0.5f);
		int spins = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Spins);
		int gems = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins);
		// Actions take the form name:argument. In order, the outcomes are: spins, gems (credited
		// as Coins), resurrects, mount:Pogo,3 and the bare mount are reported true. nosuch fails,
		// spins:x is reported true, and the in-app purchase is requested from GoogleIAB and
		// reported false.
		foreach (string action in new[] { "spins:2", "gems:100", "resurrects:1", "mount:Pogo,3", "mount", "nosuch:1", "spins:x", "inapp:gems_5000" })
			FLIPCallbacks.RaiseMessageAction(action);
		Wait(0.1f);
		Assert.Equal(spins + 2, InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Spins));
		Assert.Equal(gems + 100, InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins));
		Assert.Equal(1, InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Resurrects));
		Assert.Equal(3, InventoryManager.instance.GetItemCount("Pogo"));
		Assert.Equal(new[] { true, true, true, true, true, false, true, false }, FLIPUnityBinding.ActionOutcomes); // the purchase cancelled
		Assert.Equal(new[] { "gems_5000" }, GoogleIAB.PurchaseRequests);
		FLIPCallbacks.RaiseMessageAction("clear"); // wipes the saved game
		Assert.False(PlayerPrefs.HasKey("FLUGUID"));
		NoExceptionsIn("FLIPAppActionHandler");
	}

	[Fact]
	public void RestoredPurchasesCreditTheirCurrencyAndSaySo()
	{
		GameHost.Boot();
		Wait(0.5f);
		int bucks = Bucks(), coins = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins);
		// The restore carries 40 Bucks and 2000 Coins. The failed second callback credits nothing
		// more, and the screen shows one line naming both amounts.
		var restored = new FLIPCurrencyValues((int)InventoryManager.CurrencyType.Bucks, 40);
		restored.SetAmount((int)InventoryManager.CurrencyType.Coins, 2000);
		FLIPCallbacks.RaiseRestorePurchases(true, restored);
		FLIPCallbacks.RaiseRestorePurchases(false, restored);
		Wait(0.2f);
		Assert.Equal(bucks + 40, Bucks());
		Assert.Equal(coins + 2000, InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins));
		Assert.Contains(Program.Screen().Split('\n'), l => l.Contains("Your previous purchases of 40 [ and 2000 >  have been restored."));
		NoExceptionsIn("FLIPHandler");
	}

	// ---- offerwall and video ----

	[Fact]
	public void WhenOffersAreOnTheButtonOpensTheWallOrAVideoWhoseBucksAreCreditedOnce()
	{
		// The first launch, on the bundled settings, shows no offers button. The reset and second
		// launch are written out instead of calling Relaunch, so that the rewarded video can be
		// set up before boot; that launch has the offers settings served since the first.
		EngineHost.Platform = RuntimePlatform.Android;
		Put(Default + "settings.txt", "{\"Offers\": {\"OfferwallEnabled\": true, \"VideoEnabled\": true, " +
			"\"OfferwallOrder\": [\"MultiWallAndroid\"], \"VideoOrder\": [\"AdColonyIOS\"]}}");
		KeychainPrefs.SetInt("StartupCount", 1); // a returning player starts on the menu
		Launch();
		Assert.Null(EngineHost.Find("EarnBucksButton")); // the bundled settings have no offers
		EngineHost.Reset();
		Scenes.Register();
		AdColony.SetV4VCReward("YOUR_ADCOLONY_ZONE_ID", "Bucks", 15); // the network has a rewarded video
		Launch();
		int bucks = Bucks();
		GameHost.Click("EarnBucksButton");
		Assert.NotNull(EngineHost.Find("OfferwallOffersButton"));
		// The videos button plays a rewarded video worth 15 bucks and closes the dialog. The
		// offers button builds the Android WallManager, whose constructor call is logged in
		// JavaCalls, and credits nothing.
		GameHost.Click("OfferwallVideosButton");
		Wait(0.5f);
		Assert.Null(EngineHost.Find("OfferwallDialog"));
		Assert.Equal(bucks + 15, Bucks());
		GameHost.Click("EarnBucksButton");
		GameHost.Click("OfferwallOffersButton");
		Assert.Contains(EngineHost.JavaCalls, c => c.StartsWith("new com.brinerex.unityplugin.multiwall.WallManager(flurry,tapjoy,sponsorpay,aarki, "));
		Wait(0.5f);
		Assert.Equal(bucks + 15, Bucks());

		// Offline, RefreshAvailability removes the button and Show opens no dialog. The finally
		// restores reachability for later tests.
		EngineHost.Reachability = NetworkReachability.NotReachable; // offline: nothing is offered
		try
		{
			OfferwallManager.Instance.RefreshAvailability();
			Assert.Null(EngineHost.Find("EarnBucksButton"));
			Scenes.Hud.offerwallDialog.Show();
			Assert.Null(EngineHost.Find("OfferwallDialog"));
		}
		finally { EngineHost.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
		NoExceptionsIn("OfferwallManager", "OfferwallButton", "OfferwallDialog", "MultiWallAndroid", "AdColonyIOS");
	}

	[Fact]
	public void OnAnIOSDeviceTheVideoActionPlaysARewardVideoAndCreditsItsBucks()
	{
		// On the iPhone platform, the adcolony message action plays the rewarded video and credits
		// its 15 bucks.
		EngineHost.Platform = RuntimePlatform.IPhonePlayer;
		Put(Default + "settings.txt", "{\"Offers\": {\"VideoEnabled\": true, \"VideoOrder\": [\"AdColonyIOS\"]}}");
		AdColony.SetV4VCReward("YOUR_ADCOLONY_ZONE_ID", "Bucks", 15);
		Launch();
		int bucks = Bucks();
		FLIPCallbacks.RaiseMessageAction("adcolony");
		Wait(0.2f);
		Assert.Equal(bucks + 15, Bucks());
	}

	[Fact]
	public void CurrencyEarnedOnTheOfferwallIsCreditedAsBucksOnceAtTheNextBalanceCheck()
	{
		Put(Default + "settings.txt", "{\"Offers\": {\"OfferwallEnabled\": true, \"OfferwallOrder\": [\"MultiWallAndroid\"]}}");
		Launch();
		int bucks = Bucks();
		// A wall balance of 12.6 is credited as 13 bucks at the first resume check. The second
		// check adds nothing.
		com.brinerex.currency.CurrencyManager.Balance = 12.6f; // offers completed on the wall
		FLIPCallbacks.RaiseResumeLaunchDetected(); // the app comes back: the game checks the balance
		Wait(0.2f);
		Assert.Equal(bucks + 13, Bucks());
		FLIPCallbacks.RaiseResumeLaunchDetected();
		Wait(0.2f);
		Assert.Equal(bucks + 13, Bucks());
		NoExceptionsIn("OfferwallManager", "MultiWallAndroid");
	}

	// ---- content download ----

	static string Sha1(string text)
	{
		// Lowercase hex SHA-1 of the UTF-8 text, the form that the content index entries carry.
		return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
	}

	[Fact]
	public void NewContentIsDownloadedCheckedAndMovedIntoPlaceAndADashEntryDeletesItsFile()
	{
		// Local content holds old.txt and same.txt, listed as a name, a hash and a trailing
		// number. The served index adds a.txt with its true hash and sub/b.txt with a hash that
		// does not match its body. It marks old.txt with "-" and gives same.txt a new hash under
		// the same number 3 it has locally.
		string content = ContentDownloader.GetContentPath(), index = Path.Combine(Application.persistentDataPath, "index.txt");
		Directory.CreateDirectory(content);
		File.WriteAllText(Path.Combine(content, "old.txt"), "old");
		File.WriteAllText(Path.Combine(content, "same.txt"), "kept");
		File.WriteAllText(index, "old.txt x 1\nsame.txt y 3\n");
		string dlc = "dlc/Editor/" + FLU.Platform.getAppVersion() + "/";
		Put(dlc + "index.txt", "a.txt " + Sha1("A") + " 1\nsub/b.txt " + Sha1("not B") + " 1\nold.txt - 2\nsame.txt " + Sha1("new") + " 3\n");
		Put(dlc + "a.txt", "A");
		Put(dlc + "sub/b.txt", "B");
		Put(dlc + "same.txt", "new");
		GameHost.Boot();
		string outcome = null;
		var downloader = new ContentDownloader(new GameObject("Downloader"), "dlc");
		float progress = -1;
		downloader.Downloading += p => progress = p;
		downloader.NewContent += () => outcome = "new";
		downloader.Failed += e => outcome = "failed: " + e;
		downloader.CheckForNewContent();
		Wait(1f);

		// a.txt is moved in, and sub/b.txt fails its check and stays out. old.txt is deleted, and
		// same.txt is neither requested nor replaced. The index keeps its old lines and gains the
		// a.txt line, and progress ends at 1.
		Assert.Equal("new", outcome);
		Assert.Equal(1f, progress);
		Assert.Equal("A", File.ReadAllText(Path.Combine(content, "a.txt")));
		Assert.False(File.Exists(Path.Combine(content, "sub/b.txt")));
		Assert.False(File.Exists(Path.Combine(content, "old.txt")));
		Assert.Equal("kept", File.ReadAllText(Path.Combine(content, "same.txt")));
		Assert.Equal(new[] { "old.txt x 1", "same.txt y 3", "a.txt " + Sha1("A") + " 1" }, File.ReadAllLines(index));
		Assert.Equal(0, Requests(dlc + "same.txt"));

		// An index line without a hash and a number fails the whole check with Invalid content
		// index.
		Put(dlc + "index.txt", "a.txt\n");
		downloader.CheckForNewContent();
		Wait(0.5f);
		Assert.Equal("failed: Invalid content index", outcome);
		NoExceptionsIn("ContentDownloader", "DownloadService");
	}

	// ---- analytics and the launch report ----

	[Fact]
	public void EventsAreBatchedAndSentOnCommitWithTheirBucketedValues()
	{
		GameHost.Boot();
		Wait(0.2f);
		// The counts are set and JavaCalls is cleared, so the pause's batch is the only one. It
		// sends one batchFlurryEvents call with Session Ended, 3 in the 3-4 bucket and 600 in
		// 500-750, and ends the analytics session.
		StatsTracking.sessionCount = 3;
		StatsTracking.gemCount = 600;
		EngineHost.JavaCalls.Clear();
		EngineHost.SendPause(true);
		string batch = EngineHost.JavaCalls.Find(c => c.StartsWith("com.brinerex.proxyprime31.FlurryEventProxy.batchFlurryEvents("));
		Assert.NotNull(batch);
		Assert.Contains("\"eventName\":\"Session Ended\"", batch);
		Assert.Contains("\"Games Played\":\"3-4\"", batch);
		Assert.Contains("\"Gems Collected\":\"500-750\"", batch);
		Assert.Single(EngineHost.JavaCalls.FindAll(c => c.Contains("batchFlurryEvents")));
		Assert.False(FlurryAndroid.InSession);
		EngineHost.SendPause(false); // back in the foreground: a new analytics session
		Assert.True(FlurryAndroid.InSession);
	}

	[Fact]
	public void BucketsAreTheRangeHoldingTheValueAndTheLastOneIsOpen()
	{
		// With rangesInTens, each bucket excludes its top, and 1000 falls in the open last bucket.
		// So 600 gives 500-1000 and 1000 gives >1000. ToNumericRangeBottom gives that bucket's
		// bottom: 500 for 999 and 1000 for 5000.
		Assert.Equal("0-10", StatsTracking.ToRange(5, StatsTracking.rangesInTens));
		Assert.Equal("500-1000", StatsTracking.ToRange(600, StatsTracking.rangesInTens));
		Assert.Equal(">1000", StatsTracking.ToRange(1000, StatsTracking.rangesInTens));
		Assert.Equal(500, StatsTracking.ToNumericRangeBottom(999, StatsTracking.rangesInTens));
		Assert.Equal(1000, StatsTracking.ToNumericRangeBottom(5000, StatsTracking.rangesInTens));
	}

	// The query of the last launch report the stats host got.
	Dictionary<string, string> LastReport()
	{
		string sent;
		// Finds the last launch report in the request log and splits its query into decoded name
		// and value pairs. The test fails here if no report came.
		lock (files) sent = requests.FindLast(r => r.StartsWith("stats/launch.php?"));
		Assert.NotNull(sent);
		var query = new Dictionary<string, string>();
		foreach (string pair in sent.Substring(sent.IndexOf('?') + 1).Split('&'))
			query[WebUtility.UrlDecode(pair.Split('=')[0])] = WebUtility.UrlDecode(pair.Split('=')[1]);
		return query;
	}

	[Fact]
	public void EachComingToTheForegroundReportsTheLaunchWithItsCountsAndSignedKey()
	{
		FLU.Stats.CountExit(); // the last session went to the background (the counters alternate, across tests too)
		// Serving ok lets each report succeed. A pause and resume send a second report with 1
		// launch, no crashes and the saved FLUGUID. Its key is the lowercase hex SHA-1 of a fixed
		// prefix, the device id and 01.
		Put("stats/launch.php", "ok");
		Launch();
		Assert.Equal("0", LastReport()["launches"]); // the launch under way is not counted
		EngineHost.SendPause(true);
		EngineHost.SendPause(false);
		Wait(0.2f);
		Dictionary<string, string> query = LastReport();
		lock (files) Assert.Equal(2, requests.FindAll(r => r.StartsWith("stats/launch.php?")).Count);
		Assert.Equal("1", query["launches"]);
		Assert.Equal("0", query["crashes"]);
		Assert.Equal(PlayerPrefs.GetString("FLUGUID"), query["guid"]);
		string signed = "HASH_IV_PLACEHOLDERHASH_SALT_PLACEHOLDER" + SystemInfo.deviceUniqueIdentifier + "01";
		byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(signed));
		Assert.Equal(Convert.ToHexString(hash).ToLowerInvariant(), query["key"]);
		// The counters stand at two launches and one exit, and the reporting object is gone once
		// it has sent.
		Assert.Equal(2, FLU.Stats.GetLaunchCount());
		Assert.Equal(1, FLU.Stats.GetExitCount());
		Assert.Null(EngineHost.Find("LaunchService"));
		NoExceptionsIn("FLIPHandler", "LaunchService");
	}

	[Fact]
	public void ALaunchAfterASessionThatNeverExitedReportsOneCrash()
	{
		FLU.Stats.CountExit(); // a new process: the last counter that ran was an exit
		// With the saved app version matching the running one, two saved launches and one exit are
		// reported as launches 2 and crashes 1.
		PlayerPrefs.SetString("FLUAppVersion", FLU.Platform.getAppVersion());
		PlayerPrefs.SetInt("FLULaunchCount", 2); // two sessions; the second ended without going to the background
		PlayerPrefs.SetInt("FLUExitCount", 1);
		Put("stats/launch.php", "ok");
		Launch();
		Assert.Equal("2", LastReport()["launches"]);
		Assert.Equal("1", LastReport()["crashes"]);
	}

	[Fact]
	public void TheLaunchReportCarriesTheTokenAndSavesItWhenSent()
	{
		FLU.Stats.CountExit();
		// Report sends the token with the launch report and saves it as the reported push token
		// once sent. It then destroys the GameObject it was given.
		FLU.Stats.CountLaunch();
		Put("stats/launch.php", "ok");
		FLU.Stats.Report(new GameObject("Launch"), "tok");
		Wait(0.2f);
		Assert.Equal("tok", LastReport()["token"]);
		Assert.Equal("tok", PlayerPrefs.GetString("iOSPushTokenReported"));
		Assert.Null(EngineHost.Find("Launch"));
	}
}
