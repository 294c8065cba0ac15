/*
 * Store manager that prices items in the game's own currencies. Ownership and purchase rules come
 * from InventoryManager counts. A purchase charges the currency, reports the spend and then grants
 * the item. Item lists register once and are refreshed together when currency values change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VersusStoreManager : StoreManager
{
	/// <summary>
	/// Each list appears at most once, so UpdateConsumableValues refreshes every registered list
	/// exactly once.
	/// </summary>
	private List<AbstractItemsList> buyableItemLists = new List<AbstractItemsList>();


	public override string STORE_ROOT_PATH()
	{
		return "Products";
	}
	
	public override string DLC_CLOUD_BUCKET()
	{
		return "Streaker"; 
	}
	
	public override bool DLC_ENABLED()
	{
		return GameConstants.downloadContentEnabled;
	}
	
	public override string CURRENCY_NAME()
	{
		return "Rings";
	}
	
	private void Start()
	{
		InitStoreManager();
	}
	
	public override void RegisterBuyableItemList(AbstractItemsList itemlist)
	{
		if (!buyableItemLists.Contains(itemlist))
		{
			buyableItemLists.Add(itemlist);
		}
	}

    protected override void InitializePreview()
    {
        
    }

	public override void UpdateConsumableValues ()
	{
		foreach(AbstractItemsList itemlist in buyableItemLists)
		{
			itemlist.UpdateAffordability();
		}
	}
	
	public override int GetCurrentBalance()
	{
		// Only the Coins count is reported as the balance.
		return InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins);
	}
	
	/// <summary>
	/// Consumables and upgrades never count as owned, so canPurchase always allows buying them
	/// again.
	/// </summary>
	public override bool isOwned(StoreItem storeItem)
	{
		if (storeItem is ConsumableItem || storeItem is UpgradeItem)
			return false;

		return (InventoryManager.instance.GetItemCount(storeItem.productKey) > 0);
	}

	public override bool canPurchase(StoreItem storeItem)
	{
		if (storeItem.isConsumable) return true;
		if (isOwned(storeItem)) return false;

		return true;
	}
    
    public override bool isEquipped(StoreItem storeItem)
    {
        return InventoryManager.instance.IsEquipped(storeItem);
    }

	
	
	public override void purchaseItem(StoreItem storeItem, InventoryManager.PurchaseType purchaseType)
	{
		// Check for store-related achievements that need tracking
		CheckStoreAchievements(storeItem, purchaseType);
		
		if (storeItem.usesInGameCurrency)
		{
			int itemCurrentPrice = storeItem.GetCurrentPrice(this);
			
			// The currency is charged by adding the price as a negative count, and this happens
			// before the item is granted.
			InventoryManager.ComsumableType currencyUsed = storeItem.GetCurrencyUsed();
			//first charge for the item
			InventoryManager.instance.AddItemCount(currencyUsed, -itemCurrentPrice, InventoryManager.TransactionType.Spent); 

			// An amount is set only for Bucks or Coins; any other currency leaves the price with
			// no amount.
			FLIPCurrencyValues price = new FLIPCurrencyValues();
			if (currencyUsed == InventoryManager.ComsumableType.Bucks)
			{
				price.SetAmount((int)InventoryManager.CurrencyType.Bucks, itemCurrentPrice);
			}
			else if (currencyUsed == InventoryManager.ComsumableType.Coins)
			{
				price.SetAmount((int)InventoryManager.CurrencyType.Coins, itemCurrentPrice);
			}
			
			string productKey = storeItem.productKey;
			// Upgrades are reported per level, so key "boost" at level 2 is reported as "boost_2".
			if (storeItem is UpgradeItem)
			{
				UpgradeItem pUpgradeItem = storeItem as UpgradeItem;
				productKey += "_" + pUpgradeItem.GetCurrentUpdateLevel();
			}
			
			FLIPHandler.ReportVirtualItemPurchase( productKey, price);
		}
	
		//then give the item
		InventoryManager.instance.PurchaseItem(storeItem, purchaseType);
	}
	
	public override void SaveEquippedItem(StoreItem storeItem)
	{
		if (storeItem is EquipableItem)
			InventoryManager.instance.EquipItem(storeItem, false);
	}

	private void CheckStoreAchievements(StoreItem storeItem, InventoryManager.PurchaseType purchaseType)
	{
	}
}
