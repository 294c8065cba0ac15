/*
 * Drives one store entry. InitWith binds a StoreItem and its list, then UpdateButtonState repaints
 * the price, name, description, overlays, progress bars and inventory text from StoreManager and
 * InventoryManager, and picks a click state. Clicks on the buy button reach DoItClicked, and
 * HandleBuyClick routes each click by state and item kind to equipping, an achievement dialog, an
 * in-game-currency purchase or an in-app purchase. Successful purchases end in PurchaseComplete,
 * which records the purchase, reselects and re-equips, then repaints this button, the list and,
 * for upgrades, the related item's button. A static field holds the one selected button across all
 * instances, and the list's typeToEquipped holds one equipped button per equip type.
 */
using UnityEngine;
using System.Collections.Generic;

using P31RestKit;

//This class handles updating/drawing buttons within the store

public class ItemButton : MonoBehaviour
{
	/// <summary>
	/// Click states held in currentState. HandleBuyClick ignores clicks in MAXED_OUT_STATE and
	/// EQUIPPED_STATE, and SetState remaps requested states for upgrade and consumable items.
	/// </summary>
	protected const int DEFAULT_STATE = 0;
	protected const int EQUIPPED_STATE = 1;
	protected const int BUY_STATE = 2;
	protected const int MAXED_OUT_STATE = 3;
	protected const int UPGRADE_STATE = 4;
	protected const int BUY_CONSUMABLE_STATE = 5;

	/// The text to show in the equip/activate button when not owned
	public string defaultStateString = "Activate";
	/// what does the 'already equipped'/'already active' state say ("Equipped")
	public string equippedStateString = "Equipped";
	/// what does the 'Not owned' state say ("Buy Now")
	public string notOwnedStateString = "Unlock";
	public string upgradeStateString = "Upgrade";
	public string maxedOutStateString = "Maxed Out";
    public string buyNowStateString = "Buy Now";

	//Drag a guy out here
	public GameObject iconBG;
    public GameObject iconBGlocked;
	public UIButton buyButton;
	/// defines how the button handles the click
	protected int currentState;
	public UILabel inventoryText;
	public UILabel nameTextOverlay;
	public UILabel descTextOverlay;
	public UILabel defaultOverlay;

	/// our background text that says how much we cost
	public UILabel priceText;
	public GameObject priceOverlay;
	public GameObject unlockOverlay;
	/// says if we're on sale!
	public GameObject saleOverlay;
	/// used to hilight a button when it's the item being previewed
	public GameObject selectedOverlay;
	/// on sale, featured, etc
	public GameObject featuredOverlay;
	/// how much do I cost
	public UISprite buttonIconSprite;
	/// a reference to the item we're representing
	public StoreItem storeItem;
	/// <summary>
	/// Starts at regularPrice in InitWith. UpdateButtonState recomputes it only while the item is
	/// neither default nor owned, and a non-positive value hides the price overlay.
	/// </summary>
	protected int currentPrice;

	public UILabel saleTextOverlay;

	public GameObject progressBarOverlay;
	public UIFilledSprite progressBar;

	public GameObject progressBarOverlay2;
	public UIFilledSprite progressBar2;

	protected StoreManager storeManager;
	protected StorePopupManager storePopupManager;
	public AbstractItemsList itemsList;
	public UISprite backgroundSprite;
	/// <summary>
	/// Shared by every ItemButton, subclasses included, so at most one button in the store is
	/// selected at a time. SetSelected replaces it and the base SetUnselected clears it.
	/// </summary>
	static ItemButton currentlySelected;

	/// <summary>
	/// Set just before a purchase completes and passed to purchaseAndEquipItem in PurchaseComplete,
	/// so it must match the path HandleBuyClick took.
	/// </summary>
	protected InventoryManager.PurchaseType currentPurchaseType;

	/// <summary>
	/// When true, UpdatePriceText stops writing priceText, so an InAppPriceDisplay on the same
	/// object owns the label.
	/// </summary>
	public bool priceTextExternallyControlled;

