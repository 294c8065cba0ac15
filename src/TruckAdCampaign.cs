using UnityEngine;
using System.Collections.Generic;

public class TruckAdCampaign
{
	public enum CampaignType
	{
		Backfill,
		Priority
	}
	
	public CampaignType campaignType;
	public bool enabled = true;
	
	public string uniqueId;
	public List<string> truckAds;
	
	public List<string> interstitialAds;
	public float interstitialInterval = 1;
	public int interstitialMaxShows;
	public int truckAdsBeforeInterstitial;
	public string interstitialURL;
	
	// Prefs key constants
	const string LastInterstitialShowKey = "LastInterstitial";
	const string InterstitialShowCountKey = "ShowCount";
	const string LastInterstitialAdKey = "LastInterstitialAd";
	const string TrucksPassedKey = "TrucksPassed";
	
	private TruckAdCampaign() {}
	
	// This method is a bit more elaborated than a "normal" FromJSONDictionary, because
	// I want to gracefully handle any errors in the data format
	public static TruckAdCampaign FromJSONDictionary(Dictionary<string, object> jsonDict)
	{
		if (jsonDict == null)
		{
			return null;
		}
		
		TruckAdCampaign campaign = new TruckAdCampaign();
		
		object value;
		// Fill in all the fields from the Dictionary object
		if (jsonDict.TryGetValue("isPriority", out value) && value is bool)
			campaign.campaignType = (bool)value ? CampaignType.Priority : CampaignType.Backfill;
		if (jsonDict.TryGetValue("enabled", out value) && value is bool)
			campaign.enabled = (bool)value;
		if (jsonDict.TryGetValue("uniqueId", out value) && value is string)
			campaign.uniqueId = (string)value;
		
		
		if (jsonDict.TryGetValue("truckAds", out value) && value is List<object>)
		{
			campaign.truckAds = new List<string>();
			foreach (object truckAd in (List<object>)value)
			{
				// If there is some data issue, just skip this element
				if (!(truckAd is string))
					continue;
				campaign.truckAds.Add((string)truckAd);
			}
		}
		if (jsonDict.TryGetValue("interstitialAds", out value) && value is List<object>)
		{
			campaign.interstitialAds = new List<string>();
			foreach (object interstitialAd in (List<object>)value)
			{
				// If there is some data issue, just skip this element
				if (!(interstitialAd is string))
					continue;
				campaign.interstitialAds.Add((string)interstitialAd);
			}
		}
		
		// Make sure to cast these to the right type
		if (jsonDict.TryGetValue("interstitialInterval", out value))
		{
			if (value is double || value is float || value is long)
				campaign.interstitialInterval = (float)NumberConverter.Convert(value, typeof(float));
		}
		if (jsonDict.TryGetValue("interstitialMaxShows", out value))
		{
			if (value is long || value is int)
				campaign.interstitialMaxShows = (int)NumberConverter.Convert(value, typeof(int));
		}
		if (jsonDict.TryGetValue("truckAdsBeforeInterstitial", out value))
		{
			if (value is long || value is int)
				campaign.truckAdsBeforeInterstitial = (int)NumberConverter.Convert(value, typeof(int));
		}
		if (jsonDict.TryGetValue("interstitialURL", out value) && value is string)
			campaign.interstitialURL = (string)value;
		
		return Validate(campaign) ? campaign : null;
	}
	
	private static bool Validate(TruckAdCampaign campaign)
	{
		// Every campaign needs a valid Id
		if (string.IsNullOrEmpty(campaign.uniqueId))
			return false;
		// If there are no truck ads, there is nothing for us to do
		if (campaign.truckAds == null || campaign.truckAds.Count == 0)
			return false;
		
		// Everything else is just for priority campaigns
		if (campaign.campaignType == CampaignType.Priority)
		{
			if (campaign.truckAds == null || campaign.truckAds.Count == 0)
				return false;
			if (campaign.interstitialAds == null || campaign.interstitialAds.Count == 0)
				return false;
			if (string.IsNullOrEmpty(campaign.interstitialURL))
				return false;
		}
		return true;
	}
	
	/// Methods for PlayerPrefs ///
	
