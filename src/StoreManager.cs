/*
 * Loads every StoreItem and ProductBundle from Resources once, in Awake of the first instance, and
 * indexes them by product key, by equip type and as a mount list. That instance is then reached
 * through the static instance field. The lookup, random-pick and counting methods all read these
 * indexes. GetBundleForKey and UpdateCloudPrices overwrite item and bundle fields with the latest
 * cloud price list each time they run. Ownership, balance, purchase and saving are left to a
 * subclass, which the shared purchase, equip, level-reward and achievement-reward paths call into.
 */
using UnityEngine;
using System.Collections.Generic;


public abstract class StoreManager : MonoBehaviour
{
	public GenericDialog dialog;
	
	//Product Types
	public enum EquipType
	{
		Streaker,
		Mount,
		Upgradeable,
		Currency,
		Coins,
		GameMode,
		Fun,
		Censor
	}


	//Store Categories
	public enum CategoryType
	{
		InAppCurrency,
		InGameCurrency,
		InAppSpins,
		None,
		InAppPremiumCurrency,
		SubCategories
	}

	public abstract string STORE_ROOT_PATH();
	public abstract string DLC_CLOUD_BUCKET();
	public abstract bool DLC_ENABLED();
	public abstract string CURRENCY_NAME();

	/// <summary>
	/// Holds at most one item per equip type, because EquipAndSaveItem replaces the entry for a
	/// type rather than adding a second.
	/// </summary>
	private Dictionary<EquipType, EquipableItem> equippedItemByType = new Dictionary<EquipType, EquipableItem> ();
	/// <summary>
	/// Keyed by productKey and filled from both the Products and ProductBundles resource folders.
	/// Bundles loaded as StoreItems are therefore also seen by every scan over this dictionary
	/// below.
	/// </summary>
	private Dictionary<string, StoreItem> prodKeyToStoreItem = new Dictionary<string, StoreItem>();
	/// <summary>
	/// Only equipable items appear here, and a type with no loaded product has no key at all.
	/// </summary>
	private Dictionary<EquipType, List<StoreItem>> equipToProds = new Dictionary<EquipType, List<StoreItem>>();
	private List<MountItem> mountProds = new List<MountItem>();
	private Dictionary<string, ProductBundle> bundleKeyToBundle = new Dictionary<string, ProductBundle>();
	/// <summary>
	/// Re-read from FetchPrices before each use, and may be null until prices have been fetched.
	/// </summary>
	private Dictionary<string, FetchPrices.CloudProduct> priceList;
	public static StoreManager instance;
	
	protected StoreManager()
	{
	}

	protected abstract void InitializePreview();

	/// <summary>
	/// Keeps the first StoreManager as the singleton. A later one destroys its whole GameObject
	/// before loading anything, so products are indexed only once.
	/// </summary>
	void Awake()
	{
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		instance = this;	
		priceList = FetchPrices.GetProdNameToPrice;
		LoadStoreItems();
		LoadBundles();
	}

	public abstract void RegisterBuyableItemList(AbstractItemsList itemList);
	public abstract void UpdateConsumableValues();
	public abstract int GetCurrentBalance();
	public abstract bool isOwned(StoreItem storeItem);
	public abstract bool canPurchase(StoreItem storeItem);
	public abstract bool isEquipped(StoreItem storeItem);
	public abstract void purchaseItem(StoreItem storeItem, InventoryManager.PurchaseType purchaseType);
	public abstract void SaveEquippedItem(StoreItem storeItem);

	private void LoadStoreItems() 
	{
		Object[] objs = Resources.LoadAll ("Products", typeof(StoreItem));
		// Bundles are loaded here as StoreItems as well as in LoadBundles, so a bundle's key ends
		// up in both dictionaries.
		Object[] bundleObjs = Resources.LoadAll ("ProductBundles", typeof(StoreItem));
		List<Object> products = new List<Object> (objs);
		products.AddRange (bundleObjs);

		foreach ( Object o in products ) {
			StoreItem item = (StoreItem) o;

			// A missing name is only logged, and the item is still indexed.
			if( string.IsNullOrEmpty( item.productName ) ) {
				UtilScript.LogError("Product is missing a Product Name: " + item.gameObject.name);
			}

			// Dictionary.Add throws on a repeated key, so each productKey must be unique across
			// both folders; the same holds for bundleKeyToBundle in LoadBundles.
			prodKeyToStoreItem.Add( item.productKey, item );
			// Because of the else-if, an item that is an EquipableItem never lands in mountProds,
			// whatever else it is.
			if( item is EquipableItem ) 
			{
				EquipableItem equippable = (EquipableItem) item;
				if( !equipToProds.ContainsKey( equippable.equipType() ) ) 
				{
					equipToProds.Add( equippable.equipType(), new List<StoreItem>() );
				}
				
				equipToProds[ equippable.equipType() ].Add( equippable );
			} 
			else if( item is MountItem ) 
			{
				mountProds.Add( (MountItem) item );
			}
		}
	}
	
