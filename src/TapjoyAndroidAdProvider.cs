/*
 * Game-over ad provider that runs on the Google platform. It creates a listener child object, then
 * runs a coroutine that fetches a Tapjoy featured app ad, waits for the reply, shows the ad, and
 * reports the outcome through GetAdStatus.
 */
using System.Collections;
using UnityEngine;

public class TapjoyAndroidAdProvider : GameOverAdProvider
{
    /// <summary>
    /// Seconds of real time to wait for a reply. realtimeSinceStartup keeps counting even while the
    /// time scale is zero.
    /// </summary>
    private const float TIMEOUT = 100f;
    private TapjoyAndroidAdListener adListener;
    private bool? hasAd;
    private AdStatus adStatus = AdStatus.Failed;

    public override string GetAdTag()
    {
        return "TapjoyAndroid";
    }

    public override bool RunAd()
    {
        this.adStatus = AdStatus.Failed;
        if (GameConstants.app_platform == "Google")
        {
            this.StartAdRequest();
            return true;
        }
        return false;
    }

    public override AdStatus GetAdStatus()
    {
        return this.adStatus;
    }

    private void StartAdRequest()
    {
        if (this.adListener == null)
        {
            GameObject listenerObject = new GameObject();
            listenerObject.transform.parent = base.gameObject.transform;
            this.adListener = listenerObject.AddComponent<TapjoyAndroidAdListener>();
        }
        // Stopping the coroutine by name first keeps only one wait running, so a repeated RunAd
        // restarts the request.
        base.StopCoroutine("WaitOnAds");
        this.adStatus = AdStatus.Running;
        base.StartCoroutine("WaitOnAds");
    }

    private IEnumerator WaitOnAds()
    {
        yield return null;
        // Fetches when no reply is held or when the held reply was no ad. A held reply that
        // reports an ad is shown directly.
        if (!this.adListener.ReceivedResponse || (this.adListener.ReceivedResponse && !this.adListener.HasAd))
        {
            this.adListener.FetchAd();
            float startTime = Time.realtimeSinceStartup;
            while ((Time.realtimeSinceStartup - startTime) < TIMEOUT)
            {
                if (this.adListener.ReceivedResponse)
                {
                    break;
                }
                yield return null;
            }
            // After a timeout, or after a reply of no ad, the status becomes Failed.
            if (this.adListener.ReceivedResponse && this.adListener.HasAd)
            {
                // Success when ShowAd shows the ad, otherwise Expired.
                this.adStatus = this.adListener.ShowAd() ? AdStatus.Success : AdStatus.Expired;
            }
            else
            {
                this.adStatus = AdStatus.Failed;
            }
        }
        else
        {
            this.adStatus = this.adListener.ShowAd() ? AdStatus.Success : AdStatus.Expired;
        }
    }
}