	protected void Awake()
	{
		// Sale text starts hidden. UpdateButtonState shows it again only for consumables that are
		// on sale and have a sale description.
		if (saleTextOverlay)
		{
			saleTextOverlay.gameObject.active = false;
		}
	}

	protected void Start()
	{
		storeManager = StoreManager.instance;

		if (buyButton)
		{
            // Adds an NGUI UIButtonMessage so a click on the buy button sends DoItClicked to this
            // object.
            UIButtonMessage message = buyButton.gameObject.AddComponent<UIButtonMessage>();
            message.target = this.gameObject;
            message.functionName = "DoItClicked";
            message.trigger = UIButtonMessage.Trigger.OnClick;
		}
	}
	
	/// use this to set up an item button to represent an item we're selling
	public void InitWith(StoreItem storeItem, AbstractItemsList list, StorePopupManager parentStorePopup = null)
	{
		itemsList = list;
		this.storeItem = storeItem;
		// Seeds the price with the regular price. UpdateButtonState replaces it with the current
		// price if the item is not owned.
		currentPrice = storeItem.regularPrice;
		// This back-reference lets the item reach the button that displays it.
		storeItem.myButton = this;
		storePopupManager = parentStorePopup;
		
		
		if(descTextOverlay)
		{
			// Limits the description to a single line before its text is set.
			descTextOverlay.lineWidth = 4;
			descTextOverlay.maxLineCount = 1;
			descTextOverlay.text = storeItem.productDesc.Replace("#", string.Empty);
		}
		
		// InitWith can run before Start, which is otherwise where storeManager gets set.
		// UpdateButtonState and UpdateAffordability both need it.
		if(storeManager == null)
		{
			storeManager = StoreManager.instance;
		}
		
		UpdateButtonState(storeItem);

        //check achievements
        if (storeItem.unlockWithAchievement != null && !storeItem.unlockWithAchievement.IsCompleted())
		{
			// An item locked behind an unfinished achievement gets its locked sprite. A zero
			// spriteScale means the sprite keeps its existing scale.
			if (storeItem.buttonIconLocked != null && buttonIconSprite != null)
			{
				buttonIconSprite.spriteName = storeItem.spriteIconLocked;
                if (storeItem.spriteScale != Vector3.zero)
                {
                    buttonIconSprite.transform.localScale = storeItem.spriteScale;
                }
            }
        }
        else if (buttonIconSprite != null)
		{
			buttonIconSprite.spriteName = storeItem.spriteIcon;
            if (storeItem.spriteScale != Vector3.zero)
            {
                buttonIconSprite.transform.localScale = storeItem.spriteScale;
            }
        }

		// override text with apple price
		// Awake() is too late for this to occur
		UpdateAffordability();
		
		// The price display is attached only after the first UpdateButtonState, so that first
		// repaint still writes a price. From then on UpdatePriceText leaves the label alone.
		InAppPriceDisplay priceDisplay = GetComponent<InAppPriceDisplay>();
		if (priceDisplay != null && !string.IsNullOrEmpty(storeItem.appleProductId))
		{
			priceDisplay.ProductIdentifier = storeItem.appleProductId;
			
			// we let the apple helper do the updates
			priceTextExternallyControlled = true;
		}
	}

	public float GetButtonHeight()
	{
		return 0.0f;
	}
	
	public float GetButtonWidth()
	{
		return 0.0f;
	}

	public bool IsCurrentlySelected()
	{
		return currentlySelected == this;
	}

	public void UpdateButtonStateFromList()
	{
		UpdateButtonState(storeItem);
	}
	