	private void LoadBundles() 
	{
		Object[] objs = Resources.LoadAll ("ProductBundles", typeof(ProductBundle));
		foreach ( Object o in objs ) 
		{
			ProductBundle bundle = (ProductBundle) o;
			bundleKeyToBundle.Add( bundle.productKey, bundle );
		}
	}

	/// <summary>
	/// Returns null for an unknown key. Otherwise it returns the cached bundle after overwriting
	/// its currency amounts and awards from the cloud entry; the bundle is returned unchanged if
	/// prices are unavailable or lack the key.
	/// </summary>
	public ProductBundle GetBundleForKey( string bundleKey ) 
	{
		if( !bundleKeyToBundle.ContainsKey( bundleKey ) ) 
		{
			return null;
		}

		ProductBundle b = bundleKeyToBundle[ bundleKey ];
		priceList = FetchPrices.GetProdNameToPrice;
		if ( priceList != null )
		{
			if( priceList.ContainsKey( b.productKey ) ) 
			{
				b.softCurrencyAmount = priceList[ b.productKey ].gems;
				b.premiumCurrencyAmount = priceList[ b.productKey ].bucks;

				int idx = 0;
				// Awards are rebuilt from scratch on every call, sized by awardKey, and awardCount
				// is read at the same index, so it must be at least as long. For awardKey
				// ["a","b"] and awardCount [3,1], productAwards holds the items for a and b and
				// productCounts holds [3,1].
				b.productAwards = new StoreItem[ priceList[ b.productKey ].awardKey.Length ];
				b.productCounts = new int[ priceList[ b.productKey ].awardKey.Length ];
				foreach ( string s in priceList[ b.productKey ].awardKey ) 
				{
					// GetProduct returns null for an unknown key, so an award slot can be null.
					b.productAwards[ idx ] = GetProduct( s );
					b.productCounts[ idx ] = priceList[ b.productKey ].awardCount[ idx ];
					idx++;
				}
			}
			else
			{
				UtilScript.Log ("GetBundleForKey(): price list doesn't contain bundle key: " + b.productKey);
			}
		}
		else
		{
			UtilScript.Log ("GetBundleForKey(): price list is still null");
		}
		return b;
	}

	public StoreItem GetProduct( string prodKey ) 
	{
		if( prodKeyToStoreItem.ContainsKey( prodKey ) ) 
		{
			return prodKeyToStoreItem[ prodKey ];
		}
	
		return null;
	}

	/// <summary>
	/// Integer Random.Range excludes its upper bound, giving an index from 0 to Count - 1. The type
	/// must have at least one loaded equipable product, or the dictionary lookup throws; an empty
	/// mount list likewise makes GetRandomMount throw.
	/// </summary>
	public StoreItem GetRandomProduct( EquipType equipType ) 
	{
		return equipToProds[ equipType ][ Random.Range(0, equipToProds[ equipType ].Count) ];
	}	

	public MountItem GetRandomMount() 
	{
		return mountProds[ Random.Range(0, mountProds.Count) ];
	}	
	
	/// <summary>
	/// Retrieves the in app product.
	/// </summary>
	/// <returns>The in app product.</returns>
	/// <param name="productIdentifier">The iOS store product identifier of the in app item</param>
	public StoreItem GetInAppProduct (string productIdentifier)
	{
		// Linear scan. If several items share an identifier, whichever the dictionary enumerates
		// first is returned.
		foreach (KeyValuePair<string, StoreItem> pair in prodKeyToStoreItem)
		{
			if (pair.Value.appleProductId == productIdentifier)
			{
				return pair.Value;
			}
		}
		
		//no match
		return null;
	}
	
	public StoreItem GetAndroidInAppProduct(string productId)
    {
        foreach (KeyValuePair<string, StoreItem> pair in prodKeyToStoreItem) 
        {
            if (pair.Value.googleProductId == productId) 
            {
                return pair.Value;
            }
        }
        return null;
    }

	public List<string> GetInAppProductIdentifiers()
	{
		List<string> list = new List<string>();
		
		foreach (KeyValuePair<string, StoreItem> pair in prodKeyToStoreItem)
		{
			// Items without an iOS identifier are skipped, so only in-app products contribute.
			if (!string.IsNullOrEmpty(pair.Value.appleProductId)) 
			{
				list.Add (pair.Value.appleProductId);
			}
		}
		
		return list;
	}
	
	public Dictionary<string, StoreItem> GetProductList()
	{
		// Returns the live dictionary, so changes a caller makes to it affect every lookup here.
		return prodKeyToStoreItem;
	}

