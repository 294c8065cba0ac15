/*
 * Builds the scrollable store list. It gathers StoreItem assets from Resources and, when a bundle
 * file is present on disk, from a downloaded asset bundle. It sorts them by display order, creates
 * one button per item under the draggable panel, and preselects the equipped or default item.
 * Start may begin a content download first: downloadingContent keeps LoadButtons away from the
 * bundle file meanwhile, and OnNewContent reloads the list once it is ready. Paging arrows appear
 * only when the rows exceed one page, and their enabled state follows the scroll bar every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;



public class ItemsList : AbstractItemsList 
{
	UIDraggablePanel itemScrollList;
		
	/// <summary>
	/// Row count with two items per row, set in EnableDisableScrollArrows and read by the arrow and
	/// paging logic.
	/// </summary>
	int selectedItemScrollListNumOfRows;
	/// <summary>
	/// Rows that fit on one page; more rows than this make the paging arrows appear.
	/// </summary>
	int selectedItemScrollListRowsPerPage = 5;
	public ItemButton itemButtonPrefab;
	public UIButton prevPageButton;
	public UIButton nextPageButton;
	public float verticalSpacingBetweenButtons = 0.03f;
	List<StoreItem> storeItems;

	private StoreManager storeManager;
	
	private ContentDownloader contentDownloader;
	/// <summary>
	/// True while the downloader is busy. It is set before CheckForNewContent so the first
	/// LoadListItems skips the on-disk bundle, and every downloader callback clears it.
	/// </summary>
	private bool downloadingContent = false;
	
	void Awake () 
	{
	}

	// Use this for initialization
	void Start () 
	{
		storeManager = StoreManager.instance;
		itemScrollList = GetComponent<UIDraggablePanel>();
		
		if (prevPageButton)
		{
			// The page buttons get a UIButtonMessage at runtime, so a click sends the named
			// message to this object.
			UIButtonMessage buttonMessage = prevPageButton.gameObject.AddComponent<UIButtonMessage>();
			buttonMessage.target = gameObject;
		    buttonMessage.functionName = "PrevPageButtonDelegate";
			buttonMessage.trigger =UIButtonMessage.Trigger.OnClick;
		}
		if (nextPageButton)
		{
			UIButtonMessage buttonMessage = nextPageButton.gameObject.AddComponent<UIButtonMessage>();
			buttonMessage.target = gameObject;
		    buttonMessage.functionName = "NextPageButtonDelegate";
			buttonMessage.trigger =UIButtonMessage.Trigger.OnClick;
		}

		// This assumes that the content sources bucket is named the same as the asset bundle
		if( storeManager.DLC_ENABLED() == true && Application.internetReachability != NetworkReachability.NotReachable )
		{
			// Handlers are attached before CheckForNewContent so that events raised during the
			// check reach this list.
			contentDownloader = new ContentDownloader(gameObject, storeManager.DLC_CLOUD_BUCKET());
			contentDownloader.Downloading += OnDownloadProgress;
			contentDownloader.NewContent += OnNewContent;
			contentDownloader.NoNewContent += OnNoNewContent;
			contentDownloader.Failed += OnContentFailed;
			downloadingContent = true;
			contentDownloader.CheckForNewContent();	
		}
		// The list is filled right away with what is already available; OnNewContent fills it
		// again if a download brings more.
		LoadListItems();
	}
	
	public override void UnloadListItems() 
	{
		// Every child of the panel is a button container made by AddButtonsToList, so this removes
		// all buttons.
		int childCount = itemScrollList.transform.GetChildCount();
		for (int i = 0; i < childCount; i++) 
		{
			Destroy(itemScrollList.transform.GetChild(i).gameObject);
		}
	}
	
	void Update () 
	{
		DisableScrollButtonsIfNecessary();
	}
	
	public override void LoadListItemsByCategory(params StoreManager.CategoryType[] categories) 
	{
		// not currently implemented 
	}
	
	public override void LoadListItems(List<int> predefinedList = null) 
	{
		// Old buttons go first, and the panel scrolls back to its start before the coroutine
		// builds the new ones.
		UnloadListItems();
		itemScrollList.ResetPosition();
		StartCoroutine(LoadButtons());
	}
	
	public void DestroyButtons()
	{
		UnloadListItems();
	}
	
	IEnumerator LoadButtons()
	{
		// Both lists start empty on every load, so a reload never keeps items or buttons from the
		// previous one.
		storeItems = new List<StoreItem>();
		storeItemButtons = new List<ItemButton>();
		
		
		UnityEngine.Object[] builtInItems = Resources.LoadAll(storeManager.STORE_ROOT_PATH(), typeof(StoreItem));
		foreach (UnityEngine.Object loadedStoreItemObj in builtInItems)
		{
			storeItems.Add((StoreItem)loadedStoreItemObj);
		}
		
		UtilScript.Log("DLC content available");
		// While this dialog is active the page arrow handlers return early, so paging is blocked
		// during loading.
		storeManager.dialog.ShowNoButtons("Loading","Loading...");
		
		// The bundle file is named after the same root path as the built-in items, with
		// .assetbundle added.
		string path = ContentDownloader.GetContentPath()
			+ "/" + storeManager.STORE_ROOT_PATH() + ".assetbundle";
		
		// The store bundle exists on disk and isn't currently being downloaded
		if(File.Exists(path) && !downloadingContent)
		{
			// Load the Asset Bundle, which is stored on disk, into memory
			// Assets are named by their label
			AssetBundle bundle = null;
			
			//check is for edge case where the file is downloaded asynchronously but this function is called while it is downloaded
			if(!GameConstants.bundles.ContainsKey(path))
			{
				// The first load of this path reads the whole file into memory and creates the
				// bundle, yielding once per frame until the request completes. The result is
				// cached by path in GameConstants.bundles so later reloads reuse it.
				UtilScript.Log("Loading " + path);
				// Read the dang thing!
				FileStream fs = new FileStream(path, FileMode.Open);
				byte[] data = new byte[fs.Length];
				fs.Read(data, 0, data.Length);
				fs.Close();
				
				AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(data);
				while (!request.isDone) {
					yield return 0;
				}
				bundle = request.assetBundle;
				
				// The result is cached even when it is null, so later reloads reach the same error
				// branch.
				GameConstants.bundles.Add(path, bundle);
			}
			else
			{
				bundle = GameConstants.bundles[path];
			}
			
			if (bundle == null) 
			{
				UtilScript.LogError("File '" + Path.GetFileName(path)
					+ "' is not an asset bundle");
			}
			else
			{
				// Downloaded items are appended after the built-in ones; the Sort in
				// AddButtonsToList sets their final order.
				UnityEngine.Object[] objects = bundle.LoadAll(typeof(StoreItem));
				
				foreach (StoreItem downloadedItem in objects)
				{
					if (downloadedItem != null) 
					{
						UtilScript.Log("Adding downloaded button: " + downloadedItem.name);
					 
						storeItems.Add(downloadedItem);
					}
				}
			}
		}
		else
		{
			UtilScript.Log("Already loading (loading=" + downloadingContent + ") or path invalid: " + path);
			storeManager.dialog.Hide();
		}
		// Closes the loading dialog opened above before the buttons are built.
		storeManager.dialog.Hide();
		AddButtonsToList();	
		
		yield break;
	}
	
	private void AddButtonsToList()
	{
		if(storeItems == null)
		{
			return;
		}
		
		// Sorts by displayOrder through StoreItem.CompareTo, so lower values come first.
		storeItems.Sort();
		int numberOfItems = 0;
		
		ItemButton defaultButton = null;
		ItemButton equippedButton = null;
		
		foreach (StoreItem storeItem in storeItems)
		{
			// Each item gets its own button in its own container. When several items qualify, the
			// last default item and the last equipped item seen are the ones kept.
			ItemButton itemButton = GameObject.Instantiate(itemButtonPrefab) as ItemButton;
			
			itemButton.name = storeItem.name;
			itemButton.InitWith(storeItem,this);
			
			storeItemButtons.Add(itemButton);
			
			//use the item flagged as default
			if( storeItem.isDefault == true )
				defaultButton = itemButton;
			
			//any item could be the last equipped
			if(storeManager.isEquipped(storeItem))
			 	equippedButton = itemButton;
			
			GameObject container = PositionButtonsIntoContainer(itemButton);
			container.transform.parent = itemScrollList.transform;	
				
				
			numberOfItems++;
		}
		
		//if nothing is equipped and there is a default item, then select that default
		if(equippedButton)
		{
			// An equipped item always wins. A default item is selected only if it is equipable and
			// nothing of its equip type is equipped.
			equippedButton.SetSelected(true);
		}
		else if(defaultButton && defaultButton.storeItem is EquipableItem)
		{
			EquipableItem equipableItem = (EquipableItem)defaultButton.storeItem;
			if(storeManager.GetEquippedItemOfType(equipableItem.equipType())==null)
			{
				defaultButton.SetSelected(true);
			}
		}
		
		EnableDisableScrollArrows(storeItems);
	}
	
	private void EnableDisableScrollArrows(List<StoreItem> storeItems)
	{
		// Rows are items divided by two, rounded up. For example, 11 items give 5 rows, which fits
		// the 5-row page and hides both arrows, while 12 items give 6 rows and show them.
		selectedItemScrollListNumOfRows = storeItems.Count / 2; 
		if (storeItems.Count %2 == 1)
			selectedItemScrollListNumOfRows++;
			
		if(selectedItemScrollListNumOfRows <= selectedItemScrollListRowsPerPage)
		{
			prevPageButton.gameObject.SetActiveRecursively(false);
			nextPageButton.gameObject.SetActiveRecursively(false);
		}
		else
		{
			prevPageButton.gameObject.SetActiveRecursively(true);
			nextPageButton.gameObject.SetActiveRecursively(true);
		}
	}
	
	private GameObject PositionButtonsIntoContainer(ItemButton buttonOne)
	{
		// The container sits at the origin. The button is raised by half its height plus the
		// spacing; for example, a height of 0.2 with spacing 0.03 puts it at y = 0.13.
		GameObject container = new GameObject("ButtonContainer");
		container.transform.position = Vector3.zero;
		container.transform.localPosition = Vector3.zero;
		//button will do some scaling and resizing at start
		if(buttonOne)
			buttonOne.transform.parent = container.transform;
			
		if(buttonOne)
			buttonOne.transform.localPosition = new Vector3(0,(buttonOne.GetButtonHeight()/2) + verticalSpacingBetweenButtons,0);
			
		return container;
	}
	
	private void DisableScrollButtonsIfNecessary()
	{
		// Called every frame. The previous arrow is enabled only past 5 percent of the scroll
		// range and the next arrow only below 95 percent, and both only when there is more than
		// one page of rows.
		prevPageButton.enabled = itemScrollList.verticalScrollBar.scrollValue > 0.05 && selectedItemScrollListNumOfRows > selectedItemScrollListRowsPerPage;
		nextPageButton.enabled = itemScrollList.verticalScrollBar.scrollValue < 0.95 && selectedItemScrollListNumOfRows > selectedItemScrollListRowsPerPage;
	}

	void PrevPageButtonDelegate()
	{
		// Paging is ignored while the store dialog is showing.
		if( storeManager.dialog.gameObject.active == true )
		    return;
		
		StartCoroutine(PageButtonScroll(-1));
	}
	
	void NextPageButtonDelegate()
	{
		if( storeManager.dialog.gameObject.active == true )
		    return;
		
		StartCoroutine(PageButtonScroll(+1));
	}
	
	private IEnumerator PageButtonScroll(int pages) 
	{
		// Converts the scroll value to a page index. With 12 rows and 5 per page there are 2.4
		// pages, so a scroll value of 0.5 gives page 1.
		float numOfPages = ((float)selectedItemScrollListNumOfRows) / ((float)selectedItemScrollListRowsPerPage);
		float currentPos =itemScrollList.verticalScrollBar.scrollValue;
		
		int currentPage = (int)(currentPos*numOfPages);

		int nextPage = currentPage + pages;
		int item = nextPage*3+1;
		if(item >= itemScrollList.transform.childCount)
		    item = itemScrollList.transform.childCount-1;
		if(item < 0)
		    item = 0;

		yield return new WaitForSeconds(0.05f);
	}
	
	/* **************************************************** */
	// Content Downloader Callback Methods
	/* **************************************************** */
	
	private void OnDownloadProgress(float progress)
	{
		// Each report reopens the loading dialog with a truncated percentage, so 0.427 shows 42%,
		// and marks a download as running.
		string progressString = "Downloading new content... " + (int)(progress * 100f) + "%";
		
		downloadingContent = true;
		storeManager.dialog.ShowNoButtons("Loading", progressString);
	}
	
	private void OnNewContent()
	{
		storeManager.dialog.Hide();
		// The flag is cleared before reloading so that LoadButtons reads the new bundle from disk.
		downloadingContent = false;
		if(contentDownloader!=null)
		{
			contentDownloader.Dispose();
			contentDownloader = null;
		}
		LoadListItems();
	}
	
	private void OnNoNewContent()
	{
		
		// The list already built in Start stays as it is; only the dialog, the flag and the
		// downloader are cleaned up.
		storeManager.dialog.Hide();
		downloadingContent = false;
		if(contentDownloader!=null)
		{
			contentDownloader.Dispose();
			contentDownloader = null;
		}
	}
	
	private void OnContentFailed(string error)
	{
		// The list keeps the built-in items loaded in Start, since the bundle was skipped while
		// the download ran.
		UtilScript.Log("DLC content failed, hide loading dialog");
		storeManager.dialog.Hide();
		downloadingContent = false;
				
		UtilScript.Log("DLC content failed, add local buttons to list");
		
		UtilScript.Log("DLC content failed, dispose contentDownloder if exists");
		if(contentDownloader!=null)
		{
			UtilScript.Log("DLC content failed, dispose contentDownloder");
			contentDownloader.Dispose();
			contentDownloader = null;
		}
	}
}
