/*
 * Keeps a flat store row in step with the item's equip state. After the inherited repaint, the buy
 * and equip buttons are hidden when the item can't be bought or equipped, or when its action type
 * is not Store. Equipped rows show the check mark and selection overlay in place of the
 * background. Deselecting matters only when unequipping, and equipping through EquipItem marks the
 * row as equipped.
 */
using UnityEngine;
//This class handles updating/drawing buttons within the store
public class ItemButtonNonExpandable :  ItemButtonWithNonBuyable
{
	//gameobjects as varaibles to handle states
	public GameObject equippedCheck;
	
	public UIButton equipButton;

	void Awake()
	{
		base.Awake();
	}
	
	// Use this for initialization
	protected void  Start ()
	{
		base.Start();
		
		storeManager = StoreManager.instance;
		
		if(equipButton)
		{
	        UIButtonMessage message = equipButton.gameObject.AddComponent<UIButtonMessage>();
	        message.target = this.gameObject;
	        message.functionName = "EquipClicked";
	        message.trigger = UIButtonMessage.Trigger.OnClick;
		}
	}
	
	public override void UpdateButtonState(StoreItem item, bool onPurchase = false)
	{
        try
        {
            // Marking runs before the hide checks because MarkAsUnequipped turns the equip button
            // back on. The checks below then hide it again where it does not apply.
            base.UpdateButtonState(item, onPurchase);

            if (storeManager.isEquipped(storeItem))
            {
                MarkAsEquipped();
            }
            else
            {
                MarkAsUnequipped();
            }

			if (!storeItem.IsBuyable() || storeItem.unlockWithAchievement != null || item.actionType != StoreItem.ActionType.Store)
			{
				buyButton.gameObject.SetActiveRecursively(false);
			}
			
			if (!storeItem.isEquippable() || storeItem.isEquipped() || item.actionType != StoreItem.ActionType.Store)
			{
				equipButton.gameObject.SetActiveRecursively(false);
			}
			
            // handle cases where the item won't survive a state reset at the parent
            // class level 
			
			
            if (onPurchase && (storeItem is ConsumableItem || (storeItem is UpgradeItem)))
            {
			
            }
            else
            {
				
                SetUnselected(false);
            }
			
			// hide the buy button for achievement-based unlocks
			if (storeItem.unlockWithAchievement != null)
			{
				buyButton.gameObject.SetActiveRecursively(false);
			}
			
			// move the description up if there's no progress bar
			if (!(storeItem is UpgradeItem) && descTextOverlay) 
			{
				// Non-upgrade rows have no progress bar, so the description is put back at y 0.06.
				descTextOverlay.transform.localPosition = new Vector3(
				descTextOverlay.transform.localPosition.x,
				0.06f, // original value
				descTextOverlay.transform.localPosition.z);
			}
			
			CheckMountBuyable();
		}
		catch
		{
			// Any failure above is logged and the remaining steps of this override are skipped.
			UtilScript.LogError("ItemButtonNonExpandable - UpdateButtonState failed.");
		}
	}
	
	void CheckMountBuyable()
	{
		// hide the buy button for mounts
		if (storeItem is MountItem )
		{
			MountItem mountItem = (MountItem) storeItem;
			if (mountItem.mountUpgrade != null && mountItem.mountUpgrade.IsMaxed())
			{
				buyButton.gameObject.SetActiveRecursively(false);
			}
		}
	}
	
    #region event management
	/// <summary>
	/// Reacts only to unequipping, which EquipItem in ItemButton triggers on the button being
	/// replaced. That button gets its background and equip button back, and the selection state is
	/// left alone.
	/// </summary>
	public override void SetUnselected(bool unequipping)
	{
		if (unequipping)
		{
			MarkAsUnequipped();
		}
	}
	
	void EquipClicked()
	{
		UtilScript.Log("Equip clicked");
		EquipItem(playSound: true);
		SetUnselected(false);
		
		if (storeManager.isEquipped(storeItem))
		{
			MarkAsEquipped();
		}
	}
	#endregion
	
	#region helper functions
	void MarkAsEquipped()
	{
		equippedCheck.active = true;
		
		equipButton.gameObject.SetActiveRecursively(false);
		backgroundSprite.gameObject.active = false;
		selectedOverlay.active = true;
	}
	
	void MarkAsUnequipped()
	{
		equippedCheck.active = false;
		selectedOverlay.active = false;
		backgroundSprite.gameObject.active = true;
		equipButton.gameObject.SetActiveRecursively(true);
	}

    public override void EquipItem(bool playSound = false)
    {
        // Marks the row after the base has updated the equipped map and saved the equip.
        base.EquipItem(playSound);
        
        MarkAsEquipped();
    }

	#endregion
}
