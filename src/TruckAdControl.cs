/*
 * Picks the active truck ad campaign and keeps its images loaded. LoadAds decides whether to
 * download the campaign JSON. WaitForRequest caches the text and ParseJSON rebuilds the campaign
 * list, after which UpdateCampaigns keeps or replaces the current campaign and starts CreateAdList
 * to fill adCache. PickAd reads that cache, and the game-over methods advance stored counters and
 * may call LoadAds again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TruckAdControl : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs keys for the chosen campaign id, the last downloaded JSON, and the cloud version
	/// that JSON matches.
	/// </summary>
	const string CurrentCampaignKey = "TruckAdsCurrentCampaign";
	const string CachedJSONKey = "TruckAdsCachedJSON";
	const string CachedJSONVersionKey = "TruckAdsCachedJSONVersion";
	
	const string TRUCKADS_TXT = "truckAds.txt";
	const float JSONFetchInterval = 15.0f * 60.0f; // fetch every 15 minutes
	
	/// <summary>
	/// Time.realtimeSinceStartup of this session's last download, null before any; it throttles
	/// downloads only while the cloud version setting is missing.
	/// </summary>
	private float? lastJSONFetch = null;
	
	List<TruckAdCampaign> campaigns;
	TruckAdCampaign currentCampaign;
	/// <summary>
	/// Keyed by ad file name, with truck and interstitial textures together; CreateAdList replaces
	/// it with an empty one before each pass.
	/// </summary>
	Dictionary<string, Texture2D> adCache = new Dictionary<string, Texture2D>();
	string currentURL;
	Dictionary<string, string> currentClickParams;
	Dictionary<string, string> currentDismissParams;
	
	/// <summary>
	/// Trucks whose ad showed this run, counted by TruckAds; PickAd adds it to the stored count
	/// when choosing an image, and GameOverHappened saves it into that count.
	/// </summary>
	[HideInInspector]
	public int trucksActuallySeen = 0;
	
	[HideInInspector]
	public int adTimer = 0;
	
	/// <summary>
	/// Set in Awake; TruckAds finds the controller through this field.
	/// </summary>
	public static TruckAdControl instance;
	
	// Use this for initialization
	void Awake () {
		// App version handling
		string oldVersion = PlayerPrefs.GetString("Version");
		if (oldVersion != FLU.Platform.getAppVersion())
		{
			PlayerPrefs.SetString("Version", FLU.Platform.getAppVersion());
		}
		
		instance = this;
		trucksActuallySeen = 0;
	}
	
	void Start()
	{
		LoadAds();
	}
	
	public void LoadAds(bool forceReload = false)
	{
		int curVersion = PlayerPrefs.GetInt(CachedJSONVersionKey, -1);
		
		// A value below zero, as with the -1 default, means there is no usable setting.
		int cloudVersion = FetchSettings.GetInstance.GetSetting<int>(-1, "FileVersions", "TruckAdsControl");
		
		bool fetch = false;

		if (cloudVersion < 0)
		{
			// Example: last download at 100 s and now 1100 s gives a gap of 1000, which exceeds
			// 900, so a download starts; at 1000 s the gap is exactly 900 and nothing is fetched.
			if (lastJSONFetch == null ||
			    Mathf.Abs((float)lastJSONFetch - Time.realtimeSinceStartup) > JSONFetchInterval)
			{
				// setting incorrect or servers down, but its been awhile, so do a fetch anyway
				fetch = true;
			}
		}
		else if (cloudVersion != curVersion)
			fetch = true;
		
		if (fetch)
		{
			// Stamped before the request, so calls made while it is in flight are throttled too.
			lastJSONFetch = Time.realtimeSinceStartup;
			
			bool usedDefault;
			// If the tag already fell back to default, retrying with default would repeat the same
			// URL.
			WWW www = new WWW(GetRemoteUrl(TRUCKADS_TXT, false, out usedDefault));
        	StartCoroutine(WaitForRequest(www, !usedDefault));
			return;
		}
		else if (forceReload)
		{
			if (PlayerPrefs.HasKey(CachedJSONKey))
			{
				string jsonString = PlayerPrefs.GetString(CachedJSONKey);
				ParseJSON(jsonString);
			}
		}
		else if (campaigns != null)
		{	
			UpdateCampaigns();
		}
	}
	
	/// <summary>
	/// On failure with the tagged URL it reruns itself once on the default URL with fallback off;
	/// when both fail the old campaign list stays.
	/// </summary>
	private IEnumerator WaitForRequest(WWW www, bool tryDefaultOnFailure)
	{
		yield return www;
		
		string jsonString = null;

		if (www.error == null && www.text != null && !www.text.Contains("<Code>AccessDenied"))
		{
			jsonString = www.text;
		
			int cloudVersion = FetchSettings.GetInstance.GetSetting<int>(-1, "FileVersions", "TruckAdsControl");
			PlayerPrefs.SetInt(CachedJSONVersionKey, cloudVersion);
		}
		else
		{
			if (tryDefaultOnFailure)
			{
				WWW defaultWWW = new WWW(GetRemoteUrl(TRUCKADS_TXT, true));
				
				yield return StartCoroutine(WaitForRequest(defaultWWW, false));
			}
			yield break;
		}

		if (PlayerPrefs.GetString(CachedJSONKey) != jsonString)
		{
			PlayerPrefs.SetString(CachedJSONKey, jsonString);
		}
		
		if( jsonString != null )
		{
			ParseJSON(jsonString);
		}
		else if (PlayerPrefs.HasKey(CachedJSONKey))
		{
			ParseJSON(PlayerPrefs.GetString(CachedJSONKey));
		}
	}
	
	/// <summary>
	/// Non-array JSON yields an empty list, and entries that FromJSONDictionary rejects are
	/// dropped. The list is replaced even when it is empty.
	/// </summary>
	private void ParseJSON(string jsonString)
	{
		List<object> jsonArr = MiniJSON.Json.Deserialize(jsonString) as List<object>;
		
		campaigns = new List<TruckAdCampaign>();
		
		if (jsonArr != null)
		{
			foreach (object campaignObj in jsonArr)
			{
				Dictionary<string, object> jsonDict = campaignObj as Dictionary<string, object>;
				TruckAdCampaign adCampaign = TruckAdCampaign.FromJSONDictionary(jsonDict);
				
				if (adCampaign != null)
					campaigns.Add(adCampaign);
			}
		}
		
		UpdateCampaigns();
	}
	
	private void UpdateCampaigns()
	{
		string currentCampaignId = PlayerPrefs.GetString(CurrentCampaignKey);
		currentCampaign = campaigns.Find((item) => item.uniqueId == currentCampaignId);
		
		// A backfill being left restarts from its first ad next time, even if GetNewAdCampaign
		// picks it again now.
		if (CurrentAdCampaignDone())
		{
			// We are switching campaigns, so reset the campaign count
			if (currentCampaign != null && currentCampaign.campaignType == TruckAdCampaign.CampaignType.Backfill)
				currentCampaign.ResetTrucksPassed();
			currentCampaign = GetNewAdCampaign();
		}
		
		
		if (currentCampaign != null)
		{
			PlayerPrefs.SetString(CurrentCampaignKey, currentCampaign.uniqueId);
			
			StartCoroutine(CreateAdList());
		}
	}
	/// <summary>
	/// Example: a backfill with 4 truck ads and a stored count of 4 is done; one with a count of 3
	/// is also ended once any priority campaign can show.
	/// </summary>
	private bool CurrentAdCampaignDone()
	{
		// There are no campaigns
		if (currentCampaign == null)
			return true;
		
		// The campaign is over
		// Use .CanShowInterstitial() instead of .CanShowTruckAds() because the campaign can go on even after
		// it has ran out of truck ads (but never if it is over)
		if (currentCampaign.campaignType == TruckAdCampaign.CampaignType.Priority && !currentCampaign.CanShowInterstitial())
			return true;
		
		if (currentCampaign.campaignType == TruckAdCampaign.CampaignType.Backfill)
		{
			// The backfill has run out
			if (currentCampaign.UpdateTrucksPassed(0) >= currentCampaign.truckAds.Count)
				return true;
			// There is some priority campaign that wants to run (this will end the backfill even if it is not complete)
			if (IsPriorityAdCampaignAvailable())
				return true;
		}
		
		return false;
	}
	
	// Just copied and pasted the above method, dropped the backfill code
	private bool IsPriorityAdCampaignAvailable()
	{
		foreach (TruckAdCampaign campaign in campaigns)
		{
			// There is a priority campaign that wants to run
			if (campaign.CanShowTruckAds() && campaign.campaignType == TruckAdCampaign.CampaignType.Priority)
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Priority campaigns come first and win; backfills rotate. Example: eligible backfills A, B, C
	/// with current B gives C, current C wraps to A, and a current campaign that is no longer
	/// eligible restarts at A.
	/// </summary>
	private TruckAdCampaign GetNewAdCampaign()
	{
		List<TruckAdCampaign> out_campaigns = new List<TruckAdCampaign>();
		
		foreach(TruckAdCampaign campaign in campaigns)
		{
			if (campaign.CanShowTruckAds())
			{
				out_campaigns.Add(campaign);
			}
		}
		
		// Put all the backfill campaigns at the end
		out_campaigns.Sort((a, b) =>
		{
			if (a.campaignType == b.campaignType)
				return 0;
			if (a.campaignType == TruckAdCampaign.CampaignType.Priority)
				return -1;
			return 1;
		});
		
		if (out_campaigns.Count == 0)
			return null;
		
		if (currentCampaign == null || currentCampaign.uniqueId == null)
		{
			return out_campaigns[0];
		}
		
		foreach (TruckAdCampaign campaign in out_campaigns)
		{
			if (campaign.campaignType == TruckAdCampaign.CampaignType.Priority)
				return campaign;
		}
		
		// If we got here, all the priority campaigns are done, so move on to the next backfill one
		TruckAdCampaign currentCampaignInList = out_campaigns.Find((c) =>
		{
			return currentCampaign.uniqueId == c.uniqueId;
		});
		
		if (currentCampaignInList == null)
		{
			return out_campaigns[0];
		}
		
		int currentCampaignIndex = out_campaigns.IndexOf(currentCampaignInList);
		currentCampaignIndex++;
		if (currentCampaignIndex < 0 || currentCampaignIndex >= out_campaigns.Count)
			currentCampaignIndex = 0;
		
		return out_campaigns[currentCampaignIndex];
	}
	
	/// <summary>
	/// Loads truck images, then interstitial images, one at a time from default-tag asset bundles
	/// under the campaign id; until a name loads, PickAd and GameOver find nothing for it.
	/// </summary>
	private IEnumerator CreateAdList()
	{
		// Copy the campaign, in case it changes while we're downloading stuff
		// (really only when testing in multiplayer)
		TruckAdCampaign currentCampaignCopy = currentCampaign;
		
		if (currentCampaignCopy == null)
			yield break;
		
		adCache = new Dictionary<string, Texture2D>();
		foreach (string adName in currentCampaignCopy.truckAds)
		{
			WWW adWWW = WWW.LoadFromCacheOrDownload(GetRemoteUrl(currentCampaignCopy.uniqueId + "/truck_ads/" + adName, true), 0);
			yield return adWWW;
			
			if (adWWW.error == null)
			{
				if (adWWW.assetBundle != null && adWWW.assetBundle.mainAsset != null)
				{
					adCache[adName] = (Texture2D)adWWW.assetBundle.mainAsset;
					// Unload(false) releases the bundle while the loaded texture stays usable in
					// the cache.
					adWWW.assetBundle.Unload(false);
				}
				else
				{
					UtilScript.LogError("There is some error with the ad asset bundle " +
						currentCampaignCopy.uniqueId + "/truck_ads/" + adName);
				}
			}
			else
			{
				print (adWWW.error);
			}
			
			adWWW.Dispose();
		}
		
		if (currentCampaignCopy.interstitialAds != null)
		{
			foreach (string adName in currentCampaignCopy.interstitialAds)
			{
				WWW adWWW = WWW.LoadFromCacheOrDownload(GetRemoteUrl(currentCampaignCopy.uniqueId + "/gameover_ads/" + adName, true), 0);
				yield return adWWW;
				
				if (adWWW.error == null)
				{
					if (adWWW.assetBundle != null && adWWW.assetBundle.mainAsset != null)
					{
						adCache[adName] = (Texture2D)adWWW.assetBundle.mainAsset;
						adWWW.assetBundle.Unload(false);
					}
				}
				else
				{
					print (adWWW.error);
				}
				
				adWWW.Dispose();
			}
		}
		
		System.GC.Collect();
	}
	
	/// <summary>
	/// Example: 3 ads, a stored count of 4 and 2 seen this run give 6 % 3 = 0, the first ad. Null
	/// means that image has not loaded.
	/// </summary>
	public Texture2D PickAd()
	{
		if (currentCampaign == null || currentCampaign.truckAds.Count == 0)
			return null;

		int trucksPassed = currentCampaign.UpdateTrucksPassed(0);
		trucksPassed += trucksActuallySeen;
		string adName = currentCampaign.truckAds[trucksPassed % currentCampaign.truckAds.Count];
		
		if (adCache.ContainsKey(adName))
		{
			return adCache[adName];
		}
		else
		{
			return null;
		}
	}

	private string GetRemoteUrl(string fileToGet, bool forceDefault = true)
	{
		bool dummy;
		return GetRemoteUrl(fileToGet, forceDefault, out dummy);
	}
	
	/// <summary>
	/// Uses the GetABTag result unless forceDefault is set or the tag is empty; then the folder is
	/// default and usedDefault is true.
	/// </summary>
	private string GetRemoteUrl(string fileToGet, bool forceDefault, out bool usedDefault)
	{
		string tag = FLIPUnityBinding.GetABTag();
		usedDefault = false;
		
		if (forceDefault || string.IsNullOrEmpty(tag))
		{
			tag = "default";
			usedDefault = true;
		}
		
		string url = "https://s3.amazonaws.com/" +
			GameConstants.bucketFolder + "/" +
			GameConstants.app_platform + "/" +
			GameConstants.versionNumber + "/" +
			tag + "/ads/" + fileToGet;
		
		UtilScript.Log("Fetching ads from: " + url);
		
		return url;
	}
	
	/// <summary>
	/// The log is committed even when no event was captured. Only a click with a stored link opens
	/// it, with the device identifier replacing its placeholder.
	/// </summary>
	public void AdClicked(bool clickedURL)
	{
		if(clickedURL && currentClickParams != null)
		{
			string eventName = "TruckAd_" + currentClickParams["tag"];
			StatsTracking.logEvent(eventName, currentClickParams);
		}
		else if(!clickedURL && currentDismissParams != null)
		{
			string eventName = "TruckAd_" + currentDismissParams["tag"];
			StatsTracking.logEvent(eventName, currentDismissParams);
		}
		
		StatsTracking.CommitLogTransaction();
		
		if (!clickedURL)
			return;
		
		if (currentURL == null)
			return;
		
		string openURL = currentURL;
		if (currentURL.Contains("{{{UDID}}}"))
		{
			openURL = currentURL.Replace("{{{UDID}}}", SystemInfo.deviceUniqueIdentifier);
		}
		
		Application.OpenURL(openURL);
	}
	
	/// <summary>
	/// For a priority campaign, players with the no-ads purchase get an interstitial show recorded
	/// without one being displayed, so the campaign still advances.
	/// </summary>
	public void GameOverHappened()
	{
		if (currentCampaign == null)
			return;
		
		currentCampaign.UpdateTrucksPassed(trucksActuallySeen);
		
		if (currentCampaign.campaignType == TruckAdCampaign.CampaignType.Backfill)
		{
			LoadAds();
		}
		else if (currentCampaign.campaignType == TruckAdCampaign.CampaignType.Priority &&
			InventoryManager.instance.IsNoAdsPurchased() && // Don't break no ads!
			currentCampaign.CanShowInterstitial())
		{
			currentCampaign.ShowedInterstitialAd();

			LoadAds();
		}
	}
	
	/// returns true if we have an ad to show, false otherwise
	public bool GameOver(UIPanel adPanel, Renderer adImage)
	{
		// The cycle advances and click data is captured even when the chosen image is not loaded,
		// in which case false is returned.
		currentURL = null;
		
		if (currentCampaign == null)
			return false;
		
		bool pickedAd = false;
		
		if (currentCampaign.CanShowInterstitial())
		{
			string adName = currentCampaign.GetInterstitialToShow();
			
			if (adCache.ContainsKey(adName))
			{
				adImage.material.mainTexture = adCache[adName];
				adTimer = 0;
				adPanel.gameObject.SetActiveRecursively(true);
				
				pickedAd = true;
			}
			
			// Even if we can't show the ad, blow through the cycle anyway
			currentURL = currentCampaign.interstitialURL;
			currentClickParams = currentCampaign.ClickFlurryParams();
			currentDismissParams = currentCampaign.DismissFlurryParams();
			// Clears the truck counter, raises the show count and stamps the time, so the next
			// interstitial waits for interstitialInterval.
			currentCampaign.ShowedInterstitialAd();
			LoadAds();
		}
		else
			return false; // we will show the backfill
		
		
		return pickedAd;
	}
}