	/// <summary>
	/// Rebuilds the whole row from the item and the current store state. Ownership decides whether
	/// a price shows, the achievement lock decides colouring and icon background, the item kind
	/// decides progress bars and click state, and isInventoried decides the count label. Any
	/// exception inside the try is logged and the remaining steps are skipped, but the featured
	/// colouring after the catch still runs. Subclasses read onPurchase.
	/// </summary>
	public virtual void UpdateButtonState(StoreItem item, bool onPurchase = false)
	{
		try
		{
			storeItem = item; // force clear the same item to re-apply state
			
			if (saleTextOverlay)
			{
				saleTextOverlay.gameObject.active = false;
			}
			
            // Only the selected button keeps its highlight.
            if (selectedOverlay != null && ! IsCurrentlySelected())
            {
                selectedOverlay.gameObject.active = false;
            }

            if (!storeItem.isDefault && defaultOverlay != null)
            {
                defaultOverlay.gameObject.active = false;
            }

            // Default and owned items show no price and no sale badge.
            if (storeItem.isDefault || storeManager.isOwned(storeItem))
            {
                UpdatePriceText(string.Empty);
                if (priceOverlay != null) priceOverlay.SetActiveRecursively(false);

                saleOverlay.gameObject.active = false;
            }
            else
            {
				if (!storeItem.isDefault &&  !storeManager.isOwned(storeItem))
				{
					currentPrice = storeItem.GetCurrentPrice(storeManager);
					if (unlockOverlay != null)
					{
						unlockOverlay.SetActiveRecursively(false);
					}
					
					// Price text is chosen in priority order. An achievement lock gives blank text
					// with the unlock overlay shown. Otherwise a fixed priceString is used, then a
					// positive price with an NGUI markup prefix that depends on whether the
					// currency is Bucks, then "FREE!" for zero, and otherwise blank.
					if(storeItem.unlockWithAchievement != null) //check achievements
					{
						priceText.text = string.Empty;
						if (unlockOverlay != null)
						{
							unlockOverlay.SetActiveRecursively(true);
						}
					}
					else if (storeItem.priceString != null && storeItem.priceString.Length > 0)
	                {
	                    UpdatePriceText(storeItem.priceString);
	                }
	                else if (currentPrice > 0)
	                {
	                    if (storeItem.GetCurrencyUsed() == InventoryManager.ComsumableType.Bucks)
	                    {
	                        // For example, a Bucks item at 150 shows the Bucks prefix followed by
	                        // "150". Any other currency gets the second prefix.
	                        UpdatePriceText("[[ffff00]  " + currentPrice);
	                    }
	                    else
	                    {
	                        UpdatePriceText(">[7cfc00]" + currentPrice);
	                    }
	                }
					else if(currentPrice == 0 && !storeItem.subCategory.Contains("Offers"))
					{
						UpdatePriceText("FREE!");
					}
	                else
	                {
	                    UpdatePriceText(string.Empty);
	                }
				}

                if (!storeItem.isFeatured && featuredOverlay != null)
                {
                    featuredOverlay.active = false;
                }

                if (!storeItem.isOnSale)
                {
                    saleOverlay.gameObject.active = false;
                }
            }

			// NGUI colour tags: EncodeColor gives the hex digits, and the brackets turn them into
			// inline markup that recolours the text after it.
			string grey = "[" + NGUITools.EncodeColor(Color.grey) + "]";
			string white = "[" + NGUITools.EncodeColor(Color.white) + "]";
			string red = "[" + NGUITools.EncodeColor(Color.red) + "]";
			
			// An item locked behind an unfinished achievement shows the locked background with a
			// grey name and the locked description. Once the achievement is completed, the item is
			// drawn in white.
			if(descTextOverlay)
			{
				//check achievements
				if (storeItem.unlockWithAchievement != null && !storeItem.unlockWithAchievement.IsCompleted())
				{
					if (iconBG) iconBG.active = false;
					if (iconBGlocked) iconBGlocked.active = true;
					
					if(nameTextOverlay != null)
					{			
						nameTextOverlay.text = grey + storeItem.productName;
					}
					
					descTextOverlay.text = grey + storeItem.GetLockedDescription().Replace("#", string.Empty);
				}
				else
				{
					if (iconBG) iconBG.active = true;
					if (iconBGlocked) iconBGlocked.active = false;
					
					if(nameTextOverlay != null)
					{			
						nameTextOverlay.text = white + storeItem.productName;
					}					
					
					if(!(storeItem is ProductBundle))
					{
						descTextOverlay.text = white + storeItem.productDesc.Replace("#", string.Empty);
					}
					else
					{
						// Bundles append the starter-bundle countdown in red after the
						// description.
						descTextOverlay.text = white + storeItem.productDesc.Replace("#", string.Empty) + red + StarterBundleTimeTracker.TimeLeftString();
					}
					
					if (unlockOverlay != null)
					{
						unlockOverlay.SetActiveRecursively(false);
					}
				}
			}
       
            // Whenever priceOverlay is assigned, a non-positive price hides it and blanks the
            // text. This also clears a "FREE!" label written above.
            if (currentPrice <= 0 && priceOverlay != null)
            {
                priceOverlay.SetActiveRecursively(false);
                UpdatePriceText(string.Empty);
            }
            
            // All progress bars start hidden, and only an UpgradeItem turns one back on below.
            if(progressBar != null) 
			{ 
				progressBar.gameObject.SetActiveRecursively(false); 
			}
			
			if(progressBar2 != null) 
			{ 
				progressBar2.gameObject.SetActiveRecursively(false); 
			}
			
			if(progressBarOverlay != null) 
			{ 
				progressBarOverlay.gameObject.active = false; 
			}
			
			if(progressBarOverlay2 != null) 
			{ 
				progressBarOverlay2.gameObject.active = false; 
			}

			if (storeItem is UpgradeItem)
			{
				UpgradeItem upgradeItem = (UpgradeItem) storeItem;
				// The upgrade level is the inventory count of the upgradable type.
				int currentLevel = InventoryManager.instance.GetItemCount(upgradeItem.upgradableType);

                // Upgrades replace the description with GetDescription, without the colour prefix
                // added above.
                descTextOverlay.text = upgradeItem.GetDescription().Replace("#", string.Empty);

                // The length of levelCosts picks the bar: 6 uses progressBar and 3 uses
                // progressBar2. The fill is the level over the length of levelBoosts, so level 2
                // of 6 boosts gives 0.333.
                if (progressBar != null && upgradeItem.levelCosts.Length == 6)
                {
                    //show progress bar overlays
                    progressBar.gameObject.SetActiveRecursively(true);
					progressBarOverlay.gameObject.active = true;
					float fill = (float)currentLevel / upgradeItem.levelBoosts.Length;
					progressBar.fillAmount = fill;
				}
                else if(progressBar2 != null && upgradeItem.levelCosts.Length == 3) 
				{
                    //show progress bar overlays
                    progressBar2.gameObject.SetActiveRecursively(true);
					progressBarOverlay2.gameObject.active = true;
					float fill = (float)currentLevel / upgradeItem.levelBoosts.Length;
					progressBar2.fillAmount = fill;
				}
				
				// A level below the boost count can still be bought. At or past it, the sale badge
				// and price are hidden and HandleBuyClick ignores clicks.
				if (currentLevel < upgradeItem.levelBoosts.Length)
				{
					currentState = UPGRADE_STATE;
				}
				else
				{
					saleOverlay.gameObject.active = false;
					priceText.gameObject.active = false;
					currentState = MAXED_OUT_STATE;
				}
			}
			else if (storeItem is EquipableItem)
			{
                // Being equipped wins over ownership. An unowned, non-default item needs buying,
                // and anything else is ready to equip.
                if (storeManager.isEquipped(storeItem))
                {
                    SetState(EQUIPPED_STATE);
                }
                else if (!storeManager.isOwned(storeItem) && !storeItem.isDefault)
                {
                    SetState(BUY_STATE);
                }
                else
                {
                    SetState(DEFAULT_STATE);
                }
			}

			else if (storeItem is ConsumableItem)
			{
				// The selected consumable keeps the state it already has, such as BUY_STATE set
				// during a purchase.
				if(!IsCurrentlySelected())
				{
					SetState(BUY_CONSUMABLE_STATE);
				}
				
				//check if item is on sale, and if any sally description
				if(storeItem.isOnSale && saleTextOverlay && storeItem.saleDesc != null && storeItem.saleDesc.Length > 0)
				{
					saleTextOverlay.text = storeItem.saleDesc;
					saleTextOverlay.gameObject.active = true;
				}
			}

			// Non-inventoried items hide the count. A mount whose upgrade is maxed shows "Owned"
			// and hides its price instead of showing a count.
			if (!storeItem.isInventoried && inventoryText != null)
			{
				inventoryText.gameObject.active = false;
			}
			else if (inventoryText != null)
			{
				if (storeItem is MountItem)
				{
					MountItem mountItem = (MountItem) storeItem;
					if (mountItem.mountUpgrade != null)
					{
						if (mountItem.mountUpgrade.IsMaxed())
						{
							priceText.gameObject.active = false;
							inventoryText.text = "Owned";
						}
						else
						{
							inventoryText.text = "You have: " + InventoryManager.instance.GetItemCount(storeItem.productKey).ToString();
						}	
					}
					else
					{
						inventoryText.text = "You have: " + InventoryManager.instance.GetItemCount(storeItem.productKey).ToString();
					}
				}
				else
				{
					inventoryText.text = "You have: " + InventoryManager.instance.GetItemCount(storeItem.productKey).ToString();
				}
			}
		}
		catch
		{
			UtilScript.LogError("ItemButton - UpdateButtonState failed.");
		}
		
		//featured
		if(featuredOverlay != null && featuredOverlay.active)
		{
			// Featured items get black price text. UpdateAffordability skips colouring for
			// featured items, so this colour stays.
			priceText.color = Color.black;
		}
	}

