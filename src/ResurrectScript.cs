/*
 * Runs the continue-after-death panel. Awake wires the buttons to handler methods by name, and
 * OnEnable shows either the resurrects held or the in-game price. The resurrect handler spends a
 * held resurrect first, otherwise pays the price in the product's currency, and otherwise opens
 * the store for that currency. A successful resurrect revives the player, returns to the game
 * panel, hides this panel and logs a stats event, while declining ends the game.
 */
using UnityEngine;

public class ResurrectScript : MonoBehaviour {
	
	public UILabel distanceText;
	public UILabel scoreText;
	public UIButton resurrectButton;
	public UILabel resurrectText;
	public StorePopupManager inAppStore;
	public UIButton noThanksButton;
	public GameHud gameHud;
	public UIPanel myStateInteractivePanel;
	private int cost;

	public UIButton moreGemsButton;
	public UILabel moreGemsText;
	
	
	private PlayerController player;
	FetchPrices fetchPrices;
	StoreItem resurrectProduct;
	
	void Awake(){
		player = Singleton<PlayerController>.GetInstance;	
		fetchPrices = FetchPrices.GetInstance;
		
		
		UIButtonMessage buttonMessage;		
		if(noThanksButton)
		{
			buttonMessage = noThanksButton.gameObject.AddComponent<UIButtonMessage>();
			buttonMessage.target = gameObject;
			buttonMessage.functionName = "NoThanksButtonOnClick";
			buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
		}
		
		if(resurrectButton)
		{
			buttonMessage = resurrectButton.gameObject.AddComponent<UIButtonMessage>();
			buttonMessage.target = gameObject;
			buttonMessage.functionName = "ResurrectButtonOnClick";
			buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
		}
		
		if(moreGemsText)
		{
			// The gems button label is registered with the Bucks consumable so it follows that
			// balance.
			InventoryManager.instance.RegisterConsumableText(InventoryManager.ComsumableType.Bucks, moreGemsText);
		}
		else
		{
			UtilScript.LogError("ResurrectScript - moreGemsText not set, Resurrect's inApp store button will not update correctly!");
		}
		
		if(moreGemsButton)
		{
			buttonMessage = moreGemsButton.gameObject.AddComponent<UIButtonMessage>();
			buttonMessage.target = gameObject;
			buttonMessage.functionName = "MoreGemsButtonOnClick";
			buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
		}
	
	}
	
	void OnEnable(){	
		// Fetch Pure, latest prices
		StoreManager.instance.UpdateConsumableValues();
		player = Singleton<PlayerController>.GetInstance;
		if(GameHud.GetInstance != null) {
			scoreText.text = ((int)GameHud.GetInstance.currScore).ToString();
		}
		
		// Give 0 coins just to update the display and anything else listening!
		InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Coins, 0, InventoryManager.TransactionType.Earned);
		int resurrectCount = InventoryManager.instance.GetItemCount( InventoryManager.ComsumableType.Resurrects );
		
