/*
 * Fills a draggable NGUI panel with achievement rows, recycling row and spacer objects through
 * pools kept under an inactive child named "Pool Parent". LoadListItems first returns every
 * current child to its pool. It then adds a top spacer, the achievements sorted by displayOrder
 * (all, or only those whose displayOrder is in predefinedList) and a bottom spacer, then re-lays
 * out the table and refits the drag collider. Awake builds the pools, so list, listItemObj and
 * bufferPrefab must be assigned by then; enabling the object schedules one relayout on the next
 * Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementItemList : AbstractItemsList
{
	public GameObject listItemObj;
    
    public HeaderItem bufferPrefab;

    public UIDraggablePanel list;

    public Vector3 panelStartPos; //position of panel when level start
    
    public float verticalSpacingBetweenButtons = 0.03f;
    
    public static AchievementItemList instance;
	
	private List<AchievementListItem> achievementPool;
    /// <summary>
    /// Rows created up front; when the pool runs dry, GetAchievementFromPool clones more.
    /// </summary>
    private static int achievementPoolStartCount = 40;
    
    private List<HeaderItem> bufferPool;
    /// <summary>
    /// Two spacers, one for the top and one for the bottom of a loaded list.
    /// </summary>
    private static int bufferObjectStartCount = 2;
    
    private GameObject poolParent;
    
    /// <summary>
    /// Set by OnEnable and consumed once by the next Update.
    /// </summary>
    private bool resizeCollider = false;

    void Awake()
    {
		UtilScript.Log("deactivate game center button");
        instance = this;

        InitObjectPools();
    }
    
    void Start()
    {
        
    }
    
    void OnEnable()
    {
		// Keeps pooled objects hidden whenever the list is shown.
		if(poolParent) 
		{
			poolParent.SetActiveRecursively(false);
		}
		
		resizeCollider = true;
    }

    void Update()
    {
        if(resizeCollider)
        {
            resizeCollider = false;
            
            ListItemResized();
        }
    }
    
    public override void UnloadListItems()
    {
        list.ResetPosition();
        
        // Children are copied into an array first because returning one to the pool reparents it,
        // which would shift the indices GetChild sees during the loop.
        int count = list.transform.GetChildCount();
        
        Transform[] toDestroy = new Transform[count];
        
        for(int i = 0; i < count; i++)
        {
            toDestroy[i] = list.transform.GetChild(i);
        }
        
        for (int i = 0; i < count; i++)
        {
            Transform child = toDestroy[i];
			
			// The pool parent itself has neither component, so it stays under the list untouched.
			AchievementListItem achievement = child.GetComponent<AchievementListItem>();
			
			if(achievement)
			{
				ReturnAchievementToPool(achievement);
			}
			else
			{
				HeaderItem buffer = child.GetComponent<HeaderItem>();
                
                if(buffer)
				{
                   ReturnBufferToPool(buffer);
                }
            }
        }
    }
    
    public override void LoadListItemsByCategory(params StoreManager.CategoryType[] categories)
    {
    }
    
    public override void LoadListItems(List<int> predefinedList = null)
    {
		// Pooled rows are cloned from listItemObj, so without this component no row would have an
		// AchievementListItem.
		if(listItemObj.GetComponent<AchievementListItem>() == null)
		{
			UtilScript.LogError("I don't recognize the Llist Item Obj prefab specified on AchievementItemList on a scroll list");
			return;
		}
		
        UnloadListItems();
        // UnloadListItems moved every row under the pool parent; deactivating it hides them all.
        poolParent.SetActiveRecursively(false);
        
        List<Achievement> achievements = new List<Achievement>();
		
        foreach (KeyValuePair<string, Achievement>  keyPair in AchievementsManager.instance.GetCodeToAchievementsDict())
		{
			achievements.Add(keyPair.Value);
		}
		
		// Objects are named by position: the top spacer is "0_TopBuffer", rows start at 1, and the
		// bottom spacer takes the index after the last row.
		int index = 0;
		AddBufferObject( index + "_TopBuffer");
		
		++index;
            
        achievements.Sort();
		
		// predefinedList holds displayOrder values, not positions in the sorted list.
		if(predefinedList != null)
		{
			foreach(Achievement achievement in achievements)
			{
				if(predefinedList.Contains(achievement.displayOrder))
				{
		            AchievementListItem newAchievement = GetAchievementFromPool();
            
		            newAchievement.name = index.ToString() + achievement.achievementName;
                        
                    newAchievement.transform.position = list.transform.position;
                    
		            newAchievement.SetAchievement(achievement);
                    
                    //Change Layers
                    UtilScript.SetLayerRecursively(newAchievement.gameObject, AchievementsManager.instance.gameObject.layer);

                    newAchievement.transform.parent = this.list.transform;
                    
                    // Lets the panel stop dragging when the filtered rows fit.
                    list.disableDragIfFits = true;
				}
				
				// index advances for skipped achievements too, so names keep their full-list
				// positions: with displayOrders 1, 2, 3 and predefinedList {2}, only a row named
				// "2" plus its name is built, and the bottom spacer is "4_BottomBuffer".
				++index;
			}
		}
		else
		{
	        foreach(Achievement achievement in achievements)
			{
	            AchievementListItem newAchievement = GetAchievementFromPool();
	            
	            newAchievement.name = index.ToString() + achievement.achievementName;
	                    
	            newAchievement.transform.position = list.transform.position;
	               
	            newAchievement.SetAchievement(achievement);
	            
	            //Change Layers
	            UtilScript.SetLayerRecursively(newAchievement.gameObject, AchievementsManager.instance.gameObject.layer);

	            newAchievement.transform.parent = this.list.transform;
	            
	            ++index;
	        }
		}
        
		
        AddBufferObject( index.ToString() + "_BottomBuffer");
        
        // Lays out the new rows before the panel is reset to its start position.
        ListItemResized();
    
        list.ResetPosition();
        
        // Opening the list clears the new-achievement badge count.
        BadgeUtility.ResetNewAchievementCount( BadgeUtility.BadgeableItem.Achievement );
    }
    
    /// <summary>
    /// Repositions the UITable children, then has NGUITools fit a collider to the panel's widgets,
    /// shifted 3 units along z and flattened to 0.01 deep; Update also calls this once after each
    /// enable.
    /// </summary>
    public override void ListItemResized()
    {
        UITable table = list.gameObject.GetComponent<UITable>();

        table.Reposition();
                
        BoxCollider col = NGUITools.AddWidgetCollider(list.gameObject);
                
        col.center += new Vector3(0, 0, 3);
        col.size = new Vector3(col.size.x, col.size.y, 0.01f);
    }
    
    private void AddBufferObject(string name)
    {
        HeaderItem newBuffer = GetBufferFromPool();
        
        newBuffer.transform.position = list.transform.position;
        
        // Spacers show no header text.
        newBuffer.headerText.text = string.Empty;
         
        newBuffer.name = name;
        
        newBuffer.transform.parent = this.list.transform;
    }
    
    /// <summary>
    /// Builds both pools inactive under a new pool parent attached to the list.
    /// </summary>
    private void InitObjectPools()
    {
		achievementPool = new List<AchievementListItem>();
        bufferPool = new List<HeaderItem>();
        
        poolParent = new GameObject("Pool Parent");
        poolParent.transform.parent = list.transform;
		
        for(int i = 0; i < achievementPoolStartCount; ++i)
        {
            GameObject itemObject = Instantiate(listItemObj) as GameObject;
            
            AchievementListItem item = itemObject.GetComponent<AchievementListItem>();
            item.transform.position = list.transform.position;
            item.transform.parent = poolParent.transform;
            
            item.name = "AchievementItem_" + i;
            item.gameObject.active = false;
            
            achievementPool.Add(item);
        }
        
        for(int i = 0; i < bufferObjectStartCount; ++i)
        {
            HeaderItem item = Instantiate(bufferPrefab) as HeaderItem;
            item.transform.position = list.transform.position;
            item.transform.parent = poolParent.transform;
            
            item.name = "Buffer_" + i;
            item.gameObject.SetActiveRecursively(false);
            
            bufferPool.Add(item);
        }
    }
    
    /// <summary>
    /// Takes the first pooled row, activates it and detaches it from the pool parent; an empty pool
    /// makes a fresh clone of listItemObj instead.
    /// </summary>
    private AchievementListItem GetAchievementFromPool()
    {
        AchievementListItem item;
        
        if(achievementPool.Count > 0)
        {
            item = achievementPool[0];
            achievementPool.RemoveAt(0);
            
            item.gameObject.SetActiveRecursively(true);
            item.transform.parent = null;
            item.transform.position = list.transform.position;
        }
        else
        {
            GameObject itemObject = Instantiate(listItemObj) as GameObject;
            item = itemObject.GetComponent<AchievementListItem>();
        }
        
        return item;
    }

	/// <summary>
	/// Same scheme for spacers, cloning bufferPrefab when none are pooled.
	/// </summary>
	private HeaderItem GetBufferFromPool()
    {
        HeaderItem item;
        
        if(bufferPool.Count > 0)
        {
            item = bufferPool[0];
            bufferPool.RemoveAt(0);
            
            item.gameObject.SetActiveRecursively(true);
            item.transform.parent = null;
            item.transform.position = list.transform.position;
        }
        else
        {
            item = Instantiate(bufferPrefab) as HeaderItem;
        }
        
        return item;
    }
	
	private void ReturnAchievementToPool(AchievementListItem item)
	{
		item.transform.position = list.transform.position;
		item.transform.parent = poolParent.transform;
		
		// Names follow the pool size at the time of return, e.g. a row returned while five are
		// pooled becomes "AchievementListItem_5".
		item.name = "AchievementListItem_" + achievementPool.Count;
		item.gameObject.active = false;
		
		achievementPool.Add(item);
	}
    
    private void ReturnBufferToPool(HeaderItem item)
	{
        // Scale resets run only when the spacer has a header label, restoring the prefab's scales.
        if(item.headerText != null)
        {
	        item.headerText.text = string.Empty;
            item.transform.localScale = bufferPrefab.transform.localScale;
            item.headerText.transform.localScale = bufferPrefab.headerText.transform.localScale;
            item.transform.localPosition = list.transform.position;
        }
        
		item.name = "Buffer_" + bufferPool.Count;
		item.transform.parent = poolParent.transform;
		item.gameObject.active = false;
		
		bufferPool.Add(item);
	}
}
