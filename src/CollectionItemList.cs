/*
 * Builds the scrolling collection list as a single instance. Each load clears the grid and spawns
 * one row per collectable held by CollectionManager, one row every 0.016 seconds, then turns the
 * manager's scroll buttons back on. Rows take the manager's layer, and the grid offset is asked to
 * reposition after each row is added.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CollectionItemList : AbstractItemsList {
	public GameObject listItemObj;
	public UIDraggablePanel list;
	private UIGridOffset gridOffset;
	private CollectionManager collectionManager;
	public static CollectionItemList instance;
	public ItemButton itemButtonPrefab;
	
	public float verticalSpacingBetweenButtons = 0.03f;

    void Awake()
	{
		// Only the first instance survives; later copies destroy their own GameObject, so instance
		// points at the list that ran Awake first.
		if(instance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		instance = this;
		
		gridOffset = list.GetComponent<UIGridOffset>();
	}
	
		
	// Use this for initialization
	void Start () {
	}
	
	public override void UnloadListItems()
	{
		// Destroy is deferred to the end of the frame, so children keep their indices while this
		// loop walks them.
		int count = list.transform.GetChildCount();
		for(int i = 0; i < count; i++)
		{
			Destroy(list.transform.GetChild(i).gameObject);
		}
	}
	
	public override void LoadListItemsByCategory(params StoreManager.CategoryType[] categories)
	{
	
	}
	
	public override void LoadListItems(List<int> predefinedList = null)
	{
		StartCoroutine(LoadListItemsAsync(predefinedList));
	}
	
	IEnumerator LoadListItemsAsync(List<int> predefinedList)
	{
		// Without a CollectionListItem on the prefab no row could be filled, so the load stops
		// before clearing anything.
		if(listItemObj.GetComponent<CollectionListItem>() == null)
		{
			UtilScript.LogError("I don't recognize the Item Obj prefab specified on CollectionItemList, must be a CollectionListItem ");
			yield break;
		}
		
		storeItemButtons = new List<ItemButton>();
		int childCount = list.transform.GetChildCount();		
		for(int i = 0; i < childCount; i++)
			Destroy(list.transform.GetChild(i).gameObject);	

		bool first = true;
		foreach(Collectable item in CollectionManager.instance.allCollectables)
		{	
						
			GameObject itemSlot = NGUITools.AddChild(list.gameObject, listItemObj);
			CollectionListItem itemSlotPanel = itemSlot.GetComponent<CollectionListItem>();
			itemSlotPanel.UpdateWithCollectable(item, list);
			UtilScript.SetLayerRecursively(itemSlot.gameObject, CollectionManager.instance.gameObject.layer);
			UtilScript.SetLayerRecursively(itemSlotPanel.gameObject, CollectionManager.instance.gameObject.layer);
			gridOffset.repositionNow = true;
			// The scroll position is reset once, after the first row exists, rather than after
			// every row.
			if(first)
			{
				first = false;
				list.ResetPosition();
			}
			yield return new WaitForSeconds(.016f);
		}
				
		collectionManager = CollectionManager.GetInstance;
		if(collectionManager)
		{
			collectionManager.enableScrollButtons = true;
		}
	}

}