    // refreshes price text to reflect affordability of item
    public void UpdateAffordability()
    {
        // Colours the price by comparing the current price with the store balance, and an equal
        // amount counts as affordable. For example, price 200 against a balance of 150 gives
        // unaffordablePriceColor.
        if (priceText != null)
        {
			if(storeItem.allowPriceColoring && !storeItem.isFeatured)
			{
	            if(storeItem.GetCurrentPrice(storeManager) <= storeManager.GetCurrentBalance())
	            {
	                priceText.color = storeItem.affordablePriceColor;
	            }
	            else
	            {
	                priceText.color = storeItem.unaffordablePriceColor;
	            }
			}
        }
    }

    #region internal
    /// used internally to update price and accounts for whether its
    /// handled externally or whatever
    protected void UpdatePriceText(string newValue)
	{
		// Every price write in this class goes through here, except the blank text for achievement
		// unlocks.
		if (priceTextExternallyControlled == false)
		{
			priceText.text = newValue;
		}
	}
    #endregion
	// called if an item was previewed, but not bought
	// handles state such that "preview" becomes "equip"
	public virtual void SetUnselected(bool unequipping)
	{
		// Returns to DEFAULT_STATE, which SetState remaps for upgrades and consumables. It then
		// drops the highlight and clears the shared selection, whichever button held it.
		SetState(DEFAULT_STATE);

        if (selectedOverlay != null)
        {
            selectedOverlay.active = false;
        }

		currentlySelected = null;
	}

