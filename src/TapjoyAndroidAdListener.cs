/*
 * Asks the Tapjoy Android plugin for a featured app ad and keeps the reply in a nullable flag:
 * null while waiting, then true or false. A Java observer is built once and tied to this object,
 * and its result arrives in Response. ShowAd shows a ready ad, starts the next fetch and clears
 * the flag.
 */
using System;
using UnityEngine;

public class TapjoyAndroidAdListener : MonoBehaviour
{
    private AndroidJavaObject javaObject;
    private bool? adResult;

    /// <summary>
    /// Starts as a no-op, so it can be invoked without a null check.
    /// </summary>
    public Action<bool> RequestFinished = a => {};

    public void FetchAd()
    {
        this.adResult = null;
        AndroidJavaObject tapjoyConnect = this.GetTapjoyConnect();
        if (tapjoyConnect != null)
        {
            tapjoyConnect.Call("getFeaturedApp", new object[] { this.GetJavaObject() });
        }
        else
        {
            // Without a connection instance the request fails at once and is recorded as no ad,
            // without invoking RequestFinished.
            this.adResult = false;
        }
    }

    private AndroidJavaObject GetJavaObject()
    {
        if (this.javaObject == null)
        {
            // Renames the object to match the name handed to the Java observer together with the
            // method name Response.
            base.gameObject.name = "TapjoyAndroidAdListener";
            this.javaObject = new AndroidJavaObject("com.brinerex.unityplugin.TapjoyFeaturedAppObserver", new object[] { base.gameObject.name, "Response" });
        }
        return this.javaObject;
    }

    private AndroidJavaObject GetTapjoyConnect()
    {
        AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.tapjoy.TapjoyConnect");
        return androidJavaClass.CallStatic<AndroidJavaObject>("getTapjoyConnectInstance", new object[0]);
    }

    private void Response(string result)
    {
        Debug.Log("Response: " + result);
        // Only the exact string "true" counts as an ad. Any other reply is stored as false.
        bool hasAd = result == "true";
        this.adResult = hasAd;
        this.RequestFinished(hasAd);
    }

    public bool ReceivedResponse
    {
        get
        {
            return this.adResult.HasValue;
        }
    }

    public bool HasAd
    {
        get
        {
            // Reads false both while waiting and when no ad was found.
            return this.adResult.GetValueOrDefault();
        }
    }

    public bool ShowAd()
    {
        bool shown = false;
        if (this.adResult.HasValue && this.adResult.Value)
        {
            this.GetTapjoyConnect().Call("showFeaturedAppFullScreenAd", new object[0]);
            shown = true;
            this.FetchAd();
        }
        // Cleared even after the next fetch starts, so an immediate false from FetchAd is
        // discarded and ReceivedResponse stays false until a reply arrives.
        this.adResult = null;
        return shown;
    }
}
