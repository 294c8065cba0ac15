/*
 * Builds the store's scrolling list of item buttons from the shared StoreItemLoader list. Items
 * are filtered by category or subcategory, visibility, price data, settings and duplicate product
 * names. LoadListItems always unloads first, returning each header, button and container to its
 * pool, then LoadStoreButtons rebuilds the list between a top and a bottom buffer row and inserts
 * a header container whenever the subcategory changes. Headers, buttons and containers come from
 * pools filled in Awake under a hidden parent below the list, and new ones are created when a pool
 * runs dry. After a load, or on the first Update after enabling, the table is repositioned and the
 * list collider is refit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StoreAchievementItemList : AbstractItemsList
{
	/////////////////////////////////////////////////////////////////
	// init
	/////////////////////////////////////////////////////////////////

	public StorePopupManager parentStorePopupManager;
	public GameObject listItemObj;
	public UIDraggablePanel list;
	public float verticalSpacingBetweenButtons = 0.03f;
	/// <summary>
	/// Category filter, consulted only while useCategories is true.
	/// </summary>
	private List<StoreManager.CategoryType> myCategories = new List<StoreManager.CategoryType>();
	private bool useCategories;
	/// <summary>
	/// Subcategory of the most recent header row; an item gets a new header only when its non-blank
	/// subcategory differs from this.
	/// </summary>
	private string lastCategory = string.Empty;

	public List<HeaderItem> headerObjectPool;

	public List<ItemButton> buttonObjectPool;
	public List<GameObject> containerPool;
	/// <summary>
	/// Initial pool sizes; pools grow past these because objects created on an empty pool are
	/// returned to it on unload.
	/// </summary>
	private static int headerObjectStartCount = 8;
	private static int buttonObjectStartCount = 24;
	private static int containerStartCount = 32;
	/// <summary>
	/// Inactive parent under the list that holds every pooled object while it is unused.
	/// </summary>
	private GameObject poolParent;

	/// <summary>
	/// Null means no subcategory filter is applied.
	/// </summary>
	private List<string> mySubCategories;

	/// <summary>
	/// Maps each store item to the button shown for it during the current load; cleared on every
	/// unload.
	/// </summary>
	private Dictionary<StoreItem, ItemButton> itemButtonInstances = new Dictionary<StoreItem, ItemButton>();
	public ItemButton itemButtonPrefab;
	public HeaderItem categoryHeaderObj;

	private WWW www;
	private AssetBundleRequest gameObjectRequest;
	/// <summary>
	/// Set on enable so the resize runs on the next Update instead of inside OnEnable.
	/// </summary>
	private bool resizeCollider;

	/// <summary>
	/// Every container parented under the list, in the order added, including buffers and headers;
	/// UnloadListItems walks this to return objects to the pools.
	/// </summary>
	private List<GameObject> listContainerObjects = new List<GameObject>();

	private void Awake()
	{
		InitObjectPools();
	}

	private void Start()
	{
		StoreManager.instance.RegisterBuyableItemList(this);
	}
	private void OnEnable()
	{
		if (poolParent != null)
		{
			// Pooled objects stay hidden even if enabling the list re-activated them.
			poolParent.SetActiveRecursively(false);
		}
		resizeCollider = true;
	}
	private void Update()
	{
		if (resizeCollider)
		{
			resizeCollider = false;
			ListItemResized();
		}
	}
	public override void UnloadListItems()
	{
		UtilScript.Log("Unloading store item list...");

		itemButtonInstances.Clear();

		foreach (GameObject go in listContainerObjects)
		{
			if (go != null)
			{
				// iMax is read once, and each return reparents the child to poolParent, so the
				// next child moves to index 0 and GetChild(0) reaches every original child.
				for (int i = 0, iMax = go.transform.GetChildCount(); i < iMax; i++)
				{
					var child = go.transform.GetChild(0);
					var headerItem = child.GetComponent<HeaderItem>();
					if (headerItem != null)
					{
						ReturnHeaderItemToPool(headerItem);
						continue;
					}

					var itemButton = child.GetComponent<ItemButton>();
					if (itemButton != null)
					{
						ReturnButtonToPool(itemButton);
					}
				}
				ReturnContainerToPool(go);
			}
		}
		listContainerObjects.Clear();
		// Hides all pooled objects at once after the return calls.
		poolParent.SetActiveRecursively(false);
	}

	public override void CancelLoad()
	{
		isCanceled = true;
	}

	/// <summary>
	/// Checked before each item in LoadStoreButtons, and cleared at the start and end of every
	/// load.
	/// </summary>
	private bool isCanceled;

	/// <summary>
	/// Loads the list items of the passed set of categories.
	/// </summary>
	/// <param name="categories"> Categories to filter by </param>
	public override void LoadListItemsByCategory(params StoreManager.CategoryType[] categories)
	{
		useCategories = true;
		myCategories.Clear();
		myCategories.AddRange(categories);
		// Clearing the subcategory filter lets the category filter alone decide.
		mySubCategories = null;

		LoadListItems();
	}

	public override void LoadListItemsBySubCategory(string[] someSubCategories){
		// Subcategory filtering replaces category filtering rather than combining with it.
		useCategories = false;
		myCategories.Clear();
		mySubCategories = new List<string>();
		foreach (string subCategory in someSubCategories)
		{
			mySubCategories.Add(subCategory);
		}

		LoadListItems();
	}
	/// <summary>
	/// Loads all list items of all categories.
	/// </summary>
	public override void LoadListItems(List<int> predefinedList = null)
	{
		// Unloading first keeps old containers from staying under the list beside the new ones.
		UnloadListItems();
		LoadStoreButtons();
	}

	public override void ResetIsLoading()
	{
		//Store needs no reset
	}

	private void LoadStoreButtons()
	{
		list.ResetPosition();
		isCanceled = false;

		// Null differs from any subcategory, so the first item with a non-blank subcategory always
		// gets a header.
		lastCategory = null;
		List<string> itemsAdded = new List<string>();
		typeToEquipped.Clear();
		storeItemButtons = new List<ItemButton>();

		var loadedItems = StoreItemLoader.instance.GetStoreItems();
		// GetStoreItems returns null while the loader is loading, so this repeats until it gets a
		// list.
		while (loadedItems == null)
		{
			loadedItems = StoreItemLoader.instance.GetStoreItems();
		}

		int containerIndex = 0;
		// The running index prefixes container names; the top buffer takes index 0.
		AddBufferObject(containerIndex + "_TopBuffer");
		containerIndex++;
		// Sorts the loader's own shared list in place, so the order comes from StoreItem's
		// comparison and persists for later callers.
		loadedItems.Sort();

		foreach (var item in loadedItems)
		{
			if (isCanceled)
			{
				break;
			}


			if (!item.isVisible)
			{
				continue;
			}

			if (item is ProductBundle && !StarterBundleTimeTracker.ShouldDisplay())
				continue;
			
			// Items whose fetched price entry is marked invisible are hidden; items with no price
			// entry are kept.
			if (FetchPrices.GetProdNameToPrice != null && FetchPrices.GetProdNameToPrice.ContainsKey(item.productKey) && !FetchPrices.GetProdNameToPrice[item.productKey].isVisible)
			{
				continue;
			}

			if (useCategories && !myCategories.Contains(item.myCategory))
			{
				continue;
			}
			if (mySubCategories != null && !mySubCategories.Contains(item.subCategory))
			{
				continue;
			}
			if (item.isNoAds)
			{
				// The No Ads item shows only when the showNoAds setting is 1, defaulting to 0, and
				// No Ads has not been bought.
				var isNoAdsEnabled = FetchSettings.GetInstance.GetSetting<int>(0, "showNoAds") == 1;
				if (!isNoAdsEnabled || InventoryManager.instance.IsNoAdsPurchased())
				{
					continue;
				}
			}
			if (itemsAdded.Contains(item.productName))
			{
				continue;
			}

			// The name is recorded before the Offers and Facebook checks, so later items with the
			// same name stay skipped even when this one is dropped.
			itemsAdded.Add(item.productName);

			// Remove the Offers option if offers are unavailable.
			if (item.actionType == StoreItem.ActionType.Offers && OfferwallManager.GetAvailability() == OfferwallManager.Availability.None)
				continue;
			// Remove the Facebook Connect option if it isn't available.
			if (item.actionType == StoreItem.ActionType.FacebookConnect)
			{
				if (SocialManager.instance.EverConnectedToFB())
					continue;
				if (!SocialManager.instance.FacebookRewardEnabled())
					continue;
			}

			#region SubCategoryHeaderCreation
			// Show a header object when the category changes.
			if (categoryHeaderObj != null && item.subCategory != null && item.subCategory.Trim().Length > 0 && item.subCategory != lastCategory)
			{
				var go = GetContainerFromPool();
				lastCategory = item.subCategory;
				var headerObj = GetHeaderItemFromPool();
				if (headerObj.headerText != null)
				{
					headerObj.headerText.text = lastCategory;
				}
				var pos = headerObj.transform.position;
				// The container takes the header's position, which GetHeaderItemFromPool set to
				// the list's position, before the header is parented into it.
				go.transform.position = headerObj.transform.position;
				headerObj.transform.parent = go.transform;
				UtilScript.SetLayerRecursively(headerObj.gameObject, list.gameObject.layer);
				go.transform.parent = list.transform;
				headerObj.transform.localPosition = Vector3.zero;
				// Shifts the header 0.53 to the left and moves it to the list's depth.
				headerObj.transform.position = new Vector3(headerObj.transform.position.x + -0.53f, headerObj.transform.position.y, list.transform.position.z);

				go.name = containerIndex + go.name;

				containerIndex++;

				listContainerObjects.Add(go.gameObject);

				if (lastCategory.Contains("Toy Upgrades"))
				{ //HACK to get Captain Beard to display
					lastCategory = item.subCategory;
					headerObj = GetHeaderItemFromPool();
					if (headerObj.headerText != null)
					{
						// This second header goes into the same container, scaled to 70% height
						// and its text to 70% width; ReturnHeaderItemToPool restores both scales
						// from the prefab.
						headerObj.transform.localScale = new Vector3(1f, .70f, 1f) * categoryHeaderObj.transform.localScale.x;
						headerObj.headerText.transform.localScale = new Vector3(.7f, 1f, 1f) * categoryHeaderObj.headerText.transform.localScale.x;
						headerObj.headerText.text = "[FFFF00]Max Toys Out for unlimited use!";
					}
					// Placed 0.1 below and 0.53 left of the first header's original position.
					headerObj.transform.position = pos + new Vector3(-0.53f, -.1f, 0);

					headerObj.transform.parent = go.transform;
					UtilScript.SetLayerRecursively(headerObj.gameObject, list.gameObject.layer);
					go.transform.parent = list.transform;

					// The extra header uses up an index even though it adds no container.
					containerIndex++;
				}
			}
			#endregion

			var storeItem = item;
			if (!storeItem.isVisible)
			{
				continue;
			}

			if (FetchPrices.GetProdNameToPrice != null && FetchPrices.GetProdNameToPrice.ContainsKey(storeItem.productKey) && !FetchPrices.GetProdNameToPrice[storeItem.productKey].isVisible)
			{
				continue;
			}
			var itemContainer = GetContainerFromPool();
			ItemButton itemButton = null;

			if (storeItem == null)
			{
				break;
			}

			if (!itemButtonInstances.ContainsKey(storeItem))
			{
				itemButton = GetButtonFromPool();

				itemButtonInstances.Add(storeItem, itemButton);
			}
			else
			{
				itemButton = itemButtonInstances[storeItem];
				itemButton.gameObject.SetActiveRecursively(true);
				itemButton.UpdateButtonState(storeItem, false);
			}

			itemButton.name = storeItem.productName;
			itemButton.transform.parent = itemContainer.transform;
			// Puts the button 0.1 in front of its container along z.
			itemButton.transform.localPosition = new Vector3(0, 0, -0.1f);

			// If this is the "Connect to facebook" button, scale it down a little,
			// because the assets were designed to be bigger than the other option
			// textures, so we don't want to scale them to match as it would make
			// them look pixelated.
			if (item.actionType == StoreItem.ActionType.FacebookConnect)
			{
				itemButton.buttonIconSprite.transform.localScale = itemButton.buttonIconSprite.transform.localScale * 0.9f;
				foreach (Transform t in itemButton.buttonIconSprite.transform)
				{
					// Dividing children by 0.9 cancels the parent's shrink: a child at scale 1
					// becomes about 1.111, times 0.9 gives 1.0, so only the icon itself appears
					// smaller.
					t.localScale = t.localScale / 0.9f;
				}
			}

			itemButton.InitWith(storeItem, this, parentStorePopupManager);

			itemContainer.name = containerIndex + itemButton.name + "Container";

			if (StoreManager.instance.isEquipped(storeItem))
			{
				itemButton.SetSelected(true,false);
			}

			storeItemButtons.Add(itemButton);
			listContainerObjects.Add(itemContainer.gameObject);
			itemButton.transform.parent = itemContainer.transform;
			UtilScript.SetLayerRecursively(itemContainer.gameObject, list.gameObject.layer);
			UtilScript.SetLayerRecursively(itemButton.gameObject, list.gameObject.layer);
			itemContainer.transform.parent = list.transform;
			// Keeps the container's x and y but places it at the list's depth.
			itemContainer.transform.position = new Vector3(itemContainer.transform.position.x, itemContainer.transform.position.y, list.transform.position.z);

			containerIndex++;
		}
		isCanceled = false;
		// The count includes the top buffer and headers: a buffer, one header and four items give
		// 6, so dragging is turned off if the content fits.
		if (list && containerIndex < 7)
		{
			list.disableDragIfFits = true;
		}

		// The bottom buffer takes the final index.
		AddBufferObject(containerIndex + "_BottomBuffer");
		ListItemResized();

		list.ResetPosition();

		if (onFinishedLoading != null)
			onFinishedLoading();
	}

	/// <summary>
	/// Called to refresh the panel draggable, after loading is complete or when everything gets its sizing adjust
	/// </summary>
	public override void ListItemResized()
	{
		UITable listTable = list.gameObject.GetComponent<UITable>();
		// Lays out the list's children as a table before the collider is sized around them.
		listTable.Reposition();

		// NGUITools.AddWidgetCollider adds or reuses a box collider sized to the widgets under the
		// list.
		BoxCollider collider = NGUITools.AddWidgetCollider(list.gameObject);
		collider.center = new Vector3(collider.center.x, collider.center.y, 0);
		// Flattens the collider to z 0 with depth 0.01 so it stays a thin plate in the list's
		// plane.
		collider.size = new Vector3(collider.size.x, collider.size.y, 0.01f);
	}

	/// <summary>
	/// Called when exiting the scene
	/// </summary>
	public void QuitScene()
	{
	}

	/// <summary>
	/// Adds a buffer object to the start and end of the loaded item list
	/// </summary>
	/// <param name="name"> Name of container </param>
	private void AddBufferObject(string name)
	{
		// A container holding an empty header serves as a spacer row at either end of the list.
		var go = GetContainerFromPool();
		var headerObj = GetHeaderItemFromPool();
		go.transform.position = list.transform.position;
		// Unlike header rows, this sets headerText without a null check, so the header prefab must
		// have headerText assigned.
		headerObj.headerText.text = string.Empty;
		headerObj.transform.parent = go.transform;
		headerObj.transform.localPosition = Vector3.zero;
		listContainerObjects.Add(go);
		go.name = name;

		go.transform.parent = list.transform;
	}

	/// <summary>
	/// Runs from Awake, so list, categoryHeaderObj and itemButtonPrefab must already be assigned
	/// before the object wakes.
	/// </summary>
	void InitObjectPools()
	{
		headerObjectPool = new List<HeaderItem>();
		buttonObjectPool = new List<ItemButton>();
		containerPool = new List<GameObject>();

		poolParent = new GameObject("Pool Parent");
		poolParent.transform.parent = list.transform;

		for (int i = 0; i < headerObjectStartCount; i++)
		{
			var headerItem = Instantiate(categoryHeaderObj) as HeaderItem;
			headerItem.transform.position = (list.transform.position);
			headerItem.transform.parent = poolParent.transform;
			headerItem.gameObject.name = "HeaderObj_" + i;
			headerItem.gameObject.SetActiveRecursively(false);
			headerObjectPool.Add(headerItem);
		}

		for (int i = 0; i < buttonObjectStartCount; i++)
		{
			var itemButton = Instantiate(itemButtonPrefab) as ItemButton;
			itemButton.transform.position = (list.transform.position);
			itemButton.transform.parent = poolParent.transform;
			itemButton.gameObject.name = "ItemButton_" + i;
			itemButton.gameObject.SetActiveRecursively(false);
			buttonObjectPool.Add(itemButton);
		}

		for (int i = 0; i < containerStartCount; i++)
		{
			var container = new GameObject();
			container.layer = list.gameObject.layer;
			container.transform.position = (list.transform.position);
			container.transform.parent = poolParent.transform;
			container.gameObject.name = "Container_" + i;
			container.active = false;
			containerPool.Add(container);
		}
	}

	HeaderItem GetHeaderItemFromPool()
	{
		if (headerObjectPool.Count > 0)
		{
			// Takes from the front and detaches from poolParent so the caller can parent it under
			// a container.
			var headerItem = headerObjectPool[0];
			headerObjectPool.RemoveAt(0);
			headerItem.gameObject.SetActiveRecursively(true);
			headerItem.transform.parent = null;
			headerItem.transform.position = list.transform.position;
			return headerItem;
		}
		else
		{
			// A fresh instance skips the activation and placement done for pooled ones; it joins
			// the pool when returned.
			return Instantiate(categoryHeaderObj) as HeaderItem;
		}
	}

	ItemButton GetButtonFromPool()
	{
		if (buttonObjectPool.Count > 0)
		{
			var itemButton = buttonObjectPool[0];
			buttonObjectPool.RemoveAt(0);
			itemButton.gameObject.SetActiveRecursively(true);
			itemButton.transform.parent = null;
			itemButton.transform.position = list.transform.position;
			return itemButton;
		}
		else
		{
			return Instantiate(itemButtonPrefab) as ItemButton;
		}
	}

	GameObject GetContainerFromPool()
	{
		if (containerPool.Count > 0)
		{
			var container = containerPool[0];
			containerPool.RemoveAt(0);
			container.gameObject.active = true;
			container.transform.parent = null;
			container.transform.position = list.transform.position;
			return container;
		}
		else
		{
			// A fresh container gets the default layer and position; callers set the layer only on
			// item containers.
			return new GameObject();
		}
	}

	void ReturnHeaderItemToPool(HeaderItem item)
	{
		if (item.headerText != null)
		{
			item.headerText.text = string.Empty;
			// Restores scales from the prefab, undoing the smaller scaling applied to the Toy
			// Upgrades note header.
			item.transform.localScale = categoryHeaderObj.transform.localScale;
			item.headerText.transform.localScale = categoryHeaderObj.headerText.transform.localScale;
			item.transform.localPosition = list.transform.position;
		}
		// Names are numbered by the pool's size at return time.
		item.gameObject.name = "HeaderObj_" + headerObjectPool.Count;
		item.transform.parent = poolParent.transform;
		item.gameObject.active = false;
		headerObjectPool.Add(item);
	}

	void ReturnButtonToPool(ItemButton button)
	{
		button.transform.position = list.transform.position;
		button.transform.parent = poolParent.transform;
		button.name = "ItemButton_" + buttonObjectPool.Count;
		button.gameObject.active = false;
		buttonObjectPool.Add(button);
	}

	void ReturnContainerToPool(GameObject container)
	{
		container.transform.position = list.transform.position;
		// Resets scale so a reused container starts unscaled.
		container.transform.localScale = Vector3.one;
		container.transform.parent = poolParent.transform;
		container.name = "Container_" + containerPool.Count;
		container.gameObject.active = false;
		containerPool.Add(container);
	}
}
