/*
 * Base asset for everything sold in the store: display text, prices, currency, platform product
 * ids, icons and unlock rules. Items sort by displayOrder. They report their current price after
 * StoreManager.UpdateCloudPrices has run on them. IsBuyable and isEquippable decide whether the
 * buy or equip action applies, using the fetched price table, the owned and equipped state in
 * StoreManager, and upgrade levels in InventoryManager.
 */
using UnityEngine;
using System;

public class StoreItem : MonoBehaviour, IComparable
{	
	//override the sprite scale
	public Vector3 spriteScale					= Vector3.zero;
	
    //hide it from being visible
	public bool isVisible						= true;
	
	//unique identifier for the item button
	public string productKey;
	
	public string productName;
	
	
	public string productDesc;
	public string lockedDesc;
	public bool allowPriceColoring = true;
	public Color uncolouredPriceColor = Color.yellow;
	public Color affordablePriceColor = Color.green;
	public Color unaffordablePriceColor = Color.red;
	public Color featuredPriceColor = Color.blue;
	public StoreManager.CategoryType myCategory;
	public string subCategory;
	public float displayOrder;
	public int regularPrice;
	/// <summary>
	/// Hidden from the inspector; GetCurrentPrice returns salePrice instead of regularPrice
	/// whenever isOnSale is true.
	/// </summary>
	[HideInInspector]
	public int salePrice;
	[HideInInspector]
	public bool isOnSale;
	public string saleDesc;
	public string priceString;
	public bool isInventoried;
	public bool isDefault;
	public bool isFeatured;
	public bool isNoAds;
	public bool usesInGameCurrency = true;
	
	public enum ActionType {
		None,
		Store = None,
		Offers,
		FacebookConnect
	}
	
	public StoreItem.ActionType actionType;
	public InventoryManager.ComsumableType currencyUsed;
	public string appleProductId;
	public string googleProductId;
	public Texture2D buttonIcon;
	public string spriteIcon;
	//if left blank, use regular sprite (sritIcon)
	public string spriteIconLocked = string.Empty;
	public Texture2D buttonIconLocked;
	public bool isConsumable;
	public float unlockedAtLevel;
	public Achievement unlockWithAchievement;
	
	[HideInInspector]
	public ItemButton myButton;
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	public virtual string GetDescription()
	{
		return productDesc;
	}
	
	public virtual string GetLockedDescription()
	{
		return lockedDesc;
	}
	
	public virtual int GetCurrentPrice(StoreManager storeManager)
	{
		// StoreManager.UpdateCloudPrices runs on this item before the fields are read, so any
		// values it sets are the ones returned.
		storeManager.UpdateCloudPrices(this);
		
		if( isOnSale == true )
			return salePrice;
		else
			return regularPrice;
	}
	
	public virtual InventoryManager.ComsumableType GetCurrencyUsed()
	{
		return currencyUsed;
	}

	public int CompareTo (object otherObj)
	{
		// Sorts by displayOrder, lowest first; equal values compare as 0, so their relative order
		// is not fixed. The cast throws if the other object is not a StoreItem.
		StoreItem otherItem = (StoreItem)otherObj;
		if (this.displayOrder > otherItem.displayOrder) {
			return 1;
		} else if (this.displayOrder < otherItem.displayOrder) {
			return -1;
		} else {
			return 0;
		}
	}
	
	public bool IsBuyable(int currency=-1)
	{
		// Checks run in order, and the first one that fails returns false: hidden in the fetched
		// price table, maxed mount upgrade, no price at or below the currency, default, invisible or
		// achievement-unlocked. After that, upgrades need a level left, equipables must not be
		// owned, and any other item is buyable.
		if( FetchPrices.GetProdNameToPrice != null
			 &&	FetchPrices.GetProdNameToPrice.ContainsKey (productKey) == true 
			 &&	FetchPrices.GetProdNameToPrice[productKey].isVisible == false )
				return false;
		
		MountItem mount = (this as MountItem);
		if(mount!=null && mount.mountUpgrade)
		{
			if(mount.mountUpgrade.IsMaxed())
			{
				return false;
			}
		}		
		
		if(currency>-1)
		{
			// A currency of -1 skips this check. Otherwise, with currency 100 and regularPrice
			// 150, the item fails unless it is on sale at 100 or below, for example at 80; a
			// regularPrice of 100 passes either way.
			if(!isOnSale || salePrice>currency)
			{
				if(regularPrice > currency)
				{
					return false;
				}
			}
		}
		
		if( isDefault == true || isVisible == false || unlockWithAchievement!=null)
		{
			return false;
		}
		
			
		if(this is UpgradeItem)
		{
			UpgradeItem upgradeItem = (UpgradeItem)this;
			int count = InventoryManager.instance.GetItemCount(upgradeItem.upgradableType);
			if(currency>-1)
			{
				// The owned count is the current level, so with three levelBoosts the counts 0 to
				// 2 are buyable. When a currency is given, the level price must also be at most
				// the currency.
				return (count < upgradeItem.levelBoosts.Length 
					&& upgradeItem.GetCurrentPrice(StoreManager.instance) <= currency);
			}
			else
			{
				return (count < upgradeItem.levelBoosts.Length);
			}
			
		}
		else if(this is EquipableItem)
		{
			return (!StoreManager.instance.isOwned(this) && (isDefault==false) );
		}
		else return true;
	}
	
	public bool isEquippable()
	{
		// True only for equipable items that are default or owned.
		if((isDefault == true ) || StoreManager.instance.isOwned(this))
		{
			if(this is EquipableItem)	
				return true;
		}
		return false;
	}
	
	public bool isEquipped()
	{
		return StoreManager.instance.isEquipped(this);
	}
}
