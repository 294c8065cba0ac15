/*
 * Configures the analytics SDK and keeps one persistent instance that bridges the SDK's callbacks
 * to the game. Awake writes the SDK settings, keeps the first instance and sets the A/B tag. Start
 * subscribes to the SDK callbacks and then starts the binding. The static report methods forward
 * purchases to analytics only after an instance has woken. The callbacks fetch messages after
 * launch, signal A/B tag changes, set local notifications once from push-token availability, and
 * credit restored currency before showing a dialog once the HUD exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FLU;

public class FLIPHandler : MonoBehaviour
{
  private const string TRIED_RESTORING_PURCHASES = "FLIPHandlerTriedRestoring";
  private const string REGISTERED_LAUNCH_KEY = "FLIPHandlerRegisteredLaunch";

  /// <summary>
  /// Shared flag: once it is set, by a user toggle or by the first token callback,
  /// TokenAvailableChange no longer touches local notifications.
  /// </summary>
  private const string LOCAL_NOTIFICATIONS_SET_KEY = "FLIPHandlerSetLocalNotifications";

  /// <summary>
  /// Writes the flag only if it is absent, so repeated calls change nothing.
  /// </summary>
  static public void SetUserToggledLocalNotifications()
  {
    if (!KeychainPrefs.HasKey(LOCAL_NOTIFICATIONS_SET_KEY))
    {
      KeychainPrefs.SetInt(LOCAL_NOTIFICATIONS_SET_KEY, 1);
    }
  }

  #region FLIPHandler public members

  /// <summary>
  /// Silently dropped until a FLIPHandler has run Awake.
  /// </summary>
  static public void ReportVirtualItemPurchase(string itemName, FLIPCurrencyValues price)
  {
    if (s_Instance == null)
    {
      return;
    }

    FLIPAnalyticsBinding.ItemPurchased();
    FLIPAnalyticsBinding.ReportVirtualPurchase(itemName, price);
  }

  static public void ReportIOSInappPurchase(string productIdentifier, string base64Receipt, FLIPCurrencyValues currencyValues)
  {
    if (s_Instance == null)
    {
      return;
    }

    if (currencyValues == null)
    {
      currencyValues = new FLIPCurrencyValues();
    }
  }

  static public void ReportAmazonInappPurchase(string productIdentifier, string base64Receipt, FLIPCurrencyValues currencyValues, string user, string productValue, bool isSandboxed)
  {
    if (s_Instance == null)
    {
      return;
    }

    // A null value is replaced with an empty one, so the analytics call receives an object.
    if (currencyValues == null)
    {
      currencyValues = new FLIPCurrencyValues();
    }

    // This is a substring match on the platform string, unlike the exact comparison in
    // ReportGoogleInappPurchase.
    if (GameConstants.app_platform.Contains("Amazon"))
    {
      FLIPAnalyticsBinding.ReportAmazonPurchase(currencyValues, productIdentifier, productValue, base64Receipt, user, isSandboxed);
    }
  }

  static public void ReportGoogleInappPurchase(string productIdentifier, string signedData, string signature, FLIPCurrencyValues currencyValues, string productValue, bool isSandboxed)
  {
    if (s_Instance == null)
    {
      return;
    }

    if (currencyValues == null)
    {
      currencyValues = new FLIPCurrencyValues();
    }

    if ("Google" == GameConstants.app_platform)
    {
      FLIPAnalyticsBinding.ReportGooglePurchase(currencyValues, productIdentifier, productValue, signedData, signature, isSandboxed);
    }
  }
  #endregion // FLIPHandler public members

  #region FLIPHandler private members
  static FLIPHandler s_Instance = null;

  /// <summary>
  /// The settings are written before the duplicate check, so a copy that is about to be destroyed
  /// writes them again.
  /// </summary>
  private void Awake()
  {
    // the configuration is set up in code in this gameobject
    FLIPAppSettings.Instance.AccountName = "FLIP_ANALYTICS";
    FLIPAppSettings.Instance.AccessGroup = "TEAM_ID_PLACEHOLDER.com.brinerex.Streaker";
    FLIPAppSettings.Instance.CurrencyCount = 2;
    FLIPAppSettings.Instance.HandlesAppActionReporting = false;
    FLIPAppSettings.Instance.AppID = GameConstants.appId;
    FLIPAppSettings.Instance.BuildPlatform = GameConstants.app_platform;
    FLIPAppSettings.Instance.TestMessages = true;
    
    if (s_Instance != null)
    {
      Destroy(this.gameObject);
      return;
    }

    s_Instance = this; 
    DontDestroyOnLoad(this.gameObject);

    // Runs only on the instance that is kept.
    CheckABTag();
  }
  
  private void Start()
  {
    FLIPCallbacks.ABTagUpdated += ABTagUpdated;
    FLIPCallbacks.LaunchServiceFinished += LaunchServiceFinished;
    FLIPCallbacks.TokenAvailableChange += TokenAvailableChange;
    FLIPCallbacks.RestorePurchases += PurchasesRestored;

    // Subscribing first means callbacks raised once the binding starts reach these handlers.
    FLIPUnityBinding.Start();
  }

  private void OnDestroy()
  {
    FLIPCallbacks.ABTagUpdated -= ABTagUpdated;
    FLIPCallbacks.RestorePurchases -= PurchasesRestored;
    FLIPCallbacks.LaunchServiceFinished -= LaunchServiceFinished;
    FLIPCallbacks.TokenAvailableChange -= TokenAvailableChange;
  }

  /// <summary>
  /// Pausing counts an exit. Resuming counts a launch and reports stats, creating a new
  /// LaunchService GameObject on each resume.
  /// </summary>
  private void OnApplicationPause(bool paused)
  {
    if (paused) Stats.CountExit();
    else { Stats.CountLaunch(); Stats.Report(new GameObject("LaunchService"), null); }
  }

  /// <summary>
  /// A matching platform app id forces the tag to "trainer". When IS_TRAINER() then holds, all
  /// keychain preferences are wiped on every Awake; otherwise the SDK's tag is taken only while in
  /// an A/B test.
  /// </summary>
  private void CheckABTag()
  {
    string platformAppId = FLU.Platform.getAppID();
    if (platformAppId == "com.brinerex.StreakerTrainer")
    {
      GameConstants.AB_TAG = "trainer";
    }

    if (GameConstants.IS_TRAINER())
    {
      KeychainPrefs.DeleteAll();
    }
    else if (FLIPUnityBinding.InABTest())
    {
      GameConstants.AB_TAG = FLIPUnityBinding.GetABTag();
    }
  }
  
  /// <summary>
  /// An empty tag counts as "default", so an empty update while AB_TAG is "default" and isNew is
  /// false fires nothing. This method never changes AB_TAG itself.
  /// </summary>
  private void ABTagUpdated(bool isNew, string tag)
  {
    if (string.IsNullOrEmpty(tag))
    {
      tag = "default";
    }

    // notify the game that it needs to submit a new tag
    if (isNew || GameConstants.AB_TAG != tag)
    {
      NativeEventDispatcher.FireNewABTag();
    }
  }

  /// <summary>
  /// The message fetch runs whether or not the launch call succeeded.
  /// </summary>
  private void LaunchServiceFinished(bool success)
  {
    FLIPUnityBinding.FetchMessage();
  }

  private void PurchasesRestored(bool success, FLIPCurrencyValues currencyValues)
  {
    if (!success)
    {
      return;
    }

    // Only a positive coin or bucks amount starts the display; 0 bucks and 50 coins still does.
    if (currencyValues.AmountAtIndex((int)InventoryManager.CurrencyType.Bucks) > 0 ||
        currencyValues.AmountAtIndex((int)InventoryManager.CurrencyType.Coins) > 0)
    {
      StartCoroutine(PurchasesRestoredDisplay(currencyValues));
    }
  }

  private void TokenAvailableChange(bool available)
  {
    // The flag is written before the coroutine starts, so only the first callback applies its
    // availability.
    if (!KeychainPrefs.HasKey(LOCAL_NOTIFICATIONS_SET_KEY))
    {
      KeychainPrefs.SetInt(LOCAL_NOTIFICATIONS_SET_KEY, 1);
      StartCoroutine(SetLocalNotificationsEnabledDelayed(available));
    }
  }

  private IEnumerator SetLocalNotificationsEnabledDelayed(bool available)
  {
    // Polls once per frame with no timeout.
    while (LocalNotificationsManager.Instance == null)
    {
      yield return null; // wait for the LocalNotificationsManager to be instantiated
    }

    LocalNotificationsManager.Instance.SetLocalNotificationsEnabled(available);
  }

  /// <summary>
  /// Currency is credited as soon as the inventory exists, before the wait for the HUD dialog. The
  /// casts rely on CurrencyType values matching the same-named ComsumableType members.
  /// </summary>
  private IEnumerator PurchasesRestoredDisplay(FLIPCurrencyValues currencyValues)
  {
    while(InventoryManager.instance == null)
    {
      yield return null;
    }

    int coins = currencyValues.AmountAtIndex((int)InventoryManager.CurrencyType.Coins);
    InventoryManager.instance.AddItemCount((InventoryManager.ComsumableType)InventoryManager.CurrencyType.Coins, coins, InventoryManager.TransactionType.IAP);
    
    int bucks = currencyValues.AmountAtIndex((int)InventoryManager.CurrencyType.Bucks);
    InventoryManager.instance.AddItemCount((InventoryManager.ComsumableType)InventoryManager.CurrencyType.Bucks, bucks, InventoryManager.TransactionType.IAP);

    while (InventoryManager.instance == null ||
          GameHud.GetInstance == null ||
          GameHud.GetInstance.dialog == null)
    {
      yield return null; // Wait until the GameHud has been instantiated
    }

    // With 5 bucks and 20 coins this builds "5 [ and 20 >". A zero amount is left out of the text,
    // although it was still passed to AddItemCount.
    List<string> restoredCurrencyStrings = new List<string>();
    if (bucks > 0)
    {
      restoredCurrencyStrings.Add(bucks.ToString() + " [");
    }
    if (coins > 0)
    {
      restoredCurrencyStrings.Add(coins.ToString() + " >");
    }
    string restoredCurrencyStr = string.Join(" and ", restoredCurrencyStrings.ToArray());
    // The button callback is empty, so closing the dialog has no further effect.
    GameHud.GetInstance.dialog.ShowOk("Purchases Restored", "Your previous purchases of " + restoredCurrencyStr + "  have been restored.", "OK", () =>
    {
      // ignore dialog button clicked
    });
  }
  #endregion // FLIPHandler private members
}
