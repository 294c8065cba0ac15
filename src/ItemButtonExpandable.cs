/*
 * Adds an expand-and-collapse layer on top of ItemButton. ExpandClicked selects the item without
 * equipping it, reveals the hidden detail group, enlarges the toggle, moves the listed objects up
 * and hides buy or equip buttons that don't apply. SetUnselected reverses all of this using the
 * positions recorded in Start. Separate buy and equip buttons lead to HandleBuyClick and
 * EquipItem, and the check mark tracks whether the store reports the item as equipped. Each expand
 * or collapse tells the list to lay itself out again through ListItemResized.
 */
using UnityEngine;

//This class handles updating/drawing buttons within the store
public class ItemButtonExpandable : ItemButton
{
    //gameobjects as varaibles to handle states
    public GameObject hideUntilExpandOBj;
    public GameObject expandIcon;
    public GameObject equippedCheck;

    private bool isExpanded;
    private Vector3 expandedSize;
    private Vector3 normalSize;

    /// <summary>
    /// Hides ItemButton.buyButton: code in ItemButton reads the base field, code here reads this
    /// one, and Start wires this one to BuyClicked.
    /// </summary>
    public UIButton buyButton;
    public UIButton equipButton;

    public GameObject[] objectsToShiftOnExpand;
    private float[] objectsToShiftOrigHeight;

    /// <summary>
    /// Expanding adds 0.27 - 0.17 - 0.055 = 0.045 to each shifted object's local y, so 0.10 becomes
    /// 0.145. On collapse, the name label of a non-upgrade item is set 0.03 lower than its saved
    /// height.
    /// </summary>
    float fullButtonHeight = 0.27f;
    float closedButtonHeight = 0.17f;
    float yAdjustmentFactor = 0.055f;
    float nameYAdjustNoProgress = -0.03f;

    public UICheckbox expandToggleButton;
    public UIButton expandRegButton;
    public UICheckbox expandToggleIcon;


    // Use this for initialization
    void Awake()
    {
        // Scales are captured before anything changes. The expanded scale is 1.588 times normal,
        // so a scale of 1.0 becomes 1.588.
        normalSize = transform.localScale;
        expandedSize = transform.localScale * 1.588f;
        base.Awake();
    }

    void Start()
    {
        // This Start hides ItemButton.Start and does not call it, so the store manager is fetched
        // here and DoItClicked is not wired.
        storeManager = StoreManager.instance;

        if (expandToggleButton)
        {
            UIButtonMessage message = expandToggleButton.gameObject.AddComponent<UIButtonMessage>();
            message.target = this.gameObject;
            message.functionName = "ExpandClicked";
            message.trigger = UIButtonMessage.Trigger.OnClick;
        }
        if (expandRegButton)
        {
            UIButtonMessage message = expandRegButton.gameObject.AddComponent<UIButtonMessage>();
            message.target = this.gameObject;
            message.functionName = "ExpandClicked";
            message.trigger = UIButtonMessage.Trigger.OnClick;
        }
        if (buyButton)
        {
            UIButtonMessage message = buyButton.gameObject.AddComponent<UIButtonMessage>();
            message.target = this.gameObject;
            message.functionName = "BuyClicked";
            message.trigger = UIButtonMessage.Trigger.OnClick;
        }
        if (equipButton)
        {
            UIButtonMessage message = equipButton.gameObject.AddComponent<UIButtonMessage>();
            message.target = this.gameObject;
            message.functionName = "EquipClicked";
            message.trigger = UIButtonMessage.Trigger.OnClick;
        }




        // Original heights are saved once so SetUnselected can restore exact positions.
        // SetUnselected reads this array in the same order as objectsToShiftOnExpand.
        objectsToShiftOrigHeight = new float[objectsToShiftOnExpand.Length];
        int i = 0;
        foreach (GameObject shiftableObject in objectsToShiftOnExpand)
        {
            objectsToShiftOrigHeight[i++] = shiftableObject.transform.localPosition.y;
        }
    }