	// Since the same game will pull multiple campaigns, we're gonna separate them in PlayerPrefs by their ids.
	// This method will return the full key for a subkey used in TruckAdCampaign
	private string GetKey(string subKey)
	{
		return "TruckAdCampaign_" + uniqueId + "_" + subKey;
	}
	
	private bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(GetKey(key));
	}
	private int GetInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(GetKey(key), defaultValue);
	}
	private float GetFloat(string key, float defaultValue)
	{
		return PlayerPrefs.GetFloat(GetKey(key), defaultValue);
	}
	private void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(GetKey(key), value);
	}
	private void SetFloat(string key, float value)
	{
		PlayerPrefs.SetFloat(GetKey(key), value);
	}
	
	/// Logic Methods ///
	
	public bool CanShowTruckAds()
	{
		// Always have a failsafe, this campaign can be remotely disabled if there is
		// some really bad bug.
		if (!enabled)
			return false;
		
		if (campaignType == CampaignType.Priority)
		{
			if (!CheckPriorityRestraints())
				return false;
		}
		return true;
	}
	
	// Check the time between interstitials, and some other logic here
	private bool CheckPriorityRestraints()
	{
		// Is it too early to show the next interstitial?
		if (HasKey(LastInterstitialShowKey))
		{
			float currentTime = UtilScript.CurrentUnixTime();
			float lastTime = GetFloat(LastInterstitialShowKey, 0);
			
			if (Mathf.Abs(currentTime - lastTime) < interstitialInterval)
				return false;
		}
		if (HasKey(InterstitialShowCountKey))
		{
			if (interstitialMaxShows > 0)
			{
				// Are all the ads done?
				// NOTE: changed this to just not show
				int showCount = GetInt(InterstitialShowCountKey, 0);
				if(showCount >= interstitialMaxShows)
					return false;
			}
		}
		return true;
	}
	
	// Number of trucks we have seen with ads
	public int UpdateTrucksPassed(int passed)
	{
		if(passed == 0)
		{
			// Just get the current trucks passed
			return GetInt(TrucksPassedKey, 0);
		}
		
		int totalPassed = GetInt(TrucksPassedKey, 0) + passed;
		SetInt(TrucksPassedKey, totalPassed);
		return totalPassed;
	}
	public void ResetTrucksPassed()
	{
		SetInt(TrucksPassedKey, 0);
	}
	
	public bool CanShowInterstitial()
	{
		return campaignType == CampaignType.Priority &&
			GetInt(TrucksPassedKey, 0) >= truckAdsBeforeInterstitial &&
			CanShowTruckAds();
	}
	
	
	// NOTE: This method mutates the data store
	public string GetInterstitialToShow()
	{
		// First, check when the last interstitial that was shown.
		// Technically, this code would have just been fine even if we
		// mutated the data store every time we fetched an interstitial,
		// but its a bit easier to understand like this.
		int lastInterstitialAd = GetInt(LastInterstitialAdKey, 0);
		
		// Always have a failsafe here
		if (lastInterstitialAd < 0 || lastInterstitialAd >= interstitialAds.Count)
		{
			lastInterstitialAd = 0;
		}

		// Increment the count so that the next pick will return a different item
		SetInt(LastInterstitialAdKey, lastInterstitialAd + 1);
		return interstitialAds[lastInterstitialAd];
	}
	
	public Dictionary<string, string> ClickFlurryParams()
	{
		Dictionary<string, string> urlParams = new Dictionary<string, string>();
		
		urlParams["click"] = "true";
		urlParams["trucks"] = GetInt(TrucksPassedKey, 0).ToString();
		urlParams["tag"] = uniqueId;
		
		return urlParams;
	}
	public Dictionary<string,string> DismissFlurryParams()
	{
		Dictionary<string, string> urlParams = new Dictionary<string, string>();
		
		urlParams["click"] = "false";
		urlParams["trucks"] = GetInt(TrucksPassedKey, 0).ToString();
		urlParams["tag"] = uniqueId;
		
		return urlParams;
	}
	
	
	// Call this when the interstitial failed to get cached and we should skip it
	public void ShowedInterstitialAd()
	{
		SetInt(TrucksPassedKey, 0);
		SetInt(InterstitialShowCountKey, GetInt(InterstitialShowCountKey, 0) + 1);
		SetFloat(LastInterstitialShowKey, UtilScript.CurrentUnixTime());
	}
}