		// resurrectProduct is fetched only when no resurrects are held, and the purchase branch of
		// ResurrectButtonOnClick uses the product fetched then.
		if(resurrectCount > 0){
			resurrectText.text = "You have " + resurrectCount + "\nresurrects remaining";
		}
		else
		{
			resurrectProduct = StoreManager.instance.GetProduct("Resurrects");

			string bucksColorHex = "[" + NGUITools.EncodeColor(new Color(0.666666667f, 1f, 0.33333334f, 1f)) + "]";
			
			// The price line takes a bucks colour tag only when the product is bought with Bucks.
			if(resurrectProduct.GetCurrencyUsed() == InventoryManager.ComsumableType.Bucks)
			{
				resurrectText.text = "Continue your game for\n[" + bucksColorHex +  fetchPrices.resurrectInGameCost;
			}
			else
			{
				resurrectText.text = "Continue your game for\n>  " + fetchPrices.resurrectInGameCost;
			}
		}
	}
	
	/// <summary>
	/// Declining hides this panel before ending the game for good, then plays the click.
	/// </summary>
	private void NoThanksButtonOnClick(){
		
		myStateInteractivePanel.gameObject.SetActiveRecursively(false);
		player.GameOverForReals();
		gameHud.PlayButtonSound();
	}
	
	private void ResurrectButtonOnClick(){
		
		gameHud.PlayButtonSound();
		
		if(InventoryManager.instance.GetItemCount(InventoryManager.ComsumableType.Resurrects ) > 0){
			// The held resurrect is deducted before reviving, and the stats event records distance
			// bucketed by the five-hundred ranges.
			InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Resurrects, -1, InventoryManager.TransactionType.Spent);
			
			player.Resurrect();
			GameHud.GetInstance.ShowPanel(GameHud.Panels.GUIPanel);
			myStateInteractivePanel.gameObject.SetActiveRecursively(false);
			
			
			StatsTracking.logEvent("Resurrect",new string[] { "Distance","Type" },
				new string[] {  StatsTracking.ToRange(player.GetDistance(),StatsTracking.rangesInFiveHun),"From Inventory" });
			StatsTracking.CommitLogTransaction();
		}
		else
		{
			// Pays on the fly when the balance covers the price: with a cost of 5, a balance of 7
			// spends 5 and leaves 2, while a balance of 3 opens the store instead.
			int currencyCount = (int)InventoryManager.GetConsumableCount(resurrectProduct.GetCurrencyUsed());
			
			if(currencyCount >= fetchPrices.resurrectInGameCost)
			{
				
				// The purchase is reported with the amount set against the matching currency type
				// before the balance is reduced.
				FLIPCurrencyValues currencyValues = new FLIPCurrencyValues();
				if(resurrectProduct.GetCurrencyUsed() == InventoryManager.ComsumableType.Bucks)
				{
					currencyValues.SetAmount((int) InventoryManager.CurrencyType.Bucks, (int) fetchPrices.resurrectInGameCost);
				} 
				else if((int)resurrectProduct.GetCurrencyUsed() == (int) InventoryManager.ComsumableType.Coins){
					currencyValues.SetAmount( (int) InventoryManager.CurrencyType.Coins , (int)fetchPrices.resurrectInGameCost);
				}
			
				FLIPHandler.ReportVirtualItemPurchase( "Resurrect", currencyValues );
				InventoryManager.instance.AddItemCount(resurrectProduct.GetCurrencyUsed(), -(int)(fetchPrices.resurrectInGameCost), InventoryManager.TransactionType.Spent);
				
				
				player.Resurrect();
				
				
				GameHud.GetInstance.ShowPanel(GameHud.Panels.GUIPanel);
				myStateInteractivePanel.gameObject.SetActiveRecursively(false);
				
				StatsTracking.logEvent("Resurrect",new string[] { "Distance","Type" },
					new string[] {  StatsTracking.ToRange(player.GetDistance(), StatsTracking.rangesInFiveHun),
					"Bought On the Fly" });
				StatsTracking.CommitLogTransaction();
				
			}
			else 
			{
				if(resurrectProduct.GetCurrencyUsed() == InventoryManager.ComsumableType.Bucks)
				{
					inAppStore.ActivateForCurrency("Resurrect Not Enough Bux", resurrectProduct.GetCurrencyUsed());
				}
				else
				{
					inAppStore.ActivateForCurrency("Resurrect Not Enough Gems", resurrectProduct.GetCurrencyUsed());
				}
			}
		}
	}
	private void MoreGemsButtonOnClick()
	{
		gameHud.PlayButtonSound();
		
		string[] extraTabs = new string[4];

		extraTabs[0] = "Bucks";
		extraTabs[1] = "No Ads";
		extraTabs[2] = "Special Offers";
		extraTabs[3] ="Starter Bundles";
		
		
		// Opens the in-app currency category on the Bucks tab, with the four extra tabs listed.
		inAppStore.Activate("Resurrect More Bucks", StoreManager.CategoryType.InAppCurrency,"Bucks",false, extraTabs);
	}
}