	/// <summary>
	/// Deselects the previous button first through its own SetUnselected override, then takes the
	/// shared selection. It equips the item if asked and always has the store preview it.
	/// </summary>
	public void SetSelected(bool doEquip, bool playSound = false)
	{
		if (currentlySelected != null && currentlySelected != this)
		{
			currentlySelected.SetUnselected(unequipping: false);
		}
		
		currentlySelected = this;

		if (selectedOverlay != null)
		{
			selectedOverlay.active = true;
		}

        if (doEquip)
        {
            EquipItem(playSound);
        }
		
        storeManager.PreviewItem(storeItem);
	}

    // used by the equip and by the consumable buy
    public virtual void EquipItem(bool playSound = false)
	{
		// Only equippable items change anything here.
		if (storeItem.isEquippable())
		{
			EquipableItem eitem = (EquipableItem) storeItem;
			
			// The old entry must be removed before Add, which throws on a duplicate key. If this
			// button was already the entry, it is unselected and then re-added.
			if (itemsList.typeToEquipped.ContainsKey(eitem.equipType()))
			{
				// we're kicking the equipped item out, replacing it with this one
				
				ItemButton currentEquipped = itemsList.typeToEquipped[eitem.equipType()];
				currentEquipped.SetUnselected(true);
				itemsList.typeToEquipped.Remove(eitem.equipType());
			}
			
			itemsList.typeToEquipped.Add(eitem.equipType(), this);
			
			// Persists the equip before switching to EQUIPPED_STATE, which makes HandleBuyClick
			// ignore further clicks.
			storeManager.EquipAndSaveItem(storeItem);
			SetState(EQUIPPED_STATE);
			
			if (playSound)
			{
				SoundManager sound = SoundManager.GetInstance;
				sound.PlaySoundFromResources("Sounds/GUI/SndGUI_Activate", SoundManager.SoundType.GUISounds);
			}
		}
	}
	#region event management

