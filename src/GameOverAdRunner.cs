/*
 * Runs game-over ads by trying providers in order. Start collects the GameOverAdProvider
 * components on this object and builds the default order from the GameOverAdOrder setting, and
 * every settings change rebuilds it. RunLoop asks each provider to start and polls its status
 * every frame until it stops running, ending at the first success or dismissal. Callers poll
 * Running or Finished and then read LastResult. GameOverAdDefaults holds default parameters for
 * each native provider class, used by NativeiOSAdProvider.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class GameOverAdDefaults {
    /// <summary>
    /// Keyed by provider class name; BuildProviderSetting applies these first and lets the values
    /// from settings override them.
    /// </summary>
    public static readonly Dictionary<string, object> NativeiOSDefaults = new Dictionary<string, object> {
        {
            "PlayhavenProvider", new Dictionary<string, object> {
                {"app", "YOUR_PLAYHAVEN_APP_TOKEN"},
                {"secret", "YOUR_PLAYHAVEN_SECRET"},
                {"placement", "interstitial"}
            }
        },
        {
            "ChartboostSDK.ChartboostProvider", new Dictionary<string, object> {
                {"appId", "YOUR_CHARTBOOST_APP_ID"},
                {"appSignature", "YOUR_CHARTBOOST_APP_SIGNATURE"}
            }
        },
        {
            "MdotMInterstitialProvider", new Dictionary<string, object> {
                {"appKey", "YOUR_MDOTM_APP_KEY"},
                {"apiKey", "YOUR_MDOTM_API_KEY"},
                {"secretKey", "YOUR_MDOTM_SECRET_KEY"}
            }
        },
        {
            "FlurryProvider", new Dictionary<string, object> {
                {"hook", "INTERSTITIAL"}
            }
        }
    };
}

/// <summary>
/// RunAd returns false when the ad cannot start; GetAdStatus has to leave Running and Playing at
/// some point, or the runner keeps waiting on it.
/// </summary>
public abstract class GameOverAdProvider : MonoBehaviour
{
    public abstract string GetAdTag();
    public abstract bool RunAd();
    public abstract AdStatus GetAdStatus();
}

public class GameOverAdRunner : MonoBehaviour
{
    List<GameOverAdProvider> providers;
    List<GameOverAdProvider> providerOrder;
    List<GameOverAdProvider> tempOrder;

    bool running = false;
    AdStatus lastResult;
    public bool Running { get { return running; } }
    public bool Finished { get { return !running; } }
    public AdStatus LastResult { get { return lastResult; } }

    void Start()
    {
        var list = GetComponents<GameOverAdProvider>();
        providers = new List<GameOverAdProvider>();
        foreach (var provider in list)
        {
            providers.Add(provider);
        }

        // Removing before adding keeps UpdateOrder registered at most once.
        FetchSettings.SettingsChangedEvent -= UpdateOrder;
        FetchSettings.SettingsChangedEvent += UpdateOrder;
        UpdateOrder();
    }

    void OnDestroy()
    {
        FetchSettings.SettingsChangedEvent -= UpdateOrder;
    }

    void UpdateOrder()
    {
        var sets = FetchSettings.GetInstance;
        List<string> stringOrder = sets.GetListSetting<string>(new List<string>(), "GameOverAdOrder");
        providerOrder = BuildOrder(stringOrder);
    }

    /// <summary>
    /// Tags with no matching provider are skipped, and a tag listed twice puts the same provider in
    /// twice. Example: ["Messaging","X"] with only a Messaging provider gives a one-entry order.
    /// </summary>
    List<GameOverAdProvider> BuildOrder(List<string> stringOrder)
    {
        var newOrder = new List<GameOverAdProvider>();
        foreach (var name in stringOrder)
        {
            var found = providers.Find((provider) => { return provider.GetAdTag() == name; });
            if (found != null)
            {
                newOrder.Add(found);
            }
        }
        return newOrder;
    }

    public void Run()
    {
        // Stopping by name works because the loop is started by name; a run in progress is
        // abandoned.
        StopCoroutine("RunLoop");
        tempOrder = null;
        StartCoroutine("RunLoop");
    }

    public void Run(List<string> order)
    {
        StopCoroutine("RunLoop");
        tempOrder = BuildOrder(order);
        StartCoroutine("RunLoop");
    }

    IEnumerator RunLoop()
    {
        lastResult = AdStatus.Running;
        running = true;
        // With an empty order the loop ends within the Run call and LastResult becomes Failed.
        var theOrder = tempOrder != null ? tempOrder : providerOrder;
        foreach (var provider in theOrder)
        {
            if (!provider.RunAd())
            {
                continue;
            }
            var status = provider.GetAdStatus();
            while(status == AdStatus.Running || status == AdStatus.Playing)
            {
                yield return null;
                status = provider.GetAdStatus();
            }

            // A dismissed ad counts as a success; any other final status moves on to the next
            // provider.
            if(status == AdStatus.Success || status == AdStatus.Dismissed)
            {
                lastResult = AdStatus.Success;
                break;
            }
        }

        if(lastResult == AdStatus.Running)
        {
            //no successful ads
            lastResult = AdStatus.Failed;
        }
        running = false;
    }
}
