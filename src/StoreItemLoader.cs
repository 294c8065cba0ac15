/*
 * Loads every store item once from the Resources folders "Products" and "ProductBundles" into a
 * static list, which a single persistent instance serves through GetStoreItems.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoreItemLoader : MonoBehaviour
{
	public static StoreItemLoader instance;

	/// <summary>
	/// Static, so the load happens once per run even if another instance is created later.
	/// </summary>
	private static bool isDefaultBundleLoaded = false;
	private static bool isLoading = false;
	private static List<StoreItem> storeItems = new List<StoreItem>();

	void Awake()
	{
		if (instance != null)
		{
			// Keeps one instance; a later duplicate destroys itself before loading anything.
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(this);
		instance = this;

		LoadFromResources();
	}

	public List<StoreItem> GetStoreItems()
	{
		if (isLoading)
		{
			// Returns null while loading; callers such as the store list retry until they get a
			// list.
			return null;
		}
		// Returns the shared list itself, so changes made by callers, such as sorting, apply to
		// it.
		return storeItems;
	}

	private void LoadFromResources()
	{
		isLoading = true;
		if (!isDefaultBundleLoaded)
		{
			var products = Resources.LoadAll("Products", typeof(StoreItem));
			foreach (StoreItem product in products)
			{
				storeItems.Add(product);
			}

			var productBundles = Resources.LoadAll("ProductBundles", typeof(StoreItem));
			foreach (StoreItem productBundle in productBundles)
			{
				storeItems.Add(productBundle);
			}

			isDefaultBundleLoaded = true;
		}
		isLoading = false;
	}

	void OnDisable()
	{
		// Clears the loading flag so a disabled loader never leaves GetStoreItems returning null.
		isLoading = false;
	}
}