	/// user clicks the store item for any reason
	protected virtual void StoreItemOnClick()
	{
		// Clicks are ignored while the store dialog is open.
		if (storeManager.dialog.gameObject.active)
		{
			return;
		}

		// Selecting first equips and previews the item. When equipping has set EQUIPPED_STATE,
		// HandleBuyClick returns at its first check.
		SetSelected(doEquip: true, playSound: true);
		HandleBuyClick();
	}

	/// invoked when the item's buy/equip/whatever methods are invoked
	public virtual void HandleBuyClick()
	{
        if (currentState == MAXED_OUT_STATE || currentState == EQUIPPED_STATE)
        {
            UtilScript.Log("not handling click as current state is = " + currentState);
            return;
        }

        // Routing order: equippable items are equipped and saved. Achievement-locked items only
        // get an explanation dialog. In-game currency purchases check the balance, and everything
        // else goes to the in-app purchase manager.
        if (storeItem.isEquippable())
        {
            if (storeItem is EquipableItem)
            {
                SetState(EQUIPPED_STATE);
                storeManager.SaveEquippedItem(storeItem);
            }
        }
        else if (storeItem.unlockWithAchievement != null)
        {
            storeManager.dialog.ShowOk("Unlock", "Complete achievement\n'" + storeItem.unlockWithAchievement.achievementName
                                  + "'\n to unlock\n'" + storeItem.productName + "'", "OK", null);
        }
        else if (storeItem.usesInGameCurrency)
        {
            UtilScript.Log("Buy item with in game currency: " + storeItem.productName + "? Current balance is " + storeManager.GetCurrentBalance());

            // Affordability here uses the count of the item's own currency, not the store balance
            // used for colouring. A price of 50 with 40 held opens the buy-currency dialog.
            int itemPrice = storeItem.GetCurrentPrice(storeManager);
            int inventoryPrice = InventoryManager.GetConsumableCount(storeItem.GetCurrencyUsed());
            
			if (itemPrice <= inventoryPrice)
			{
				// BUY_STATE and the purchase type must be set before PurchaseComplete, which
				// passes currentPurchaseType on.
				SetState(BUY_STATE);

				currentPurchaseType = InventoryManager.PurchaseType.InGameCurrency;
				
				PurchaseComplete();
			}
			else if(storePopupManager != null)
			{
				storePopupManager.TriggerBuyCurrencyDialog(this.storeItem.GetCurrencyUsed());
			}
			else
			{
				UtilScript.LogError("Need reference to parent store popup manager to trigger buy bucks dialog?");
			}
		}
		else
		{
			UtilScript.Log("Buy item with real currency: " + storeItem.productName);
			if (InAppPurchaseManager.instance)
			{
				currentPurchaseType = InventoryManager.PurchaseType.RealCash;
				
				// Bundles run their own CompletePurchase before the shared completion. Cancels go
				// to PurchaseCanceled either way.
				if (storeItem is ProductBundle)
				{
					InAppPurchaseManager.instance.StartPurchase(
					storeItem, 
					() => {
						((ProductBundle)storeItem).CompletePurchase();
						PurchaseComplete();
				},
				  ()=> { PurchaseCanceled(); }, 
					null);
				}
				else
				{
					InAppPurchaseManager.instance.StartPurchase(
					storeItem, 
					PurchaseComplete, 
					PurchaseCanceled, 
					null);
				}
			}
			else
			{
				UtilScript.LogError("InAppPurchaseManager needs to be added to scene!");
			}
		}
	}
	#endregion

