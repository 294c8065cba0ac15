/*
 * Drives a slide-up store panel. Each Activate variant logs a store-opened analytics event,
 * records what to show in categoryToLoad and subCategoryToLoad, and opens the panel through
 * SetStoreActive. PostActivateHook asks the item list to load that selection, and
 * OnListFinishedLoading then refreshes balances and affordability and hides the loading panel.
 * Currency buttons open a second instance, inAppStore, while category buttons cancel and reload
 * the list in place. Closing clears the subcategories, the static origin and the loaded items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class StorePopupManager : SlideUpPanelScript 
{
	public AbstractItemsList scrollListObject;
	/// <summary>
	/// A separate StorePopupManager for in-app purchases, which the currency buttons open instead
	/// of this panel.
	/// </summary>
	public StorePopupManager inAppStore;
	
	public UIButton buyBucksButton;
	public UIButton buyGemsButton;
	public UIButton buySpinsButton;
	public UIButton earnBucksButton;
	public UIButton buySelectedItemButton;
	
	public UICheckbox allCategoryButton;
	public UICheckbox streakerCategoryButton;
	public UICheckbox mountCategoryButton;
	public UICheckbox pwrUpCategoryButton;
	public UICheckbox gameModeCategoryButton;
	public UICheckbox funModeCategoryButton;
	
	public GameObject loadingPanel;

    /// <summary>
    /// None makes PostActivateHook load categoriesToInclude. Any other value loads that category,
    /// unless subCategoryToLoad is set.
    /// </summary>
    private StoreManager.CategoryType categoryToLoad = StoreManager.CategoryType.None;
	public StoreManager.CategoryType[] categoriesToInclude;
	public UILabel titleText;
	private string dfltTitle;
	/// <summary>
	/// When non-null, it takes precedence over a non-None category, and it is what ShowingCategory
	/// searches.
	/// </summary>
	private string[] subCategoryToLoad;
	
	public UILabel gemsCountText;
	public UILabel bucksCountText;
	
	public GameObject gemTitle;
	public GameObject buckTitle;
	public GameObject gemTitleText;
	public GameObject buckTitleText;
	/// <summary>
	/// Decides whether the gem or the buck title is shown; the Activate variants set it from the
	/// category or currency.
	/// </summary>
	public InventoryManager.ComsumableType curActive = InventoryManager.ComsumableType.Bucks;

	//Instance variable for who called this store's activate method
	// localytics analytics
	public static string origin = null;

	/// <summary>
	/// UIButtonMessage calls each handler by its method name, so renaming a handler below also
	/// means changing its string here. Buttons left unassigned get no handler.
	/// </summary>
	void Awake()
	{
		if (titleText)
		{
			dfltTitle = titleText.text;
		}

		if (buyBucksButton)
		{
			UIButtonMessage msg = buyBucksButton.gameObject.AddComponent<UIButtonMessage>();
			msg.target = this.gameObject;
			msg.functionName = "BuyBucksButtonOnClick";
			msg.trigger = UIButtonMessage.Trigger.OnClick;
		}

		if (buyGemsButton)
		{
			UIButtonMessage msg = buyGemsButton.gameObject.AddComponent<UIButtonMessage>();
			msg.target = this.gameObject;
			msg.functionName = "BuyGemsButtonOnClick";
			msg.trigger = UIButtonMessage.Trigger.OnClick;
		}

		if (buySpinsButton)
		{
			UIButtonMessage msg = buySpinsButton.gameObject.AddComponent<UIButtonMessage>();
			msg.target = this.gameObject;
			msg.functionName = "BuySpinsButtonOnClick";
			msg.trigger = UIButtonMessage.Trigger.OnClick;
		}
		
		if (earnBucksButton)
		{
			UIButtonMessage msg = earnBucksButton.gameObject.AddComponent<UIButtonMessage>();
			msg.target = this.gameObject;
			msg.functionName = "EarnBucksButtonOnClick";
			msg.trigger = UIButtonMessage.Trigger.OnClick;
		}
		
		if (streakerCategoryButton)
		{
			UIButtonMessage msg = streakerCategoryButton.gameObject.AddComponent<UIButtonMessage>();
			msg.target = this.gameObject;
			msg.functionName = "StreakerCategoryButtonOnClick";
			msg.trigger = UIButtonMessage.Trigger.OnClick;
		}

		if (mountCategoryButton)
		{
			UIButtonMessage msg = mountCategoryButton.gameObject.AddComponent<UIButtonMessage>();
			msg.target = this.gameObject;
			msg.functionName = "MountCategoryButtonOnClick";
			msg.trigger = UIButtonMessage.Trigger.OnClick;
		}
		
		if (allCategoryButton)
		{
			UIButtonMessage msg = allCategoryButton.gameObject.AddComponent<UIButtonMessage>();
			msg.target = this.gameObject;
			msg.functionName = "AllCategoryButtonOnClick";
			msg.trigger = UIButtonMessage.Trigger.OnClick;
		}
		
		if (pwrUpCategoryButton)
		{
			UIButtonMessage msg = pwrUpCategoryButton.gameObject.AddComponent<UIButtonMessage>();
			msg.target = this.gameObject;
			msg.functionName = "PwrUpCategoryButtonOnClick";
			msg.trigger = UIButtonMessage.Trigger.OnClick;
		}
		
		if (gameModeCategoryButton)
		{
			UIButtonMessage msg = gameModeCategoryButton.gameObject.AddComponent<UIButtonMessage>();
			msg.target = this.gameObject;
			msg.functionName = "GameModeCategoryButtonOnClick";
			msg.trigger = UIButtonMessage.Trigger.OnClick;
		}
		
		if (funModeCategoryButton)
		{
			UIButtonMessage msg = funModeCategoryButton.gameObject.AddComponent<UIButtonMessage>();
			msg.target = this.gameObject;
			msg.functionName = "FunModeCategoryButtonOnClick";
			msg.trigger = UIButtonMessage.Trigger.OnClick;
		}
		
		
		if (buySelectedItemButton)
		{
			UIButtonMessage msg = buySelectedItemButton.gameObject.AddComponent<UIButtonMessage>();
			msg.target = this.gameObject;
			msg.functionName = "BuySelectedDelegate";
			msg.trigger = UIButtonMessage.Trigger.OnClick;
		}
	}
	
	
	void Update()
	{
		// Runs only while both titles are active, and once it hides one the condition fails, so it
		// acts again only after both are re-enabled. Coins shows the gem title and Bucks the buck
		// title; any other currency is only logged.
		if (gemTitle && buckTitle && gemTitle.active && buckTitle.active)
		{
			switch (curActive)
			{
			case InventoryManager.ComsumableType.Bucks:
				
				gemTitle.active = false;
				gemTitleText.active = false;
				buckTitle.active = true;
				buckTitleText.active = true;
			
				break;
			case InventoryManager.ComsumableType.Coins:
				gemTitle.active = true;
				gemTitleText.active = true;
				buckTitle.active = false;
				buckTitleText.active = false;
			
				break;
			default:
				UtilScript.Log("Why are we here? - StorePopupManager");
				break;
			}
		}
	}
	
	void Start()
	{
		// The currency delegate is registered before base.Start runs. The count labels are handed
		// to InventoryManager only if they are assigned.
		InventoryManager.instance.AddConsumableChangeDelegate(CurrencyChanged);
		base.Start();
		if (gemsCountText)
		{
			InventoryManager.instance.RegisterConsumableText(InventoryManager.ComsumableType.Coins, this.gemsCountText);
		}
		if (bucksCountText)
		{
			InventoryManager.instance.RegisterConsumableText(InventoryManager.ComsumableType.Bucks, this.bucksCountText);
		}
	}
	
	public void KillLoad() 
	{
		scrollListObject.ResetIsLoading();
	}

	protected override void CheckButtonsForAvailability()
	{
	}

	/// <summary>
	/// Reruns the list load for the current selection without reopening the panel.
	/// </summary>
	public void RefreshAfterFBConnect()
	{
		PostActivateHook();
	}

	private void CurrencyChanged() 
	{
	}


	/// <summary>
	/// Builds a space-separated list with a trailing space; for example, InGameCurrency and
	/// InAppSpins give "InGameCurrency InAppSpins ".
	/// </summary>
	private string GetCategoriesString()
	{
		string categories = string.Empty;
		for( int i = 0; i < categoriesToInclude.Length; i++ ) {
			categories += (categoriesToInclude[i].ToString() + " ");
		}
		return categories;
	}


	/// <summary>
	/// Opens the store on its default set: category None and no subcategories, so PostActivateHook
	/// loads categoriesToInclude. The hardware back button is routed to BackButtonOnClick. The
	/// event logs the origin plus coin and buck balances, bucketed by thousands and by tens.
	/// </summary>
	public void Activate(string origin = "undefined", bool fromMainMenu = false)
	{
		this.panelParentRoot.SetActiveRecursively( true ); //this is needed to turn on colliders before preloading
		
		FLIPCallbacks.HwBackButtonPressed = new FLIPCallbacks.HwBackButtonPressedDelegate( BackButtonOnClick );

		// set the origin
		StorePopupManager.origin = origin; // there are various origins, defined in here, but passed in from outside
		StatsTracking.logEvent("Store Opened", 
		                   new string[]{	"Origin", "Categories", "SubCategories", "Gems", "Bucks"}, 
		                   new string[]{	origin,    GetCategoriesString(), "not specified", 
		             StatsTracking.ToRange(InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins), StatsTracking.rangesInThousands), 
		             StatsTracking.ToRange(InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Bucks), StatsTracking.rangesInTens)});
		StatsTracking.CommitLogTransaction();
		
		cameFromMainMenu = fromMainMenu;
		subCategoryToLoad = null;
		categoryToLoad = StoreManager.CategoryType.None;
		if (titleText)
		{
			titleText.text = dfltTitle;
		}
		
		SetStoreActive();
	}
	
	/// <summary>
	/// Bucks maps to the premium currency category and every other currency to InAppCurrency.
	/// curActive is set after Activate, so the passed currency overrides the value Activate derived
	/// from the category.
	/// </summary>
	public void ActivateForCurrency(string origin, InventoryManager.ComsumableType currency)
	{
		if (currency == InventoryManager.ComsumableType.Bucks)
		{
			Activate(origin, StoreManager.CategoryType.InAppPremiumCurrency);
		}
		else
		{
			Activate(origin, StoreManager.CategoryType.InAppCurrency);
		}
		
		curActive = currency;
	}
	
	/// <summary>
	/// Unlike the other Activate variants, this one does not activate panelParentRoot first. subCat
	/// must hold at least one entry, since subCat[0] is read. If that entry contains neither text,
	/// curActive keeps its previous value; if it contains both, Bucks wins because it is checked
	/// last.
	/// </summary>
	public void ActivateWithSubCategory(string origin, string[] subCat, float offscreenX = 2.2f, bool fromMainMenu = false)
	{
		// set the origin
		StorePopupManager.origin = origin; // there are various origins, defined in here, but passed in from outside
		// localytics analytics
		StatsTracking.logEvent("Store Opened", 
		                   new string[]{	"Origin", "Categories", "SubCategories", "Gems"}, 
		                   new string[]{	origin,    GetCategoriesString(), string.Join(",",subCat), 
		             StatsTracking.ToRange(InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins), StatsTracking.rangesInThousands)});
		StatsTracking.CommitLogTransaction();
		
		this.categoryToLoad = StoreManager.CategoryType.SubCategories;
		
		if(subCat[0].Contains("Gems"))
		{
			this.curActive = InventoryManager.ComsumableType.Coins;
		}
		
		if(subCat[0].Contains("Bucks"))
		{
			this.curActive = InventoryManager.ComsumableType.Bucks;
		}
		
		cameFromMainMenu = fromMainMenu;
		this.subCategoryToLoad = subCat;
		if (titleText)
		{
			titleText.text = dfltTitle;
		}
		
		SetStoreActive(offscreenX);
	}

	/// <summary>
	/// Coins becomes active only for InAppCurrency, and every other category shows bucks. A
	/// non-null subCat makes PostActivateHook load those subcategories instead of the category, and
	/// a null title restores the default title.
	/// </summary>
	public void Activate(string origin, StoreManager.CategoryType categoryType, string title = null, bool fromMainMenu = false, string[] subCat = null)
	{
		this.panelParentRoot.SetActiveRecursively( true ); //this is needed to turn on colliders before preloading

		// set the origin
		StorePopupManager.origin = origin; // there are various origins, defined in here, but passed in from outside
		// localytics analytics
		StatsTracking.logEvent("Store Opened", 
		                   new string[]{	"Origin", "Categories", "SubCategories", "Gems"}, 
		                   new string[]{	origin,    categoryType.ToString(), "not specified", 
					                    StatsTracking.ToRange(InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins), StatsTracking.rangesInThousands)});
		StatsTracking.CommitLogTransaction();
		
		cameFromMainMenu = fromMainMenu;
		if (titleText)
		{
			if (title != null)
			{
				titleText.text = title;
			}
			else
			{
				titleText.text = dfltTitle;
			}
		}
		if(categoryType == StoreManager.CategoryType.InAppCurrency)
		{
			this.curActive = InventoryManager.ComsumableType.Coins;
		}
		else 
		{
			this.curActive= InventoryManager.ComsumableType.Bucks;
		}
		
		this.subCategoryToLoad = subCat;
		this.categoryToLoad = categoryType;
		
		SetStoreActive(2.2f);
	}

	/// <summary>
	/// Hides the loading panel after 1.5 seconds whether or not the list has finished;
	/// OnListFinishedLoading also hides it when loading ends.
	/// </summary>
	IEnumerator RemoveLoadingEarly()
	{
		yield return new WaitForSeconds(1.5f); // shorter wait time than the full list loading

		if (loadingPanel)
		{
			this.loadingPanel.SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// A None category always loads categoriesToInclude, even if subcategories are set. For any
	/// other category, subcategories win over the single category.
	/// </summary>
	protected override void PostActivateHook() 
	{
		if(categoryToLoad == StoreManager.CategoryType.None) 
		{
			scrollListObject.LoadListItemsByCategory(this.categoriesToInclude);
		}
		else if( subCategoryToLoad != null ) 
		{
			scrollListObject.LoadListItemsBySubCategory( subCategoryToLoad );
		}
		else 
		{
			scrollListObject.LoadListItemsByCategory(new StoreManager.CategoryType[] { categoryToLoad });
		}
	}

	private void OnListFinishedLoading() 
	{
		// Balances are refreshed before affordability is recomputed against them.
		StoreManager.instance.UpdateConsumableValues();
		scrollListObject.UpdateAffordability();
		if(loadingPanel) 
		{
			loadingPanel.SetActiveRecursively(false);
		}
    }
	
	/// <summary>
	/// The finished-loading callback is reassigned on every opening, before the panel is shown.
	/// scrollListObject must be a StoreAchievementItemList or the cast below throws, and
	/// DetachChildren unparents the list's current children.
	/// </summary>
	private void SetStoreActive(float offscreenX = 2.2f)
	{
		OfferwallManager.Instance.ExplicitCheckForNewCurrency();
		scrollListObject.onFinishedLoading = new AbstractItemsList.OnFinishedLoading(OnListFinishedLoading);
        
		SetPanelActive(offscreenX);
		
		((StoreAchievementItemList)scrollListObject).list.transform.DetachChildren();

		UntoggleAll();
		StartCoroutine(RemoveLoadingEarly());
		
		// Only an opening on the in-game currency category resets the HUD's store check count.
		if (categoryToLoad == StoreManager.CategoryType.InGameCurrency)
		{
			GameHud.GetInstance.ResetStoreCheckCount();
		}
	}
	
	/// <summary>
	/// origin is static, so clearing it here also clears whatever any other instance set.
	/// </summary>
	protected override void CleanupOnClose()
	{
		subCategoryToLoad = null;
		origin = null;
		scrollListObject.UnloadListItems();
	}
	
	/// <summary>
	/// Exact, case-sensitive match against the current subcategories. Returns false when none are
	/// set, as after an opening by category or after closing.
	/// </summary>
	public bool ShowingCategory(string cat)
	{
		if (subCategoryToLoad == null)
		{
			return false;
		}
		List<string> tmpList = new List<string>();
		tmpList.AddRange(subCategoryToLoad);
		return tmpList.Contains(cat);
	}
	
	/// <summary>
	/// Does nothing if the gem subcategory is already shown. Otherwise it plays the button sound if
	/// a delegate is set and opens inAppStore on gem-related subcategories, with an offscreen X of
	/// 1.5 instead of the 2.2 default. The first entry contains Gems, so coins become the active
	/// currency there.
	/// </summary>
	protected void BuyGemsButtonOnClick()
	{
		if (ShowingCategory("Gems"))
		{
			return;
		}
		UtilScript.Log("Buy Gems clicked!");
		if (this.playButtonSoundDel != null)
		{
			playButtonSoundDel();
		}
		inAppStore.ActivateWithSubCategory("Store More Gems", 	new string[]{"Gems", "No Ads", "Special Offers", "Starter Bundles"}, 1.5f);
	}

	/// <summary>
	/// Same flow as BuyGemsButtonOnClick, but for bucks; the first entry contains Bucks, so
	/// ActivateWithSubCategory makes bucks the active currency.
	/// </summary>
	protected void BuyBucksButtonOnClick()
	{
		if (ShowingCategory("Bucks"))
		{
			return;
		}
		UtilScript.Log("Buy Bucks clicked!");
		if (this.playButtonSoundDel != null)
		{
			playButtonSoundDel();
		}
		inAppStore.ActivateWithSubCategory("Store More Bucks", 	new string[]{"Bucks", "No Ads", "Special Offers", "Starter Bundles"}, 1.5f);
	}

	/// <summary>
	/// Opens inAppStore with no ShowingCategory check and no button sound.
	/// </summary>
	protected void BuySpinsButtonOnClick()
	{
		UtilScript.Log("Buy Spins clicked!");
		inAppStore.Activate("Store More Spins", StoreManager.CategoryType.InAppSpins, "Get More Spins");
	}
	
	/// <summary>
	/// Coins and Bucks open inAppStore on their purchase category, and any other currency does
	/// nothing.
	/// </summary>
	public void TriggerBuyCurrencyDialog(InventoryManager.ComsumableType currencyType) {
		if(currencyType == InventoryManager.ComsumableType.Coins) 
		{
			inAppStore.Activate("Not Enough >", StoreManager.CategoryType.InAppCurrency, "Not Enough >!");
		}
		else if(currencyType == InventoryManager.ComsumableType.Bucks) 
		{
			inAppStore.Activate("Not Enough [", StoreManager.CategoryType.InAppPremiumCurrency, "Not Enough [!");
		}
	}
	
	/// <summary>
	/// Only shows an OK dialog, and only when dialog is assigned.
	/// </summary>
	private void EarnBucksButtonOnClick()
	{
		UtilScript.Log("Earn Bucks clicked!");
		if (dialog != null)
		{
			dialog.ShowOk("Not Implemented", "Earn more currency not currently implemented", "Shucks", null);
		}
	}

	/// <summary>
	/// Every button reporting itself selected gets HandleBuyClick, not just the first. If none
	/// does, a dialog asks the user to pick one.
	/// </summary>
	private void BuySelectedDelegate()
	{
		UtilScript.Log("Buy Now clicked!");
		bool found = false;

		for (int i = 0; i < scrollListObject.storeItemButtons.Count; i ++)
		{
			ItemButton tmpButton = scrollListObject.storeItemButtons[i];
			if (tmpButton.IsCurrentlySelected())
			{
				tmpButton.HandleBuyClick();
				found = true;
			}
		}
		
		if (!found)
		{
			dialog.ShowOk("Nothing Selected", "Please select an item from the list to purchase", "Ok", null);
		}
	}
	
	/// <summary>
	/// Shared first step of every category handler. It cancels any list load still running before
	/// the handler starts a new one, then untoggles and plays the select sound.
	/// </summary>
	private void CategoryButtonOnClick()
	{
		scrollListObject.CancelLoad();
		UntoggleAll();
		
		GameHud.GetInstance.PlayButtonSound();//play select sound
	}

	private void StreakerCategoryButtonOnClick()
	{
		CategoryButtonOnClick();
		scrollListObject.LoadListItemsBySubCategory(new string[] { "Streakers" } );
		UtilScript.Log("streaker clicked!");
	}

	private void MountCategoryButtonOnClick()
	{
		CategoryButtonOnClick();
		// Mounts span two subcategories, which are loaded together.
		scrollListObject.LoadListItemsBySubCategory(new string[] { "Toy Rides", "Toy Upgrades" });
		UtilScript.Log("mount clicked!");
	}

	private void AllCategoryButtonOnClick()
	{
		CategoryButtonOnClick();
		// The all button loads the InGameCurrency category rather than categoriesToInclude.
		scrollListObject.LoadListItemsByCategory(new StoreManager.CategoryType[] { StoreManager.CategoryType.InGameCurrency });
		UtilScript.Log("all clicked!");
	}

	private void PwrUpCategoryButtonOnClick()
	{
		CategoryButtonOnClick();
		scrollListObject.LoadListItemsBySubCategory(new string[] {"Single Use", "Powerups"});
		UtilScript.Log("pwrUp clicked!");
	}

	private void GameModeCategoryButtonOnClick()
	{
		CategoryButtonOnClick();
		scrollListObject.LoadListItemsBySubCategory(new string[] { "Difficulty" });
		UtilScript.Log("game modes clicked!");
	}

	private void FunModeCategoryButtonOnClick()
	{
		CategoryButtonOnClick();
		scrollListObject.LoadListItemsBySubCategory(new string[] { "Fun Stuff" });
		UtilScript.Log("special modes clicked!");
	}

	private void UntoggleAll()
	{
	}
}
