/*
 * Completes a bundle purchase. It credits coins and bucks as IAP transactions, then walks
 * productAwards. Mount items get their count from productCounts, and equipable items have 1 stored
 * under their productKey in KeychainPrefs. Other item kinds are skipped.
 */
using UnityEngine;

public class ProductBundle : StoreItem
{
	public int softCurrencyAmount;
	public int premiumCurrencyAmount;
	
	public StoreItem[] productAwards;
	public int[] productCounts;
	
	public void CompletePurchase()
	{
		InventoryManager.instance.AddItemCount( InventoryManager.ComsumableType.Coins, softCurrencyAmount, InventoryManager.TransactionType.IAP ); 
		InventoryManager.instance.AddItemCount( InventoryManager.ComsumableType.Bucks, premiumCurrencyAmount, InventoryManager.TransactionType.IAP ); 
		
		// index keeps productCounts in step with productAwards, so productCounts needs at least as
		// many entries.
		int index = 0;
		foreach(StoreItem award in productAwards)
		{
			if(award is MountItem)
			{	
				MountItem mount = (MountItem)award;
				InventoryManager.instance.AddItemCount( mount.productKey, productCounts[index], false);
			}
			//dont show that the item was purchased, because as far as
			//the customer is concerned, it wasnt 
			else if(award is EquipableItem)
			{
				KeychainPrefs.SetInt(award.productKey, 1);
			}
			
			index++;
		}
		
	}
}