	/// <summary>
	/// Protected entry point for subclasses. It refreshes consumable values before the preview is
	/// built.
	/// </summary>
	protected void InitStoreManager()
	{
		UpdateConsumableValues();
		InitializePreview();
	}

	public void CheckForLevelRewards( int level ) 
	{
		string str = "Yay! Level " + level;
		foreach ( KeyValuePair<string, StoreItem> pair in prodKeyToStoreItem) 
		{
			StoreItem item = pair.Value;
			// Every item unlocked at exactly this level is awarded, so several can be granted at
			// once. A level of zero or less never matches because of the first check.
			if( item.unlockedAtLevel > 0 && item.unlockedAtLevel == level )
			{
				str += ("\nYou've received: " + item.productName);
				UtilScript.Log("Awarding product " + item.productName + " at level " + level);
				InventoryManager.instance.PurchaseItem(item, InventoryManager.PurchaseType.Level);

			}
			
		}
	}

	public StoreItem CheckForAchievementRewards(Achievement achievement) 
	{
		// Only the first item tied to the achievement's code is awarded and returned; null means
		// no item matched.
		foreach ( KeyValuePair<string, StoreItem> pair in prodKeyToStoreItem) 
		{
			StoreItem item = pair.Value;
			if( item.unlockWithAchievement != null && item.unlockWithAchievement.code == achievement.code )
			{
				UtilScript.Log("Awarding product " + item.productName + " for achievement " + achievement.code);
				InventoryManager.instance.PurchaseItem(item, InventoryManager.PurchaseType.Achievement);
				return item;
			}
		}

		return null;
	}

	public void EquipAndSaveItem(StoreItem storeItem) 
	{
		// For equipable items, remove-then-add swaps the equipped item of that type. Non-equipable
		// items skip the map but are still passed to SaveEquippedItem.
		if( storeItem is EquipableItem ) 
		{
			EquipableItem equipableItem = (EquipableItem) storeItem;
			
			if( equippedItemByType.ContainsKey( equipableItem.equipType() ) ) 
			{
				equippedItemByType.Remove( equipableItem.equipType() );
			}
			
			equippedItemByType.Add( equipableItem.equipType(), equipableItem );
		}

		SaveEquippedItem(storeItem);
	}

	public void purchaseAndEquipItem(StoreItem storeItem, InventoryManager.PurchaseType purchaseType ) 
	{
		// Order is purchase, then equip if equipable, then refresh consumable values after both
		// steps.
		purchaseItem(storeItem, purchaseType);
		
		if( storeItem is EquipableItem ) 
		{
			EquipableItem equipableItem = (EquipableItem) storeItem;
			
			EquipAndSaveItem( equipableItem );
		}

		UpdateConsumableValues();
	}

	public StoreItem GetEquippedItemOfType( EquipType type ) 
	{
		if( equippedItemByType.ContainsKey( type ) ) 
		{
			return equippedItemByType[type];
		}
		
		return null;
	}

	public void PreviewItem( StoreItem storeItem ) 
	{
		// Each preview method does nothing when no Preview component sits on this GameObject.
		Preview preview = GetComponent<Preview>();
		if (preview != null)
		{
			preview.ItemSelected(storeItem);
		}
	}

	public void DestroyPreview()
	{
		Preview preview = GetComponent<Preview>();
		if (preview != null)
		{
			preview.DestroyPreview();
		}
	}

	/// <summary>
	/// Reinitializes the preview items.
	/// </summary>
	public void ResetPreviewItems()
	{
		InitializePreview();
	}

	public void ClearPreview()
	{
		Preview preview = GetComponent<Preview>();
		if (preview != null)
		{
			preview.Clear();
		}
	}

