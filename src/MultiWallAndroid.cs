/*
 * Android offerwall provider that drives a Java currency plugin through JNI. Initialize builds the
 * plugin's currency manager with the current activity, the callback object and method names, and
 * the network keys. ShowOfferwall builds a wall manager with a provider order read from remote
 * settings. CheckForNewCurrency starts balance polling, and the plugin reports back through
 * BalanceCallback, which consumes the balance and credits Bucks to the manager.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiWallAndroid : OfferwallProvider {
  private const string GAMEOBJECT_NAME = "MultiWallAndroid";
  private const string GAMEOBJECT_METHOD = "BalanceCallback";

  private const string SPONSORPAY_SECRET = "YOUR_SPONSORPAY_SECRET";

  private const string AARKI_APP = "YOUR_AARKI_APP_ID";
  private const string AARKI_SECRET = "YOUR_AARKI_SECRET";

  private const string TAPJOY_APP = "YOUR_TAPJOY_APP_ID";
  private const string TAPJOY_SECRET = "YOUR_TAPJOY_SECRET";

  /// <summary>
  /// Names accepted from the remote order setting; GetOrder drops anything else.
  /// </summary>
  private static readonly HashSet<string> ValidOfferwallNames = new HashSet<string> {
    "sponsorpay",
    "tapjoy",
    "aarki",
    "flurry",
  };

  /// <summary>
  /// Order used when the remote setting gives no list of its own.
  /// </summary>
  private static readonly List<string> DefaultOrder = new List<string> {
    "flurry",
    "tapjoy",
    "sponsorpay",
    "aarki",
  };

  private AndroidJavaClass unityPlayerClass;
  private AndroidJavaObject activity;
  private AndroidJavaObject currencyManager;

  public override bool SupportsPlatform(RuntimePlatform platform) {
    if (GameConstants.app_platform == "Google") return true;
    return false;
  }
  
  public override void Initialize() {
    unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

    // The object and method names are passed so the plugin has a target for BalanceCallback on
    // this component.
    currencyManager = new AndroidJavaObject("com.brinerex.currency.CurrencyManager",
      // context
      activity,
      // gameobject name, gameobject method
      GAMEOBJECT_NAME, GAMEOBJECT_METHOD,
      true, true, true, true,
      // sponsorpay secret
      SPONSORPAY_SECRET,
      // flurry key
      GameConstants.FLURRY_ANDROID_KEY(),
      // Aarki app and secret
      AARKI_APP, AARKI_SECRET,
      // Tapjoy app and secret
      TAPJOY_APP, TAPJOY_SECRET);
  }

  public override bool HasOffers() {
    return GetOrder().Count > 0;
  }

  public override void ShowOfferwall() {
    FetchSettings fetchSettings = FetchSettings.GetInstance;
    string providerOrder = string.Join(",", GetOrder().ToArray());
    string udid = AndroidUtils.GetUDID();

    // Default Flurry reward amounts come from settings, 5 and 10 when unset, and are passed as
    // strings.
    string flurryDefaultFree = fetchSettings.GetSetting<int>(5, "AndroidAds", "FlurryOfferRewardFree").ToString();
    string flurryDefaultPaid = fetchSettings.GetSetting<int>(10, "AndroidAds", "FlurryOfferRewardPaid").ToString();

    var wallManager = new AndroidJavaObject("com.brinerex.unityplugin.multiwall.WallManager",
      // provider order, UDID, context
      providerOrder, udid, activity,
      // free, paid default amounts, currency name
      flurryDefaultFree, flurryDefaultPaid, "Bucks",
      // flurry key, aarki app, tapjoy app
      GameConstants.FLURRY_ANDROID_KEY(), AARKI_APP, TAPJOY_APP);
  }

  public override void CheckForNewCurrency() {
    UnityEngine.Debug.Log("CHECKING FOR CURRENCY");
    currencyManager.Call("startCheckingForBalanceUpdate");
  }

  public void BalanceCallback() {
    float amount = currencyManager.Call<float>("requestCurrentBalance");
    bool didConsume = currencyManager.Call<bool>("consumeCurrency", amount);
    if (didConsume) {
      // The consumed balance is rounded to whole Bucks, so 4.6 becomes 5; nothing is credited if
      // consumption fails.
      int iAmount = Mathf.RoundToInt(amount);
      offerwallManager.GotCurrency(InventoryManager.ComsumableType.Bucks, iAmount);
    }
  }

  /// <summary>
  /// For example, a setting of tapjoy, foo, flurry yields tapjoy, flurry; a list of only unknown
  /// names also ends up empty, so HasOffers becomes false.
  /// </summary>
  private List<string> GetOrder() {
    FetchSettings fetchSettings = FetchSettings.GetInstance;
    List<string> order = fetchSettings.GetListSetting<string>(DefaultOrder, "AndroidAds", "OfferwallOrder");
    if (order.Count == 0) return order; // empty means race condition, bad date, not in list, whatever... better safe than sorry
    else return order.FindAll(x => ValidOfferwallNames.Contains(x));
  }
}
