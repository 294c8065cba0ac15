/*
 * Turns a click into select-then-buy. The first click selects, equips and previews the item in
 * BUY_STATE without purchasing, and a second click deselects it. Any buy request goes straight to
 * a real-money in-app purchase.
 */
using UnityEngine;
using P31RestKit;

//This class handles updating/drawing buttons within the store
public class ItemButtonSelectThenBuy : ItemButton
{
    #region event management

    protected virtual void StoreItemClicked()
    {
        if (storeManager.dialog.gameObject.active)
        {
            return;
        }

        
        if (IsCurrentlySelected())
        {
            SetUnselected(false);
        }
        else
        {
            SetSelected(true);
            SetState(BUY_STATE);
            UtilScript.Log("HandleBuy skipped on this type of button");
        }
    }

    // invoked when the item's buy/equip/whatever methods are invoked
    public override void HandleBuyClick()
    {
        // Skips the base routing entirely, so state, equipping, achievements and in-game currency
        // are not checked here.
        if (InAppPurchaseManager.instance)
        {
            currentPurchaseType = InventoryManager.PurchaseType.RealCash;
            
            InAppPurchaseManager.instance.StartPurchase(
                storeItem,
                PurchaseComplete,
                PurchaseCanceled,
                null);
        }
        else
        {
            UtilScript.LogError("InAppPurchaseManager needs to be added to scene!");
        }
    }
    #endregion
}
