/*
 * Tracks the player's currency, upgrade levels, owned items and equipped gear, storing each count
 * under its own key in KeychainPrefs. A single instance lives across scene loads; Awake claims the
 * instance slot and seeds starting balances, and Start loads the equipped map from StoreManager's
 * product list. Every count change goes through the string AddItemCount, which writes the new
 * total and notifies consumable listeners; the typed overloads add label refreshes, analytics or
 * an equip-change callback. PurchaseItem routes a bought StoreItem by its runtime type to the
 * matching grant, then commits the stats transaction and saves KeychainPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InventoryManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; the static GetConsumableCount reads through it.
    /// </summary>
    static public InventoryManager instance;

    /// <summary>
    /// Labels per currency that AddItemCount rewrites with the new total whenever that currency
    /// changes.
    /// </summary>
    private Dictionary<ComsumableType, List<UILabel>> consumableDisplays = new Dictionary<ComsumableType, List<UILabel>>();

    public delegate void OnConsumableChanged();

    /// <summary>
    /// Called in order on every consumable change; Add and Remove keep one copy of each delegate.
    /// </summary>
    private List<OnConsumableChanged> consumableChangeDelegates = new List<OnConsumableChanged>();

    public delegate void OnEquipChanged(StoreItem item);

    /// <summary>
    /// Only one equip listener is held; setting a new one replaces the previous one.
    /// </summary>
    private OnEquipChanged equipChangeDelegate;

    private static string NO_ADS_KEY = "NoAdsPurcashed";

    public List<StoreItem> products;

    /// <summary>
    /// Current item per slot; a trial equip can sit here without touching lastEquipped.
    /// </summary>
    Dictionary<StoreManager.EquipType, StoreItem> equipTypeToEquipped = new Dictionary<StoreManager.EquipType, StoreItem>();
    /// <summary>
    /// Filled by InitializeEquipped from items flagged isDefault; a reload does not clear it.
    /// </summary>
    public Dictionary<StoreManager.EquipType, EquipableItem> defaultEquipment = new Dictionary<StoreManager.EquipType, EquipableItem>();
    /// <summary>
    /// Last non-trial item per slot, which EquipDefault prefers over the default.
    /// </summary>
    public Dictionary<StoreManager.EquipType, EquipableItem> lastEquipped = new Dictionary<StoreManager.EquipType, EquipableItem>();    

    public enum UpgradeableType
    {
        CoinBursts,    
        CoinVacuum,
        ShadowMode,
        Invulnerability,
        TripleValueCoins,
        MowerUpgrade,
        PogoUpgrade,
        SkateboardUpgrade,
        TricycleUpgrade
    }

    public enum ComsumableType
    {
        Coins,
        Spins,
        Resurrects,
        Bucks
    }


    /// <summary>
    /// Pairs an integer id with a ComsumableType through implicit conversions, so Bucks converts to
    /// 0 or to ComsumableType.Bucks; the private constructor limits it to the two static instances.
    /// </summary>
    public sealed class CurrencyType
    {
        private readonly int Value;
        private readonly ComsumableType EnumValue;
        private CurrencyType(int val, ComsumableType enumVal)
        {
            Value = val;
            EnumValue = enumVal;
        }
        public static readonly CurrencyType Bucks = new CurrencyType(0, ComsumableType.Bucks);
        public static readonly CurrencyType Coins = new CurrencyType(1, ComsumableType.Coins);

        public static implicit operator int(CurrencyType value) { return value.Value; }
        public static implicit operator ComsumableType(CurrencyType value) { return value.EnumValue; }
    } // CurrencyType

    public enum NonStoreInventoryItems
    {
        Quarter
    }

    public enum PurchaseType
    {
        RealCash,
        RestoredPurchase,
        InGameCurrency,
        Achievement,
        Level,
        SpinnerReward
    }

    public enum TransactionType
    {
        Earned,
        Spent,
        IAP
    }

    public static int GetConsumableCount(ComsumableType key)
    {
        return instance.GetItemCount(key.ToString());
    }

    Boolean initialized;

    /// <summary>
    /// A second manager destroys its own game object and returns before seeding, so balances are
    /// seeded only once. Each starting amount is added only when its key is absent, which leaves a
    /// saved balance alone, including a saved zero; Resurrects gets no starting amount.
    /// </summary>
    void Awake()
    {
        // Double Check for Singleton
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(this);

        if (!KeychainPrefs.HasKey(ComsumableType.Coins.ToString()))
        {
            this.AddItemCount(ComsumableType.Coins, GameConstants.START_COINS_AMOUNT, TransactionType.Earned);
        }
        if (!KeychainPrefs.HasKey(ComsumableType.Spins.ToString()))
        {
            this.AddItemCount(ComsumableType.Spins, GameConstants.START_SPINS_AMOUNT, TransactionType.Earned);
        }

        if (!KeychainPrefs.HasKey(ComsumableType.Bucks.ToString()))
        {
            this.AddItemCount(ComsumableType.Bucks, GameConstants.START_BUCKS_AMOUNT, TransactionType.Earned);
        }
    }

    /// <summary>
    /// A zero-count add changes no balance but refreshes registered coin labels and runs the
    /// consumable delegates; analytics skip it because the count is zero.
    /// </summary>
    private void Start()
    {
        InitializeEquipped();
        // Force this to show up...
        AddItemCount(ComsumableType.Coins, 0, TransactionType.Earned); 
    }

    /// <summary>
    /// Runs once unless reload is true; the flag is set before the loop, so later calls without
    /// reload return at once. For each slot with a saved product key, only the product whose key
    /// matches is mapped, so a saved key that matches no product leaves that slot empty. A slot
    /// with no saved key falls back to the first default item found for it.
    /// </summary>
    public void InitializeEquipped(bool reload = false)
    {
        if (StoreManager.instance)
        {
            if (initialized && !reload)
                return;
            initialized = true;
            if (reload)
                equipTypeToEquipped.Clear();
            foreach (KeyValuePair<string, StoreItem> toCheck in StoreManager.instance.GetProductList())
            {
                StoreItem storeItem = toCheck.Value;
                if (storeItem is EquipableItem)
                {
                    EquipableItem storeEquipable = (EquipableItem)storeItem;
                    if (storeEquipable.isDefault)
                    {
                        defaultEquipment[storeEquipable.equipType()] = storeEquipable;
                    }
                    if (KeychainPrefs.HasKey(EquippedKey(storeEquipable.equipType())))
                    {
                        string key = KeychainPrefs.GetString(EquippedKey(storeEquipable.equipType()));
                        if (key == storeEquipable.productKey)
                        {
                            if (equipTypeToEquipped.ContainsKey(storeEquipable.equipType()))
                            {
                                equipTypeToEquipped.Remove(storeEquipable.equipType());
                            }
                            equipTypeToEquipped.Add(storeEquipable.equipType(), storeItem);
                        }
                    }
                    else if (storeEquipable.isDefault && !equipTypeToEquipped.ContainsKey(storeEquipable.equipType()))
                    {
                        equipTypeToEquipped.Add(storeEquipable.equipType(), storeItem);
                    }
                }
            }
        }
        else
            UtilScript.LogError("Couldn't initialize equipped items as i couldn't find a StoreManager instance");
    }

    public void AddConsumableChangeDelegate(OnConsumableChanged del)
    {
        if (!consumableChangeDelegates.Contains(del))
        {
            consumableChangeDelegates.Add(del);
        }
    }

    public void RemoveConsumableChangeDelegate(OnConsumableChanged del)
    {
        if (consumableChangeDelegates.Contains(del))
        {
            consumableChangeDelegates.Remove(del);
        }
    }

    public void SetEquipChangeDelegate(OnEquipChanged del)
    {
        equipChangeDelegate = del;
    }

    /// <summary>
    /// The retry initializes only if the first load has not run yet, so a slot still missing
    /// afterwards returns null.
    /// </summary>
    public StoreItem GetCurrentlyEquipped(StoreManager.EquipType equipType)
    {
        if (!equipTypeToEquipped.ContainsKey(equipType))
        {
            InitializeEquipped();
        }

        if (equipTypeToEquipped.ContainsKey(equipType))
        {
            return equipTypeToEquipped[equipType];
        }
        UtilScript.Log("No equipped item of type " + equipType + " found!");
        return null;
    }

    /// <summary>
    /// Throws KeyNotFoundException when the slot has neither a last-equipped item nor a default.
    /// </summary>
    public void EquipDefault(StoreManager.EquipType equipType)
    {
        if (equipTypeToEquipped.Count == 0)
        {
            InitializeEquipped();
        }
        if (lastEquipped.ContainsKey(equipType))
        {
            EquipItem(lastEquipped[equipType]);
        }
        else
        {
            EquipItem(defaultEquipment[equipType]);
        }
    }

    /// <summary>
    /// Matches by value across all slots, so an item counts as equipped whatever slot it was mapped
    /// under.
    /// </summary>
    public bool IsEquipped(StoreItem storeItem)
    {
        if (equipTypeToEquipped.Count == 0)
        {
            InitializeEquipped();
        }
        if (equipTypeToEquipped.ContainsValue(storeItem))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Items that are not EquipableItem are ignored. A trial equip still replaces the current item
    /// and its saved key, but leaves lastEquipped alone, so EquipDefault later returns to the last
    /// non-trial choice.
    /// </summary>
    public void EquipItem(StoreItem storeItem, bool isTrial = false)
    {
        if (storeItem is EquipableItem)
        {
            EquipableItem equipableItem = (EquipableItem)storeItem;
            if (equipTypeToEquipped.ContainsKey(equipableItem.equipType()))
            {
                equipTypeToEquipped.Remove(equipableItem.equipType());
            }

            equipTypeToEquipped.Add(equipableItem.equipType(), storeItem);

            if (!isTrial) {
                if (lastEquipped.ContainsKey(equipableItem.equipType())) {
                    lastEquipped.Remove(equipableItem.equipType());
                }
                lastEquipped.Add(equipableItem.equipType(), equipableItem);
            }

            KeychainPrefs.SetString(EquippedKey(equipableItem.equipType()), storeItem.productKey);

            if (equipChangeDelegate != null)
            {
                equipChangeDelegate(storeItem);
            }
        }
    }

    /// <summary>
    /// Saved-key name is "EQUIPPED." followed by the slot enum's name, kept apart from count keys,
    /// which use bare product or enum names.
    /// </summary>
    private string EquippedKey(StoreManager.EquipType equipType)
    {
        return "EQUIPPED." + equipType;
    }

    public int GetItemCount(ComsumableType key)
    {
        return this.GetItemCount(key.ToString());
    }

    public int GetItemCount(UpgradeableType key)
    {
        return this.GetItemCount(key.ToString());
    }

    /// <summary>
    /// A missing key reads as 0, so unseen items and zero balances look the same.
    /// </summary>
    public int GetItemCount(string prodKey)
    {
        if (KeychainPrefs.HasKey(prodKey))
        {
            return KeychainPrefs.GetInt(prodKey);
        }
        return 0;
    }

    public bool OwnsItem(string prodKey)
    {
        if (KeychainPrefs.HasKey(prodKey))
        {
            return KeychainPrefs.GetInt(prodKey) > 0;
        }

        return false;
    }

    /// <summary>
    /// A label is added once and filled with the current count straight away, so it shows a value
    /// before the next change.
    /// </summary>
    public void RegisterConsumableText(ComsumableType cType, UILabel label)
    {
        if (!consumableDisplays.ContainsKey(cType))
        {
            consumableDisplays.Add(cType, new List<UILabel>());
        }

        if (!consumableDisplays[cType].Contains(label))
        {
            consumableDisplays[cType].Add(label);
            SetLabelString(label, cType, GetConsumableCount(cType));
        }
    }

    /// <summary>
    /// Count may be negative for spending: with 100 coins and count -30 the stored total and labels
    /// become 70. Analytics get the signed count unchanged, and only Bucks and Coins produce
    /// currency values, so Spins and Resurrects skip analytics.
    /// </summary>
    public int AddItemCount(ComsumableType key, int count, TransactionType transactionType)
    {
        int total = this.AddItemCount(key.ToString(), count, true);
        if (consumableDisplays.ContainsKey(key))
        {
            foreach (UILabel label in consumableDisplays[key])
            {
                SetLabelString(label, key, total);
            }
        }

        FLIPCurrencyValues fLIPCurrencyValues = null;
        switch (key)
        {
            case ComsumableType.Bucks:
                fLIPCurrencyValues = new FLIPCurrencyValues ((int)CurrencyType.Bucks, count);
                break;
            case ComsumableType.Coins:
                fLIPCurrencyValues = new FLIPCurrencyValues ((int)CurrencyType.Coins, count);
                break;
        }

        if (0 != count && fLIPCurrencyValues != null)
        {           
            switch (transactionType)
            {
                case TransactionType.Earned:
                    FLIPAnalyticsBinding.CurrencyEarned (fLIPCurrencyValues);
                    break;
                case TransactionType.Spent:
                    FLIPAnalyticsBinding.CurrencySpent (fLIPCurrencyValues);
                    break;
                case TransactionType.IAP:
                    FLIPAnalyticsBinding.CurrencyPurchased (fLIPCurrencyValues);
                    break;
            }

            // Both totals are read after the add, so they already include this change.
            FLIPCurrencyValues fLIPCurrencyValuesTotal = new FLIPCurrencyValues ();
            fLIPCurrencyValuesTotal.SetAmount((int)CurrencyType.Bucks, this.GetItemCount((ComsumableType)CurrencyType.Bucks));
            fLIPCurrencyValuesTotal.SetAmount((int)CurrencyType.Coins, this.GetItemCount((ComsumableType)CurrencyType.Coins));
            FLIPAnalyticsBinding.SetTotalCurrency(fLIPCurrencyValuesTotal);        
        } // count != 0

        return total;
    }

    /// <summary>
    /// Passes false so consumable listeners are skipped, then calls the equip listener with null,
    /// since no single item changed.
    /// </summary>
    public int AddItemCount(UpgradeableType key, int count)
    {        
        int upgLevel = this.AddItemCount(key.ToString(), count, false);
        if (equipChangeDelegate != null)
        {
            equipChangeDelegate(null);
        }
        return upgLevel;
    }

    /// <summary>
    /// Read-modify-write with no clamping, so totals can drop below zero. Listeners run after the
    /// new value is written, so their reads see it.
    /// </summary>
    public int AddItemCount(string inventoryItemType, int count, bool isConsumable)
    {
        int itemCountBeforeAdd= GetItemCount(inventoryItemType);
        KeychainPrefs.SetInt(inventoryItemType, itemCountBeforeAdd + count);
        if (isConsumable && consumableChangeDelegates!=null)
        {
            foreach (OnConsumableChanged del in consumableChangeDelegates)
            {
                del();
            }
        }
        return itemCountBeforeAdd + count;
    }

    /// <summary>
    /// Stored under the upgrade name plus "Value", separate from the level count kept under the
    /// bare name.
    /// </summary>
    private void SaveNewUpgradeValue(UpgradeableType key, float val)
    {
        KeychainPrefs.SetFloat(key.ToString() + "Value", val);
    }

    /// <summary>
    /// Checks the level key but reads the "Value" key, so an upgrade with no level entry returns 0.
    /// </summary>
    public float GetUpgradeValue(UpgradeableType key)
    {
        if (KeychainPrefs.HasKey(key.ToString()))
        {
            return KeychainPrefs.GetFloat(key.ToString() + "Value");
        }
        return 0;
    }

    public void PurchaseItem(StoreItem item, PurchaseType purchaseType)
    {
        if (item.isNoAds)
        {
            KeychainPrefs.SetInt(NO_ADS_KEY, 1);
        }

        // Origin is StorePopupManager.origin when set, otherwise
        // InAppPurchaseManager.directOrigin.
        StatsTracking.logEvent("Purchased Something", new string[]{"product","origin","purchased with"}, 
                               new string[]{item.productName,StorePopupManager.origin != null ? StorePopupManager.origin : InAppPurchaseManager.directOrigin,purchaseType.ToString()});
        // Only the first matching type branch runs, so the order of these checks decides how an
        // item is granted.
        if (item is EquipableItem)
        {
            StatsTracking.logEvent("Purchased " + item.GetType(),new string[]{"product","origin","purchased with"}, 
                               new string[]{item.productName,StorePopupManager.origin != null ? StorePopupManager.origin : InAppPurchaseManager.directOrigin,purchaseType.ToString()});
            // Ownership is a flag of 1, not a count, so buying again does not stack.
            KeychainPrefs.SetInt(item.productKey, 1);
        }
        else if (item is MountItem)
        {
            StatsTracking.logEvent("Purchased Consumable", new string[]{"product","origin","purchased with"}, 
                                   new string[]{item.productName,StorePopupManager.origin != null ? StorePopupManager.origin : InAppPurchaseManager.directOrigin,purchaseType.ToString()});
            MountItem itemCast = (MountItem)item;
            AddItemCount (itemCast.productKey, 1, false);
        }      
        else if (item is ConsumableItem)
        {
            StatsTracking.logEvent("Purchased Consumable", new string[]{"product","origin","purchased with"}, 
                                   new string[]{item.productName,StorePopupManager.origin != null ? StorePopupManager.origin : InAppPurchaseManager.directOrigin,purchaseType.ToString()});
            ConsumableItem itemCast = (ConsumableItem)item;
            TransactionType transactionType = TransactionType.Earned;
            // Only real-cash and restored purchases are logged as IAP; achievement, level and
            // spinner grants count as earned.
            if (purchaseType == PurchaseType.RealCash || purchaseType == PurchaseType.RestoredPurchase)
            {
                transactionType = TransactionType.IAP;
            }
            
            AddItemCount(itemCast.consumableType, itemCast.numberOfConsumables, transactionType);
        }        
        else if (item is UpgradeItem)
        {
            UpgradeItem itemCast = (UpgradeItem)item;
            int upgradeLevel = this.AddItemCount(itemCast.upgradableType, 1);

            StatsTracking.logEvent("Purchased Upgrade", new string[]{"product","level","origin","purchased with"},
                new string[]{item.productName,upgradeLevel.ToString(),StorePopupManager.origin != null ? StorePopupManager.origin : InAppPurchaseManager.directOrigin, purchaseType.ToString()});

            // The new level indexes levelBoosts from zero: the first purchase gives level 1 and
            // stores levelBoosts[0].
            SaveNewUpgradeValue(itemCast.upgradableType, itemCast.levelBoosts[upgradeLevel - 1]);            
        }

        // Runs after every branch, including for items of none of the four types, so the general
        // purchase event is still committed and saved.
        StatsTracking.CommitLogTransaction();
        KeychainPrefs.Save();
    }

    /// <summary>
    /// Only a stored value of exactly 1 counts as purchased.
    /// </summary>
    public bool IsNoAdsPurchased()
    {
        if (KeychainPrefs.HasKey(NO_ADS_KEY) && KeychainPrefs.GetInt(NO_ADS_KEY) == 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Consumables are granted each time; other items only when not owned yet, so repeated
    /// completion does not re-log a purchase.
    /// </summary>
    public void AchievementComplete(StoreItem item)
    {
        if (item.isConsumable || !OwnsItem(item.productKey))
        {
            PurchaseItem(item, PurchaseType.Achievement);
        }

        if(GameConstants.app_platform == "Amazon") {
            System.GC.Collect();
        }
    }

    /// <summary>
    /// The number is wrapped in an NGUI black color tag closed by "[-]". A right-side pivot puts
    /// the currency marker after the number, any other pivot puts it before, and Spins or
    /// Resurrects get no marker. For example, 120 coins on a left-pivot label becomes "&gt;  " plus
    /// the tagged 120.
    /// </summary>
    public void SetLabelString(UILabel label, ComsumableType cType, int curTotal)
    {
        string strValue = "[" + NGUITools.EncodeColor(Color.black) + "]" + curTotal.ToString() + "[-]";
        
        string postPendString = string.Empty;
        
        label.text = strValue;
        if (label.pivot == UIWidget.Pivot.TopRight || 
            label.pivot == UIWidget.Pivot.Right   || 
            label.pivot == UIWidget.Pivot.BottomRight) {

            if (cType == ComsumableType.Bucks) {
                postPendString = " [" ;
            } else if (cType == ComsumableType.Coins) {
                postPendString = "  >";
            }

            label.text = strValue + postPendString;

        } else {
            
            if (cType == ComsumableType.Bucks) {
                postPendString = "[ ";
            } else if (cType == ComsumableType.Coins) {
                postPendString = ">  ";
            }
            label.text = postPendString + strValue;
        }
    }

} // InventoryManager
