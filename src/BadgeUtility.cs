using System;
using System.Collections.Generic;
using UnityEngine;

// Static class for handling badging on different store and collection items in the shop.
public static class BadgeUtility {
	static string badgePrefix = "bdg";
	
	// Defines the different table you can add a badge to
	public enum BadgeableItem{
		StoreItems,
		Achievement,
		CollectionItem
	}
	
    // call this to find out how many new items you have in a specific category
	public static int GetNewItemCount(BadgeableItem badgeable)
	{
		if(KeychainPrefs.HasKey(badgePrefix + badgeable.ToString()))
		{
			var itemIds = KeychainPrefs.GetString(badgePrefix + badgeable.ToString());
			
			string[] itemArray = itemIds.Split(',');
			return itemArray.Length;			
		}
		
		return 0;	
	}
	
	// interface to manage adding a new item to the list
	public static void AddNewAchievement(BadgeableItem badgeable, string specificCode)
	{
		List<string> updatedList = new List<string>();
		
		if(KeychainPrefs.HasKey(badgePrefix +  badgeable.ToString()))
		{
			string itemIds = KeychainPrefs.GetString(badgePrefix + badgeable.ToString());
			string[] parsedData = itemIds.Split(',');
			updatedList = new List<string>(parsedData);
				
		}
		updatedList.Add(specificCode);
		KeychainPrefs.SetString(badgePrefix + badgeable.ToString(), string.Join(",", updatedList.ToArray()));
	}
	
	// calls this to check if a specific item is new 
	public static bool IsNewAchievement(BadgeableItem badgeable, string specificItemCode)
	{
		if(KeychainPrefs.HasKey(badgePrefix + badgeable.ToString()))
		{
			string itemIds = KeychainPrefs.GetString(badgePrefix + badgeable.ToString());
			
			string[] parsedData = itemIds.Split(',');
			List<string> updatedList = new List<string>(parsedData);
			
			return updatedList.Contains(specificItemCode);
		}
		
		return false;
	}
	
	// Call when you view the item table you should reset the bage counter 
	public static void ResetNewAchievementCount(BadgeableItem badgeable)
	{
		KeychainPrefs.DeleteKey(badgePrefix + badgeable.ToString());	
	}
}