    /// <summary>
    /// After the base repaint, syncs the check mark and collapses the row. The exception is right
    /// after buying a consumable or upgrade, when the row stays as it is. It then hides the buy
    /// button for achievement unlocks and maxed mounts.
    /// </summary>
    public override void UpdateButtonState(StoreItem item, bool onPurchase = false)
    {
        base.UpdateButtonState(item, onPurchase);

        if (storeManager.isEquipped(storeItem))
        {
            MarkAsEquipped();
        }
        else
        {
            MarkAsUnequipped();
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
        
        CheckMountBuyable();

    }

    void CheckMountBuyable()
    {
        // hide the buy button for mounts
        if (storeItem is MountItem)
        {
            MountItem mountItem = (MountItem)storeItem;
            if (mountItem.mountUpgrade != null && mountItem.mountUpgrade.IsMaxed())
            {
                buyButton.gameObject.SetActiveRecursively(false);
            }
        }
    }

    #region event management
    protected virtual void StoreItemClicked()
    {
        if (storeManager.dialog.gameObject.active)
        {
            return;
        }


        SetSelected(true);
        HandleBuyClick();
    }
    void ExpandClicked()
    {
        if (storeManager.dialog.gameObject.active)
        {
            return;
        }

        // When collapsed, SetSelected(false) previews without equipping and collapses whichever
        // button was selected before.
        if (!isExpanded)
        {
            SetSelected(false);
            hideUntilExpandOBj.SetActiveRecursively(true);

            // hide the buy button for mounts
            if (storeItem is MountItem)
            {
                MountItem mountItem = (MountItem)storeItem;
                if (mountItem.mountUpgrade != null && mountItem.mountUpgrade.IsMaxed())
                {
                    buyButton.gameObject.SetActiveRecursively(false);
                }
            }

            expandToggleButton.transform.localScale = expandedSize;

            if (expandToggleIcon != null)
            {
                expandToggleIcon.transform.localScale = expandedSize;
            }

            foreach (GameObject shiftableObject in objectsToShiftOnExpand)
            {
                float newHeight = shiftableObject.transform.localPosition.y + fullButtonHeight - closedButtonHeight - yAdjustmentFactor;
                shiftableObject.transform.localPosition = new Vector3(shiftableObject.transform.localPosition.x, newHeight, shiftableObject.transform.localPosition.z);
            }

            expandIcon.SetActiveRecursively(false);

            if (!storeItem.IsBuyable() || storeItem.unlockWithAchievement != null)
            {
                buyButton.gameObject.SetActiveRecursively(false);
            }
            if (!storeItem.isEquippable() || storeItem.isEquipped())
            {
                equipButton.gameObject.SetActiveRecursively(false);
            }

            isExpanded = true;
            //clicking again closes it
        }
        else
        {
            // deslect the button
            SetUnselected(false);
        }
        
        // Runs after both expanding and collapsing so the list can reposition rows for the new
        // height.
        itemsList.ListItemResized();
    }

    /// <summary>
    /// Does not call the base version, so the shared selection and the click state are left as they
    /// are. The unequipping flag only clears the check mark.
    /// </summary>
    public override void SetUnselected(bool unequipping)
    {
        if (unequipping)
        {
            MarkAsUnequipped();
        }

        hideUntilExpandOBj.SetActiveRecursively(false);
        expandToggleButton.transform.localScale = normalSize;

        if (expandToggleIcon)
        {
            expandToggleIcon.transform.localScale = normalSize;
        }

        int i = 0;
        foreach (GameObject shiftableObject in objectsToShiftOnExpand)
        {

            // Restores from the saved height rather than subtracting the expand offset, so
            // repeated collapses don't drift.
            float newHeight = objectsToShiftOrigHeight[i++];
            if (shiftableObject == nameTextOverlay.gameObject && !(storeItem is UpgradeItem))
            {
                newHeight += nameYAdjustNoProgress;
            }

            shiftableObject.transform.localPosition = new Vector3(shiftableObject.transform.localPosition.x, newHeight, shiftableObject.transform.localPosition.z);
        }
        // The expand icon is re-shown only when the row itself is active.
        if (gameObject.active)
        {
            expandIcon.SetActiveRecursively(true);
        }

        isExpanded = false;
        
        if (itemsList != null)
        {
            itemsList.ListItemResized();
        }
    }
    
    void BuyClicked()
    {
        HandleBuyClick();
    }

    /// <summary>
    /// Equips with sound and collapses the row. The check mark is shown only if the store confirms
    /// the equip.
    /// </summary>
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
    /// <summary>
    /// An equipped item has nothing left to equip, so the equip button is hidden while the check
    /// mark shows.
    /// </summary>
    void MarkAsEquipped()
    {
        equippedCheck.active = true;

        equipButton.gameObject.SetActiveRecursively(false);
    }

    void MarkAsUnequipped()
    {
        equippedCheck.active = false;
    }
    #endregion
}
