/*
 * Store button that adds a second action button next to the usual controls. When the item's action
 * type is None, UpdateButtonState hides that button. Otherwise a click opens the offer wall,
 * prompts a Facebook connect, or falls back to the normal buy handling. After a connect, an active
 * store popup is refreshed.
 */
using UnityEngine;

public class ItemButtonWithNonBuyable : ItemButton
{
	
	public UIButton doItButton;
	// Use this for initialization
	void Awake()
	{
		base.Awake();
	}
	protected void Start()
	{
		base.Start();
		storeManager = StoreManager.instance;
	}
	
	public override void UpdateButtonState( StoreItem item,
											bool onPurchase = false )
	{
		try{
		base.UpdateButtonState(item,onPurchase);
			if(item.actionType == StoreItem.ActionType.None )
			{
				if(doItButton)
					doItButton.gameObject.SetActiveRecursively(false);
			}
		}
		catch{
			UtilScript.LogError("ItemButtonWithNonBuyable - UpdateButtonState failed.");
		}
		
	}
	
	void DoItClicked()
	{
		Debug.Log ("Do It clicked");
		switch( storeItem.actionType )
		{
			case StoreItem.ActionType.Offers:
				GameHud.GetInstance.offerwallDialog.Show();
				break;
	
			case StoreItem.ActionType.FacebookConnect:
				SocialManager.instance.PromptFbConnect(FBConnected);
				break;
			
			default:
				HandleBuyClick();
				break;
		}
	}
	
	void FBConnected()
	{
		if( storePopupManager != null && storePopupManager.gameObject.active == true )
		{
			storePopupManager.RefreshAfterFBConnect();
		}
	}
}
