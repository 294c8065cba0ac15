// Stand-in for the Google Mobile Ads plugin's GoogleMobileAds.Api.InterstitialAd and AdRequest (AdFailedToLoadEventArgs
// is in the game's own copy of the plugin in src/). A load request is filled with a blank placeholder ad;
// showing it records the ad unit in Shown and closes it at once, so the next show needs a new load.
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class InterstitialAd
	{
		public static readonly List<string> Shown = new List<string>();
		public readonly string AdUnitId;
		bool loaded;

		public InterstitialAd(string adUnitId) { AdUnitId = adUnitId; }

		public void LoadAd(AdRequest request) { loaded = request != null; }

		public bool IsLoaded() { return loaded; }

		public void Show()
		{
			if (!loaded) return;
			loaded = false;
			Shown.Add(AdUnitId);
			UnityEngine.Debug.Log("Interstitial shown: ad unit " + AdUnitId);
		}
	}
}
