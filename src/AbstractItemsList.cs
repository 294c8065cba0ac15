/*
 * Defines the contract for scrollable item lists: subclasses load items (all, from a predefined
 * list or by category) and unload them, while the base keeps the button list for affordability
 * refreshes and offers empty virtual hooks that subclasses override only when they need them.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class AbstractItemsList : MonoBehaviour {

    public abstract void LoadListItems(List<int> predefinedList = null);
    
    public abstract void LoadListItemsByCategory(params StoreManager.CategoryType[] categories);
    
    public abstract void UnloadListItems();
    
    public delegate void OnFinishedLoading();

	public OnFinishedLoading onFinishedLoading;
	
	public Dictionary<StoreManager.EquipType, ItemButton> typeToEquipped = new Dictionary<StoreManager.EquipType, ItemButton>();

    public List<ItemButton> storeItemButtons;
    
    protected AbstractItemsList()
    {
    }
    
    /// <summary>
    /// Asks each button in storeItemButtons to recheck its affordability; a null list is skipped.
    /// </summary>
    public void UpdateAffordability()
    {
        if(storeItemButtons != null)
        {
            foreach (ItemButton item in storeItemButtons) 
            {
                item.UpdateAffordability();
            }
        }
    }
    
    //New Stuff make them virtual so you don't have to implement them all
    public virtual void LoadListItemsBySubCategory(string[] subCategory)
    {
    }
    
    public virtual void ListItemResized()
    {
    }
    
    public virtual void CancelLoad()
    {
    }
    
    public virtual void ResetIsLoading()
    {
    }
}
