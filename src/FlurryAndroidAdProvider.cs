/*
 * Game-over ad provider that runs only on the Google platform. It fetches an offer for a fixed
 * hook, shows it in a dialog with a reward amount taken from settings, and reports progress
 * through GetAdStatus.
 */
using UnityEngine;

public class FlurryAndroidAdProvider : GameOverAdProvider
{
    private const string Intent = "com.brinerex.Streaker.BrinerexAppCircle";
    private const string HookName = "INTERSTITIAL";
    public FlurryAndroidDialog dialog;
    private AdStatus adStatus = AdStatus.Failed;

    public static void SetupAppCircle()
    {
        FlurryAndroid.enableAppCircle(Intent);
    }

    public override string GetAdTag()
    {
        return "FlurryAndroid";
    }

    public override bool RunAd()
    {
        // Each run starts as Failed, so every early return leaves that status.
        this.adStatus = AdStatus.Failed;
        if (GameConstants.app_platform != "Google")
        {
            return false;
        }
        FlurryOffer offer = FlurryAndroid.getOffer(HookName);
        if (offer != null)
        {
            // An amount of zero or less shows no reward text and adds no currency cookie.
            int incentivizedAmount = FetchSettings.GetInstance.GetSetting<int>(5, new string[] { "AndroidAds", "FlurryIncentivizedAmount" });
            this.dialog.ShowOffer(offer, incentivizedAmount, delegate(bool success) {
                // Any dismissal, whether accepted or declined, sets Success. Only acceptance
                // resets the user cookies, attaches a positive currency amount and accepts the
                // offer.
                this.adStatus = AdStatus.Success;
                if (success)
                {
                    FlurryAndroid.clearUserCookies();
                    if (incentivizedAmount > 0)
                    {
                        FlurryAndroid.addUserCookie("currency", incentivizedAmount.ToString());
                    }
                    FlurryAndroid.acceptOffer(offer.id);
                }
            });
            // Set after ShowOffer returns, so the status stays Running until a dialog button is
            // clicked.
            this.adStatus = AdStatus.Running;
            return true;
        }
        return false;
    }

    public override AdStatus GetAdStatus()
    {
        return this.adStatus;
    }
}
