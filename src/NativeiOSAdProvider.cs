/*
 * Builds the configuration of the iOSAdLib InterstitialManager from the iOSNativeAds settings.
 * GetProviders reads the providers dictionary and the order list, and BuildProviderSetting merges
 * GameOverAdDefaults into each entry. RefreshProvidersInternal waits for the manager to be idle,
 * then either reinitialises it or updates parameters and order in place. currentProviders
 * remembers the last applied list so the next refresh can pick its path. DisableAllBut and
 * EnableAllBut switch the enabled parameter across the manager's providers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using iOSAdLib;

public class NativeiOSAdProvider : GameOverAdProvider
{
    AdStatus currentStatus;
    List<InterstitialManager.ProviderSettings> currentProviders;

    void Start()
    {

    }

    void OnDestroy()
    {

    }

    void InterstitialManagerFinished(bool success)
    {
        currentStatus = success ? AdStatus.Success : AdStatus.Failed;
    }
    
    public override string GetAdTag()
    {
        return "NativeAds";
    }

    public override AdStatus GetAdStatus()
    {
        return AdStatus.Failed;
    }

    public override bool RunAd()
    {
        return false;
    }

    public void DisableAllBut(List<string> names)
    {
        // Every provider is switched first and the named ones are flipped after; in the reverse
        // order the blanket call would undo the named ones.
        InterstitialManager.Instance.SetParameterForAll("enabled", false);
        foreach (var name in names)
        {
            InterstitialManager.Instance.SetProviderParameter(name, "enabled", true);
        }
    }

    public void EnableAllBut(List<string> names)
    {
        InterstitialManager.Instance.SetParameterForAll("enabled", true);
        foreach (var name in names)
        {
            InterstitialManager.Instance.SetProviderParameter(name, "enabled", false);
        }
    }

    void RefreshProviders()
    {
        // Restarting by name drops a refresh that is still waiting, so only the latest request is
        // applied.
        StopCoroutine("RefreshProvidersInternal");
        StartCoroutine("RefreshProvidersInternal");
    }

    IEnumerator RefreshProvidersInternal()
    {
        // Frames are skipped before and after the wait, so the refresh happens after the
        // requesting frame and a frame after the manager stops running.
        yield return null;
        while (InterstitialManager.Instance.IsRunning)
        {
            yield return null;
        }
        yield return null;
        var newProviders = GetProviders();

        // Reinitialises only when the provider set changes; otherwise parameters are pushed one by
        // one and the order is replaced.
        bool fullRefresh = RequiresFullRefresh(newProviders);
        if (fullRefresh)
        {
            InterstitialManager.Instance.Initialize(newProviders);
        }
        else
        {
            var manager = InterstitialManager.Instance;
            foreach (var settings in newProviders)
            {
                var param = settings.Parameters;
                foreach (var kvp in param)
                {
                    manager.SetProviderParameter(settings.Name, kvp.Key, kvp.Value);
                }
            }
            var order = new List<string>(newProviders.Count);
            foreach (var item in newProviders)
            {
                order.Add(item.Name);
            }
            manager.SetOrder(order);
        }
        currentProviders = newProviders;
    }

    /// <summary>
    /// Example: current [A, B] and new [B, A] have the same count and every name is known, so there
    /// is no full refresh and the order becomes B, A. New [A, C] contains C, so it needs a full
    /// refresh.
    /// </summary>
    bool RequiresFullRefresh(List<InterstitialManager.ProviderSettings> newProviders)
    {
        if (currentProviders == null || currentProviders.Count != newProviders.Count)
        {
            return true;
        }

        List<string> names = new List<string>();
        foreach (var item in this.currentProviders)
        {
            names.Add(item.Name);
        }
        foreach (var item in newProviders)
        {
            if (!names.Contains(item.Name))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only providers named in order are kept, in that order. Entries whose value is not a
    /// dictionary or lacks a string class are dropped, and a name in order with no entry is
    /// skipped.
    /// </summary>
    List<InterstitialManager.ProviderSettings> GetProviders()
    {
        var settings = FetchSettings.GetInstance;
        List<string> order = settings.GetListSetting<string>(new List<string>(), "iOSNativeAds", "order");
        Dictionary<string, object> valueDict = settings.GetSetting<Dictionary<string, object>>(new Dictionary<string, object>(), "iOSNativeAds", "providers");
        Dictionary<string, InterstitialManager.ProviderSettings> toOrder = new Dictionary<string, InterstitialManager.ProviderSettings>();
        foreach (var kvp in valueDict)
        {
            UtilScript.Log(kvp.Key);
            if (kvp.Value is Dictionary<string, object>)
            {
                var provider = BuildProviderSetting((Dictionary<string, object>)kvp.Value);
                if (provider != null)
                {
                    provider.Name = kvp.Key;
                    toOrder[kvp.Key] = provider;
                }
            }
        }

        List<InterstitialManager.ProviderSettings> ret = new List<InterstitialManager.ProviderSettings>();
        foreach (var name in order)
        {
            UtilScript.Log(name);
            InterstitialManager.ProviderSettings prov = null;
            if (toOrder.TryGetValue(name, out prov))
            {
                ret.Add(prov);
            }
        }
        return ret;
    }

    /// <summary>
    /// Example: entry {"class":"C","k":2} with defaults for C of {"k":1,"j":0} gives k = 2, j = 0
    /// and class = C, since every entry key, class included, is set after the defaults.
    /// </summary>
    InterstitialManager.ProviderSettings BuildProviderSetting(Dictionary<string, object> dict)
    {
        object className = null;
        if (!dict.TryGetValue("class", out className) || className == null || !(className is string))
        {
            return null;
        }
        var pro = new InterstitialManager.ProviderSettings((string)className);
        object defaults = null;
        if (GameOverAdDefaults.NativeiOSDefaults.TryGetValue((string)className, out defaults) && defaults is Dictionary<string, object>)
        {
            var defDic = (Dictionary<string, object>)defaults;
            foreach (var kvp in defDic)
            {
                pro.SetParameter(kvp.Key, kvp.Value);
            }
        }
        foreach (var kvp in dict)
        {
            pro.SetParameter(kvp.Key, kvp.Value);
        }
        return pro;
    }
}
