/*
 * Routes text commands from incoming messages and reward callbacks to game actions through one
 * lookup table. A message arrives as "key" or "key:value". MessageAction splits it, reports an
 * outcome for most keys before dispatching, and calls the matching handler with the value or null.
 * Reward callbacks reuse the same table with the quantity as the value. The product-purchase
 * callback and the in-app handlers start purchases and report results from their completion
 * callbacks. One instance survives scene loads; its subscriptions are made in Start and removed in
 * OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using FLU;

// note: FLIPAppActionHandler is the central location for all custom actions.
//
// style guide:
//   - method names should be prefixed with "Handle"
//   - arguments, if any, should be of type string.

public class FLIPAppActionHandler : MonoBehaviour
{
  /// <summary>
  /// Every handler receives the text after the first colon, or null when the message had none, and
  /// must cope with null itself.
  /// </summary>
  private delegate void HandleActionDelegate(string val);

  /// <summary>
  /// Maps action keys to handlers; keys are case-sensitive and the table is filled in Start, so
  /// dispatch depends on Start having run.
  /// </summary>
  private Dictionary<string, HandleActionDelegate> handlers;

  /**
   * Any handler that should NOT automatically report success of the message
   * action should be added to this list.
   */
  static private List<string> handlersThatReportActionResult = new List<string> { "inapp", "bundle" };

  #region FLIPAppActionHandler private members
  /// <summary>
  /// The first instance to wake; later copies destroy themselves in Awake.
  /// </summary>
  static FLIPAppActionHandler s_Instance = null;
  
  private void Awake()
  {
    if (s_Instance != null)
    {
      Destroy(gameObject);
      return;
    }

    DontDestroyOnLoad(gameObject);
    s_Instance = this;
  }
  
  private void Start()
  {
    FLIPCallbacks.MessageAction += MessageAction;
    PHManager.RewardHandler += HandlePHReward;
    PHManager.VGPHandler += HandlePHVGP;

    handlers = new Dictionary<string, HandleActionDelegate>();
    handlers["spins"] = HandleSpins;
    handlers["gems"] = HandleGems;
    handlers["bucks"] = HandleBucks;
    handlers["resurrects"] = HandleResurrects;
    handlers["mount"] = HandleMount;
    handlers["inapp"] = HandleInapp;
    handlers["inapp_notrack"] = HandleInappNotrack;
    handlers["store"] = HandleStore;
    handlers["clear"] = HandleClear;
    handlers["bundle"] = HandleInappBundle;
    handlers["bundle_notrack"] = HandleInappBundleNotrack;
    handlers["tapjoy"] = HandleTapjoy;
    handlers["adcolony"] = HandleAdColony;
    handlers["facebook"] = HandleFBConnect;
    handlers["female"] = HandleFemale;
  }
  
  /// <summary>
  /// Removing a delegate that was never added does nothing, so a copy destroyed in Awake can run
  /// this too.
  /// </summary>
  private void OnDestroy()
  {
    FLIPCallbacks.MessageAction -= MessageAction;
    PHManager.RewardHandler -= HandlePHReward;
    PHManager.VGPHandler -= HandlePHVGP;
  }

  /// <summary>
  /// Only the first colon splits: "mount:name,3" gives key "mount" and value "name,3", and the
  /// value may itself contain colons. "store" and "spins:" both leave the value null.
  /// </summary>
  private void MessageAction(string action)
  {
    if (string.IsNullOrEmpty(action))
    {
      return;
    }

    string actionKey = null;
    string actionVal = null;
    int sepIndex = action.IndexOf(':');
    
    if (sepIndex < 0)
    {
      actionKey = action;
    }
    else
    {
      actionKey = action.Substring(0, sepIndex);
      if (sepIndex < action.Length - 1)
      {
        actionVal = action.Substring(sepIndex + 1);
      }
    }

    // default to reporting the message action's success, unless the message processing is deferred for a later time
    // (meaning the message will send the result when it is done with any required processing).
    if (!handlersThatReportActionResult.Contains(actionKey))
    {
      // For keys outside the deferred list the outcome is sent before the handler runs and only
      // says whether the key is known, so "spins:abc" still reports true although nothing is
      // added.
      FLIPUnityBinding.ReportMessageActionOutcome(handlers.ContainsKey(actionKey));
    }

    HandleActionDelegate handler = null;
    // An unknown key stops here, after a false outcome was reported above.
    if (handlers.TryGetValue(actionKey, out handler))
    {
      handler(actionVal);
    }
  }

  /// <summary>
  /// Reward names are looked up as action keys, so a reward "gems" with quantity 10 runs
  /// HandleGems("10"). Unknown names are ignored, and no outcome is reported on this path.
  /// </summary>
  private void HandlePHReward(string name, int quantity)
  {
    HandleActionDelegate handler = null;
    if (handlers.TryGetValue(name, out handler))
    {
      handler(quantity.ToString());
    }
  }

  /// <summary>
  /// Reports one result per call: SUCCESS after the item is granted, CANCELLED from the failure
  /// callback, or UNLOCK at once when the identifier matches no product.
  /// </summary>
  private void HandlePHVGP(string productIdentifier)
  {
    StoreItem vgp = StoreManager.instance.GetInAppProduct(productIdentifier);

    if (vgp != null)
    {
      InAppPurchaseManager.instance.StartPurchase(vgp, () => {
        StoreManager.instance.purchaseItem(vgp, InventoryManager.PurchaseType.RealCash);
        PHManager.GetInstance.ReportVGPResult(PHManager.VGPResult.SUCCESS);
      }, () => {
        PHManager.GetInstance.ReportVGPResult(PHManager.VGPResult.CANCELLED);
      }, "Play Haven VGP");
    }
    else
    {
      PHManager.GetInstance.ReportVGPResult(PHManager.VGPResult.UNLOCK);
    }
  }

  /// <summary>
  /// A missing or non-numeric value adds nothing, but the HUD badges are still refreshed when a HUD
  /// instance exists.
  /// </summary>
  private void HandleSpins(string val)
  {
    int numSpins = 0;
    if (int.TryParse(val, out numSpins))
    {
      InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Spins, numSpins, InventoryManager.TransactionType.Earned);
    }

    if (GameHud.GetInstance)
    {
      GameHud.GetInstance.UpdateBadgeCounts();
    }
  }

  /// <summary>
  /// Gems are credited to the Coins consumable.
  /// </summary>
  private void HandleGems(string val)
  {
    int numGems = 0;
    if (int.TryParse(val, out numGems))
    {
      InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Coins, numGems, InventoryManager.TransactionType.Earned);
    }

    if (GameHud.GetInstance)
    {
      GameHud.GetInstance.UpdateBadgeCounts();
    }
  }

  private void HandleBucks(string val)
  {
    int numBucks = 0;
    if (int.TryParse(val, out numBucks))
    {
      InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Bucks, numBucks, InventoryManager.TransactionType.Earned);
    }

    if (GameHud.GetInstance)
    {
      GameHud.GetInstance.UpdateBadgeCounts();
    }
  }

  private void HandleResurrects(string val)
  {
    int numResurrects = 0;
    if (int.TryParse(val, out numResurrects))
    {
      InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Resurrects, numResurrects, InventoryManager.TransactionType.Earned);
    }
  }
  
  /// <summary>
  /// Expects "itemName,count": "name,3" adds 3 of name, and fields after the count are ignored. A
  /// null value becomes "", so the split yields one field and nothing is added.
  /// </summary>
  private void HandleMount(string val)
  {
    int numMounts = 0;
    string[] args = (val ?? "").Split(',');
    if (args.Length > 1 && int.TryParse(args[1], out numMounts))
    {
      InventoryManager.instance.AddItemCount(args[0], numMounts, false);
    }
  }

  /// <summary>
  /// "inapp" is in the deferred list, so these callbacks give the only outcome: true after the item
  /// is granted, false on cancel.
  /// </summary>
  private void HandleInapp(string productIdentifier)
  {
    StoreItem inAppItem = StoreManager.instance.GetInAppProduct(productIdentifier);

    if (inAppItem != null)
    {
      InAppPurchaseManager.instance.StartPurchase(inAppItem, () => {
        StoreManager.instance.purchaseItem(inAppItem, InventoryManager.PurchaseType.RealCash);
        FLIPUnityBinding.ReportMessageActionOutcome(true);
      }, () => {
        FLIPUnityBinding.ReportMessageActionOutcome(false);
      }, "Pull Messaging");
    }
  }

  /// <summary>
  /// Grants the item on success but reports nothing here, because MessageAction already reported
  /// true for this known key.
  /// </summary>
  private void HandleInappNotrack(string productIdentifier)
  {
    StoreItem inAppItem = StoreManager.instance.GetInAppProduct(productIdentifier);
    
    if (inAppItem != null)
    {
      InAppPurchaseManager.instance.StartPurchase(inAppItem, () => {
        StoreManager.instance.purchaseItem(inAppItem, InventoryManager.PurchaseType.RealCash);
      }, () => {}, "Pull Messaging");
    }
  }

  /// <summary>
  /// Bundle counterpart of HandleInapp; CompletePurchase runs before the true outcome is sent.
  /// </summary>
  private void HandleInappBundle(string productIdentifier)
  {
    ProductBundle bundle = StoreManager.instance.GetBundleForKey(productIdentifier);

    if (bundle != null)
    {
      InAppPurchaseManager.instance.StartPurchase(bundle, () => {
        bundle.CompletePurchase();
        FLIPUnityBinding.ReportMessageActionOutcome(true);
      }, () => {
        FLIPUnityBinding.ReportMessageActionOutcome(false);
      }, "Pull Messaging Bundle");
    }
  }

  /// <summary>
  /// The callbacks report nothing, because success was already reported up front in MessageAction.
  /// </summary>
  private void HandleInappBundleNotrack(string productIdentifier)
  {
    ProductBundle bundle = StoreManager.instance.GetBundleForKey(productIdentifier);
    
    if (bundle != null)
    {
      InAppPurchaseManager.instance.StartPurchase(bundle, () => {
        bundle.CompletePurchase();
      }, () => {}, "Pull Messaging Bundle");
    }
  }

  /// <summary>
  /// The value is ignored.
  /// </summary>
  private void HandleStore(string nothing)
  {
    GameHud.GetInstance.ShowStore("Pull Message", false);
  }

  private void HandleFemale(string nothing)
  {
    GameHud.GetInstance.BuyFemaleAndPlay();
  }

  /// <summary>
  /// Without an offerwall manager this does nothing, although a true outcome was already reported.
  /// </summary>
  private void HandleTapjoy(string nothing)
  {
    if (OfferwallManager.Instance == null)
    {
      return;
    }
    OfferwallManager.Instance.ShowOfferwall();
  }
  
  private void HandleAdColony(string nothing)
  {
    if (OfferwallManager.Instance == null)
    {
      return;
    }
    OfferwallManager.Instance.ShowVideo();
  }

  /// <summary>
  /// Wipes analytics app state and every keychain preference, then asks the achievements manager to
  /// update progress after the wipe.
  /// </summary>
  private void HandleClear(string nothing)
  {
    FLIPAnalyticsBinding.ClearApp();
    KeychainPrefs.DeleteAll();
    AchievementsManager.instance.UpdateAchievementProgress();

    if (nothing != null)
    {
      nothing.Split('~');
    }
  }
  
  /// <summary>
  /// Returns quietly when no social manager exists.
  /// </summary>
  private void HandleFBConnect(string nothing)
  {
    if (SocialManager.instance == null)
    {
      return;
    }
    SocialManager.instance.DoFacebookLoginOrPost();
  }

  #endregion // FLIPAppActionHandler private members
}
