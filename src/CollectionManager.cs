/*
 * Runs the collection screen as a single instance. It loads every Collectable from Resources,
 * records in KeychainPrefs which streaker and death-type pairs are unlocked, and pages the list
 * one cell at a time. Opening the screen resets the page to 0 and asks CollectionItemList to spawn
 * rows. The left and right buttons and the end of a drag move curIndex, then SpringToPosition
 * eases the list to that cell and HandleButtonActivity hides the arrow at either end.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using com.brinerex.mint;
using MiniJSON;

public class CollectionManager : MonoBehaviour {
	public delegate void OnBackClicked();
	
	public CollectionItemList scrollListObject;
	
	// main menu button names
	public UIButton backButton;
	public UIButton leftButton;
	public UIButton rightButton;
	private int curIndex = 0;
	private int maxIndex;
	private float yOffset;
	
	public bool enableScrollButtons = false;
	
	public float springStrength = 2f;
	
	// received from caller
	public OnBackClicked backClickDelegate;
	public GameObject panelParent;
	public GenericDialog dialog;
	public UILabel gemsCountText;
	private GameHud gameHud;
	
	public List<Collectable> allCollectables = new List<Collectable>();
	
	public static bool collectionIsActive = false;
	
	public static CollectionManager instance;
	public static CollectionManager GetInstance
    {
      get
      {
        return instance;
      }
    }
	
	void Awake()
	{							
		// The manager's own world height, used by OnDragFinished as the zero point for the list's
		// position.
		yOffset = transform.position.y;
		
		if(instance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		instance = this;			
		
		if(backButton)
		{
			UIButtonMessage message = backButton.gameObject.AddComponent<UIButtonMessage>();
			message.target = gameObject;
			message.functionName = "BackButtonOnClick";
			message.trigger = UIButtonMessage.Trigger.OnClick;
		}
		if(leftButton)
		{
			UIButtonMessage message = leftButton.gameObject.AddComponent<UIButtonMessage>();
			message.target = gameObject;
			message.functionName = "LeftButtonOnClick";
			message.trigger = UIButtonMessage.Trigger.OnClick; 
		}
		
		if(rightButton)
		{
			UIButtonMessage message = rightButton.gameObject.AddComponent<UIButtonMessage>();
			message.target = gameObject;
			message.functionName = "RightButtonOnClick";
			message.trigger = UIButtonMessage.Trigger.OnClick; 
		}
		
		LoadCollectables();

        scrollListObject.GetComponent<UIDraggablePanel>().onDragFinished = OnDragFinished;
	}
	
	void Start()
	{		
		gameHud = GameHud.GetInstance;
		if(gemsCountText)
            InventoryManager.instance.RegisterConsumableText(InventoryManager.ComsumableType.Coins, gemsCountText);
	}
	
	void LoadCollectables()
	{
		UnityEngine.Object[] allCollectableObjects = Resources.LoadAll("CollectionItems", typeof(Collectable));
		allCollectables.Clear();
		foreach(UnityEngine.Object itemObj in allCollectableObjects)
		{	
			Collectable item = ((Collectable)itemObj);
			// A missing streaker is only logged; the item is still added to the list.
			if(string.IsNullOrEmpty(item.validStreaker))
			{
				UtilScript.LogError("Collectable is missing a valid streaker: " + item.name);
			}
			allCollectables.Add(item);
		}
		// Index of the last page; with no collectables this is -1.
		maxIndex = allCollectables.Count - 1;
	}
	
	public Collectable FindCollectable(string streaker, GameOverScript.DeathType deathType)
	{
		foreach(Collectable item in allCollectables)
		{
			// Returns the first match in load order; a streaker of "Any" matches every streaker
			// but still needs the same death type.
			if(item.validStreaker == streaker || item.validStreaker == "Any")
			{
				if(deathType == item.myDeathType)
				{
					return item;
				}
			}
		}
		return null;
	}
	
	public bool IsCollectionUnlocked(Collectable collectable)
	{	
		// Collectables with the same streaker and death type share this key, so unlocking one
		// unlocks both.
		string keychainKey = "col_" + collectable.validStreaker + "_" + collectable.myDeathType + "_unlocked";
		if(KeychainPrefs.HasKey( keychainKey ) )
		{	
			int unlocked = KeychainPrefs.GetInt( keychainKey) ;
			if(unlocked > 0)
			{   
				return true;
			}
			return false;   
		}
		return false;		
	}
	
	
	public bool MarkCollectionCompleted(Collectable collectable)
	{
		// cache collection unlock
		string keychainKey = "col_" + collectable.validStreaker + "_" + collectable.myDeathType + "_unlocked";
		
		KeychainPrefs.SetInt(keychainKey, 1 );

		// The result says whether the whole collection is now unlocked, not whether this call
		// changed anything.
		foreach(Collectable item in allCollectables)
		{
			if(!IsCollectionUnlocked(item))
			{
				return false;
			}
		}
		return true;
	}
	
	public void SetCollectionActive(bool active)
	{
		curIndex = 0;
		enableScrollButtons = true;
		
		if(active)
		{				
			if(panelParent)
			{
				panelParent.SetActiveRecursively(true);
			}
			
			FLIPCallbacks.HwBackButtonPressed = BackButtonOnClick;

			collectionIsActive = true;			
			FinishedAnimatingToActive();
		}
		else
		{
			GameHud.GetInstance.BringMainMenuBackIn();
			if(panelParent)
			{
				panelParent.SetActiveRecursively(false);
			}
			
			scrollListObject.UnloadListItems();
		}		
		
		// The page was reset to 0 above, so the left arrow is hidden; the right arrow is left as
		// it was.
		leftButton.gameObject.SetActiveRecursively(false);
	}
	
	private void FinishedAnimatingToActive()
	{
		scrollListObject.LoadListItems();
	}
	private void FinishedAnimatingToInactive()
	{
		if(panelParent)
		{
			panelParent.SetActiveRecursively(false);
		}

		collectionIsActive = false;
	}
	
	void BackButtonOnClick() 
	{            
		UtilScript.Log("Back clicked!");
		
		// Turns off the right arrow's button component before the screen closes.
		rightButton.enabled = false;
		
		SetCollectionActive(false);		
		GameHud.GetInstance.CloseStore(false);
	}
	
	void LeftButtonOnClick()
	{
		if(enableScrollButtons){
			gameHud.PlayButtonSound();
			// There is no bounds check here: HandleButtonActivity hides the left arrow at 0 and
			// the right arrow at maxIndex, which keeps clicks within 0 to maxIndex.
			curIndex --;
			SpringToPosition();
			HandleButtonActivity();
		}
	}
	
	void RightButtonOnClick()
	{
		if(enableScrollButtons) {
			gameHud.PlayButtonSound();
			curIndex ++;
			SpringToPosition();
			HandleButtonActivity();
		}
	}
	
	void HandleButtonActivity()
	{
		if(curIndex == 0) {
			leftButton.gameObject.SetActiveRecursively(false);
		} else {
			leftButton.gameObject.SetActiveRecursively(true);		
		}
		
		if(curIndex == maxIndex) {
			rightButton.gameObject.SetActiveRecursively(false);
		}else{
			rightButton.gameObject.SetActiveRecursively(true);		
		}
	}
	
	void OnDragFinished()
	{
		float curY = scrollListObject.transform.position.y - yOffset;
		float maxY = maxIndex * scrollListObject.GetComponent<UIGridOffset>().cellHeight;
		
		// Drops outside 0 to maxY do not snap; only the arrows are updated. For example, with
		// maxIndex 4 and cellHeight 100, curY 230 gives 230 / 400 = 0.575, times 4 = 2.3, which
		// rounds to page 2 and springs to local y 200.
		if(curY >= 0f && curY <= maxY)
		{
			float prct = curY / maxY;
			prct *= maxIndex;
			
			curIndex = Mathf.RoundToInt(prct);
			
			SpringToPosition();
		}
		
		HandleButtonActivity();
	}
	
	private void SpringToPosition()
	{
		float newY = curIndex * scrollListObject.GetComponent<UIGridOffset>().cellHeight;
		// Only y changes; x and z are kept from the list's current local position.
		SpringPanel.Begin(scrollListObject.gameObject, new Vector3(scrollListObject.transform.localPosition.x, newY, scrollListObject.transform.localPosition.z), springStrength);
	}
	
	void FixedUpdate()
	{
	}
}