	/// <summary>
	/// Copies the cloud entry for this item over its local fields. The sale flag, sale text, price
	/// string and featured flag are always replaced, while most other fields keep their local value
	/// when the cloud value is null or negative. Nothing changes if prices are not loaded yet or
	/// lack the key.
	/// </summary>
	public void UpdateCloudPrices(StoreItem item) 
	{
		priceList = FetchPrices.GetProdNameToPrice;
		if( priceList != null && priceList.ContainsKey( item.productKey ) ) {
			item.isOnSale = priceList[ item.productKey ].isSaleActive;
			item.saleDesc = priceList[ item.productKey ].saleDesc;
			item.priceString = priceList[ item.productKey ].priceString;
			if( priceList[ item.productKey ].productName != null ) 
			{
				item.productName = priceList[ item.productKey ].productName;
			}
			item.isFeatured = priceList[ item.productKey ].isFeatured;


			if (item is UpgradeItem) 
			{
				UpgradeItem upgradeItem = (UpgradeItem)item;

				if ( priceList[ item.productKey ].levelAmounts != null ) 
				{
					upgradeItem.levelBoosts = priceList[ item.productKey ].levelAmounts;
				}
				upgradeItem.defaultBoost = priceList[ item.productKey ].defaultAmount;
				if ( priceList[ item.productKey ].levelDescriptions != null ) 
				{
					upgradeItem.levelDescriptions = priceList[ item.productKey ].levelDescriptions;
				}
				if ( priceList[ item.productKey ].maxDescription != null ) 
				{
					upgradeItem.maxUpgradeString = priceList[ item.productKey ].maxDescription;
				}
				
				// isOnSale was just set from the cloud, so the choice between sale and regular
				// level prices uses the fresh flag. If the matching array is null, the existing
				// levelCosts stay.
				if ( item.isOnSale && priceList[ item.productKey ].levelSalePrices != null ) 
				{
					upgradeItem.levelCosts = priceList[ item.productKey ].levelSalePrices;
				} else if ( !item.isOnSale && priceList[ item.productKey ].levelPrices != null ) 
				{
					upgradeItem.levelCosts = priceList[ item.productKey ].levelPrices;
				}
				if ( priceList[ item.productKey ].levelCurrencies != null )
				{
					upgradeItem.levelCurrency = priceList[ item.productKey ].levelCurrencies;
				}
			}
			else // is not an upgradeable item
			{
				// A negative cloud price keeps the local one. For example, regPrice -1 leaves
				// regularPrice as it was, while 0 sets it to 0.
				if ( priceList[ item.productKey ].regPrice >= 0 )
				{
					item.regularPrice = priceList[ item.productKey ].regPrice;
				}
				if ( priceList[ item.productKey ].salePrice >= 0 )
				{
					item.salePrice = priceList[ item.productKey ].salePrice;
				}
				if ( priceList[ item.productKey ].description != null ) 
				{
					item.productDesc = priceList[ item.productKey ].description;
				}
				if ( priceList[ item.productKey ].lockedDescription != null ) 
				{
					item.lockedDesc = priceList[ item.productKey ].lockedDescription;
				}
				// Unlike the guarded fields above, the currency is always overwritten.
				item.currencyUsed = priceList[item.productKey].currency;
			}
			
			if (item is ConsumableItem) 
			{
				// A negative totalAmount keeps the local consumable count.
				if ( priceList[ item.productKey ].totalAmount >= 0 )
				{
					((ConsumableItem) item).numberOfConsumables = priceList[ item.productKey ].totalAmount;
				}
			}
		}
	}

	/// <summary>
	/// Checks affordability against the balance of the item's own currency, and counts only items
	/// that use in-game currency.
	/// </summary>
	private bool isBuyable( StoreItem item ) 
	{
		int balance = InventoryManager.GetConsumableCount(item.GetCurrencyUsed());
		return item.usesInGameCurrency && item.IsBuyable(balance);
	}

	public int HowManyBuyable() 
	{
		int balance = GetCurrentBalance();
		int cnt = 0;
		
		foreach ( KeyValuePair<string, StoreItem> pair in prodKeyToStoreItem) 
		{
			StoreItem item = pair.Value;
			if( isBuyable(item) )
			{
				cnt++;
			}
		}

		return cnt;
	}

	/// <summary>
	/// Counts items on sale for which IsBuyable(-1) holds. Unlike HowManyBuyable, it does not
	/// require in-game currency.
	/// </summary>
	public int HowManyOnSaleNotOwned() 
	{
		int cnt = 0;
		foreach ( KeyValuePair<string, StoreItem> pair in prodKeyToStoreItem) 
		{
			StoreItem item = pair.Value;
			if( item.isOnSale && item.IsBuyable(-1) ) 
			{
				cnt++;
			}
		}
		
		return cnt;
	}
	
	/// <summary>
	/// Picks uniformly among buyable, non-default items that pass the optional filters, and returns
	/// null when none pass. Random.Range excludes its upper bound, so idx is always a valid index.
	/// </summary>
	public StoreItem GetRandomBuyable( bool excludeConsumables = false, bool excludeBucks = false ) 
	{
		List<StoreItem> buyableItems = new List<StoreItem>();
		foreach ( KeyValuePair<string, StoreItem> pair in prodKeyToStoreItem) 
		{
			StoreItem item = pair.Value;
			if( isBuyable(item) ) 
			{
				if( !item.isDefault ) 
				{
					if( item is ConsumableItem && excludeConsumables ) 
					{
						continue;
					}
					
					if (item.GetCurrencyUsed() == InventoryManager.ComsumableType.Bucks && excludeBucks) 
					{
						continue;
					}
					
					buyableItems.Add ( item );
				}
			}
		}
		
		if(buyableItems.Count == 0) 
		{
			return null;
		}

		int idx = Random.Range(0, buyableItems.Count);
		return buyableItems[idx];
	}
}
