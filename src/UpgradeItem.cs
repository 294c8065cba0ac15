/*
 * Store item bought in several levels. The current level is the count InventoryManager holds for
 * upgradableType, and it indexes the per-level cost, currency and description arrays.
 */
using UnityEngine;

public class UpgradeItem : StoreItem
{	
	public InventoryManager.UpgradeableType upgradableType;
	public float[] levelBoosts;		//length of array = maxLevel
	public float defaultBoost;
	/// <summary>
	/// The length of levelCosts sets the level limit for price, description, currency and IsMaxed,
	/// so levelCurrency and levelDescriptions need at least as many entries.
	/// </summary>
	public int[] levelCosts;
	public InventoryManager.ComsumableType[] levelCurrency;
	public string[] levelDescriptions;
	public string maxUpgradeString;
	public StoreItem relatedStoreItem;

	void Awake()
	{
		isConsumable = false;
	}
	
	public int GetCurrentUpdateLevel()
	{
		return InventoryManager.instance.GetItemCount(upgradableType);
	}
	
	public override string GetDescription()
	{
		int levelIndex = GetCurrentUpdateLevel();
		if(levelIndex < levelCosts.Length)
			return levelDescriptions[levelIndex];
			
		return maxUpgradeString;
	}
	
	public override int GetCurrentPrice(StoreManager storeManager)
	{
		storeManager.UpdateCloudPrices(this);
		
		int levelIndex = GetCurrentUpdateLevel();
		// Past the last level the price is 0 and the currency falls back to Coins. For example,
		// with three levelCosts, any count of 3 or more is maxed.
		if(levelIndex < levelCosts.Length)
			return levelCosts[levelIndex];
		
		return 0;
	}
	
	public override InventoryManager.ComsumableType GetCurrencyUsed()
	{
		int levelIndex = GetCurrentUpdateLevel();
		if(levelIndex < levelCosts.Length)
			return levelCurrency[levelIndex];
		
		return InventoryManager.ComsumableType.Coins;
	}
	
	public bool IsMaxed()
	{
		int levelIndex = GetCurrentUpdateLevel();
		if(levelIndex >= levelCosts.Length)
			return true;
		return false;
	}
}