	#region misc functions

	// Determine button state based on provided price info, current inventory, etc.
	protected void SetState(int state)
	{
		// we want to ensure that we are never anything other than upgrade state
		if (storeItem is UpgradeItem)
		{
			UpgradeItem upgradeItem = (UpgradeItem) storeItem;
			
			// Upgrades ignore the requested state. Below the boost count they are in
			// UPGRADE_STATE, otherwise MAXED_OUT_STATE.
			if (InventoryManager.instance.GetItemCount(upgradeItem.upgradableType) < upgradeItem.levelBoosts.Length)
			{
				currentState = UPGRADE_STATE;
			}
			else
			{
				currentState = MAXED_OUT_STATE;
			}
			return;
		}
		else if (storeItem is ConsumableItem)
		{
			// Consumables stay buyable: any request except BUY_STATE becomes BUY_CONSUMABLE_STATE.
			currentState = BUY_CONSUMABLE_STATE;
			if(state == BUY_STATE)
			{
				currentState = BUY_STATE;
			}
			
			return;
		}
		
		currentState = state;
		switch (state)
		{
		// Only DEFAULT_STATE and EQUIPPED_STATE re-show the icon. BUY_STATE and the other states
		// just record the value.
		case DEFAULT_STATE:
			if(buttonIconSprite != null)
			{
				buttonIconSprite.gameObject.active = true;
			}
		break;
		case BUY_STATE:
		break;
		
		case EQUIPPED_STATE:
			if(buttonIconSprite != null)
			{
				buttonIconSprite.gameObject.active = true;
			}
		break;
		}
	}

	public void PurchaseComplete()
	{
		SoundManager sound = SoundManager.GetInstance;
		sound.PlaySoundFromResources("Sounds/GUI/SndGUI_StoreBuy", SoundManager.SoundType.GUISounds);

		UtilScript.Log("Purchase was successful, update inventory...");
		
		// Records the purchase along the path chosen in HandleBuyClick, then reselects with equip
		// so an equippable purchase becomes active and is previewed.
		storeManager.purchaseAndEquipItem(storeItem, currentPurchaseType);

		SetSelected(doEquip: true);

		// The whole list refreshes affordability because the balance changed. This button is
		// repainted with onPurchase so subclasses can keep it open.
		itemsList.UpdateAffordability();
		UpdateButtonState(storeItem, onPurchase: true);

		//HACK, iterate over our list looking for the item we upgraded
		if (storeItem is UpgradeItem)
		{
			StoreItem relatedItem = ((UpgradeItem) storeItem).relatedStoreItem;
			if (relatedItem != null)
			{
				// Only the first button showing the related item is repainted.
				foreach (ItemButton button in itemsList.storeItemButtons)
				{
					if (button.storeItem == relatedItem)
					{
						button.UpdateButtonState(relatedItem, onPurchase: false);
						break;
					}
				}
			}
		}
	}

	public void PurchaseCanceled()
	{
		//do nothing
	}
	#endregion
	
	// CALLED BY UI 
	public void DoItClicked()
	{
		HandleBuyClick();
	}
}
