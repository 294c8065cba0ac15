/*
 * Connects the game's store to the Google and Amazon billing plugins, choosing the path from
 * GameConstants.app_platform. OnEnable subscribes to the platform's static events and either
 * starts Google billing or asks Amazon for prices; OnDisable removes the same handlers.
 * StartPurchase records the item and callbacks in fields that the later success, failure and
 * consume handlers read, and each call replaces them. Prices come from Amazon item data in
 * productIdToPrice or from the Google inventory query's sku list. On Google, consumables are
 * reported and granted only once the consume completes; other items are reported in
 * PurchaseSuccessful.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InAppPurchaseManager : MonoBehaviour
{
	public delegate void OnPricesUpdated();

	public delegate void OnPurchaseCancel();

	public delegate void OnPurchaseSuccessfull();

	private bool purchaseFailed;

	private bool purchaseCancelled;

	private bool productRecieved;

	public float purchaseTimeOut = 25f;

	/// <summary>
	/// Amazon sku to display price, refilled by itemDataRequestFinishedEvent and emptied when the
	/// item data request fails.
	/// </summary>
	private Dictionary<string, string> productIdToPrice = new Dictionary<string, string>();

	/// <summary>
	/// Set by RequestProductList and called after Amazon prices arrive; OnEnable passes null, so
	/// nothing is notified then.
	/// </summary>
	private OnPricesUpdated pricesUpdatedDelegate;

	/// <summary>
	/// Set by StartPurchase; PurchaseSuccessful calls it for everything except Google consumables.
	/// </summary>
	private OnPurchaseSuccessfull purchaseSuccessfullDelegate;

	/// <summary>
	/// Set by StartPurchase and called by purchaseFailedEvent, whether the purchase failed or was
	/// cancelled.
	/// </summary>
	private OnPurchaseCancel purchaseCanceledDelegate;

	/// <summary>
	/// The item from the latest StartPurchase; the success handlers read its product IDs and type.
	/// </summary>
	private StoreItem currentStoreItem;

	public GenericDialog dialog;

	/// <summary>
	/// When not null, PurchaseSuccessful logs this as the purchase origin instead of
	/// StorePopupManager.origin.
	/// </summary>
	public static string directOrigin;

	/// <summary>
	/// Assigned in Awake, so the most recently awakened component is the one reachable here.
	/// </summary>
	public static InAppPurchaseManager instance;

	/// <summary>
	/// Becomes true on billingSupportedEvent or onSdkAvailableEvent and false on
	/// billingNotSupportedEvent; StartPurchase does nothing while it is false.
	/// </summary>
	protected bool sdkOnline;

	protected string amazonUser;

	/// <summary>
	/// Starts from the constant, but on Amazon onSdkAvailableEvent replaces it with the SDK's test
	/// mode; on Google it selects the test purchase call.
	/// </summary>
	protected bool isSandboxed = GameConstants.GOOGLE_STORE_IS_SANDBOXED;

	/// <summary>
	/// Sku info from the last non-empty inventory query; GetPrice searches it.
	/// </summary>
	private List<GoogleSkuInfo> googleSkus;

	private void Awake()
	{
		instance = this;
	}

	private void OnEnable()
	{
		if ("Google" == GameConstants.app_platform)
		{
			GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += googleVerifiedEvent;
			GoogleIABManager.purchaseSucceededEvent += googlePurchaseSuccessful;
			GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
			GoogleIABManager.queryInventorySucceededEvent += googleQueryInventorySuccess;
			GoogleIABManager.queryInventoryFailedEvent += googleQueryInventoryFailed;
			GoogleIABManager.consumePurchaseSucceededEvent += googleConsumeSuccessful;
			GoogleIABManager.consumePurchaseFailedEvent += googleConsumeFailed;
			// The handlers are attached before init so that the billing supported or not supported
			// result has a receiver.
			GoogleIAB.init(GameConstants.googlePublicKey);
			GoogleIAB.setAutoVerifySignatures(true);
		}
		else if ("Amazon" == GameConstants.app_platform)
		{
			AmazonIAPManager.itemDataRequestFailedEvent += itemDataRequestFailedEvent;
			AmazonIAPManager.itemDataRequestFinishedEvent += itemDataRequestFinishedEvent;
			AmazonIAPManager.purchaseFailedEvent += purchaseFailedEvent;
			AmazonIAPManager.purchaseSuccessfulEvent += purchaseSuccessfulEvent;
			AmazonIAPManager.onSdkAvailableEvent += onSdkAvailableEvent;
			AmazonIAPManager.onGetUserIdResponseEvent += onGetUserIdResponseEvent;
			RequestProductList(null);
		}
	}

	/// <summary>
	/// The plugin events are static, so without removing the handlers they would keep pointing at
	/// this component after it is disabled.
	/// </summary>
	private void OnDisable()
	{
		if ("Google" == GameConstants.app_platform)
		{
			GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= googleVerifiedEvent;
			GoogleIABManager.purchaseSucceededEvent -= googlePurchaseSuccessful;
			GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
			GoogleIABManager.queryInventorySucceededEvent -= googleQueryInventorySuccess;
			GoogleIABManager.queryInventoryFailedEvent -= googleQueryInventoryFailed;
			GoogleIABManager.consumePurchaseSucceededEvent -= googleConsumeSuccessful;
			GoogleIABManager.consumePurchaseFailedEvent -= googleConsumeFailed;
		}
		else if ("Amazon" == GameConstants.app_platform)
		{
			AmazonIAPManager.itemDataRequestFailedEvent -= itemDataRequestFailedEvent;
			AmazonIAPManager.itemDataRequestFinishedEvent -= itemDataRequestFinishedEvent;
			AmazonIAPManager.purchaseFailedEvent -= purchaseFailedEvent;
			AmazonIAPManager.purchaseSuccessfulEvent -= purchaseSuccessfulEvent;
			AmazonIAPManager.onSdkAvailableEvent -= onSdkAvailableEvent;
			AmazonIAPManager.onGetUserIdResponseEvent -= onGetUserIdResponseEvent;
		}
	}

	private void OnApplicationQuit()
	{
		if ("Google" == GameConstants.app_platform)
		{
			GoogleIAB.unbindService();
		}
	}

	/// <summary>
	/// Collects the store IDs of real-money items from the Products and ProductBundles resource
	/// folders, skipping items bought with in-game currency and items with no ID. Amazon uses
	/// appleProductId as its sku, and the request is sent only on Amazon.
	/// </summary>
	private void RequestProductList(OnPricesUpdated del)
	{
		pricesUpdatedDelegate = del;
		List<string> list = new List<string>();
		UnityEngine.Object[] products = Resources.LoadAll("Products", typeof(StoreItem));
		foreach (UnityEngine.Object productObject in products)
		{
			StoreItem storeItem = (StoreItem)productObject;
			if (!storeItem.usesInGameCurrency && !string.IsNullOrEmpty(storeItem.appleProductId))
			{
				list.Add(storeItem.appleProductId);
			}
		}
		UnityEngine.Object[] bundles = Resources.LoadAll("ProductBundles", typeof(StoreItem));
		foreach (UnityEngine.Object bundleObject in bundles)
		{
			StoreItem bundle = (StoreItem)bundleObject;
			if (!bundle.usesInGameCurrency && !string.IsNullOrEmpty(bundle.appleProductId))
			{
				list.Add(bundle.appleProductId);
			}
		}
		if ("Amazon".Equals(GameConstants.app_platform))
		{
			AmazonIAP.initiateItemDataRequest(list.ToArray());
		}
	}

	/// <summary>
	/// Returns an empty string for an unknown ID, for example before Amazon prices arrive or after
	/// the request failed.
	/// </summary>
	public string GetPriceForProductID(string prodId)
	{
		if (productIdToPrice.ContainsKey(prodId))
		{
			return productIdToPrice[prodId];
		}
		return string.Empty;
	}

	/// <summary>
	/// Logs analytics, works out the currency the item grants, reports the purchase for the
	/// platform, then either consumes the item or calls the success callback. From Google, receipt
	/// carries the signature and signedData the original JSON; from Amazon, receipt is the token
	/// and signedData is null.
	/// </summary>
	public void PurchaseSuccessful(string productIdentifier, string receipt, string signedData = null)
	{
		// The stored float is truncated to int and logged as a range bucket rather than an exact
		// count.
		int totalCollected = (int)KeychainPrefs.GetFloat("totalCollected");
		StatsTracking.logEvent("Currency Purchase", new string[4]
		{
			"productID",
			"origin",
			"gems earned to date",
			"bucks earned to date"
		}, new string[4]
		{
			productIdentifier,
			(directOrigin != null) ? directOrigin : StorePopupManager.origin,
			StatsTracking.ToRange(totalCollected, StatsTracking.rangesExponentialish),
			KeychainPrefs.GetInt("totalBucksCollected", 0).ToString()
		});
		StatsTracking.CommitLogTransaction();
		// Stays null for items that are neither a consumable nor a bundle, and for consumables of
		// any type other than Bucks or Coins.
		FLIPCurrencyValues fLIPCurrencyValues = null;
		if (currentStoreItem is ConsumableItem)
		{
			ConsumableItem consumableItem = (ConsumableItem)currentStoreItem;
			UtilScript.Log("Purchase successful, consumable " + consumableItem.productKey + ", (consumableType: " + consumableItem.consumableType + ") which give player " + consumableItem.numberOfConsumables + " units");
			if (consumableItem.consumableType == InventoryManager.ComsumableType.Bucks)
			{
				fLIPCurrencyValues = new FLIPCurrencyValues((int)InventoryManager.CurrencyType.Bucks, consumableItem.numberOfConsumables);
			}
			else if (consumableItem.consumableType == InventoryManager.ComsumableType.Coins)
			{
				fLIPCurrencyValues = new FLIPCurrencyValues((int)InventoryManager.CurrencyType.Coins, consumableItem.numberOfConsumables);
			}
		}
		else if (currentStoreItem is ProductBundle)
		{
			ProductBundle productBundle = (ProductBundle)currentStoreItem;
			fLIPCurrencyValues = new FLIPCurrencyValues();
			fLIPCurrencyValues.SetAmount((int)InventoryManager.CurrencyType.Bucks, productBundle.premiumCurrencyAmount);
			fLIPCurrencyValues.SetAmount((int)InventoryManager.CurrencyType.Coins, productBundle.softCurrencyAmount);
		}
		if ("Google" == GameConstants.app_platform)
		{
			// Google consumables are skipped here because googleConsumeSuccessful reports them
			// after the consume, so each purchase is reported once.
			if (!(currentStoreItem is ConsumableItem))
			{
				// A failed report is logged and does not stop the consume or the success callback
				// below.
				try
				{
					FLIPHandler.ReportGoogleInappPurchase(currentStoreItem.googleProductId, signedData, receipt, fLIPCurrencyValues, GetPrice(currentStoreItem.googleProductId), isSandboxed);
				}
				catch
				{
					UtilScript.LogError("FAILED TO REPORT GOOGLE IN APP PURCHASE");
				}
			}
		}
		else if ("Amazon" == GameConstants.app_platform)
		{
			// The price is empty if Amazon item data never loaded or did not include this sku.
			string priceForProductID = GetPriceForProductID(currentStoreItem.appleProductId);
			FLIPHandler.ReportAmazonInappPurchase(currentStoreItem.appleProductId, receipt, fLIPCurrencyValues, amazonUser, priceForProductID, isSandboxed);
		}
		// Google consumables go on to a consume instead of calling the callback;
		// googleConsumeSuccessful then grants them through InventoryManager.
		if ("Google" == GameConstants.app_platform && currentStoreItem is ConsumableItem)
		{
			GoogleIAB.consumeProduct(currentStoreItem.googleProductId);
		}
		else
		{
			purchaseSuccessfullDelegate();
		}
	}

	/// <summary>
	/// Checks run in order: with no success callback, or with the SDK offline, it only logs an
	/// error and neither callback runs. Platform matching here uses Contains, while the rest of the
	/// class uses exact comparison.
	/// </summary>
	public void StartPurchase(StoreItem storeItem, OnPurchaseSuccessfull successDel, OnPurchaseCancel cancelDel, string origin = null)
	{
		currentStoreItem = storeItem;
		purchaseSuccessfullDelegate = successDel;
		purchaseCanceledDelegate = cancelDel;
		if (purchaseSuccessfullDelegate == null)
		{
			UtilScript.LogError("Purchase Successfull Delegate not set, can't complete purchase");
		}
		else if (!sdkOnline)
		{
			UtilScript.LogError("IAP SDK reports store is offline...No purchase for you");
		}
		else if (GameConstants.app_platform.Contains("Google"))
		{
			if (isSandboxed)
			{
				GoogleIAB.testPurchaseProduct();
			}
			else
			{
				GoogleIAB.purchaseProduct(storeItem.googleProductId);
			}
		}
		else if (GameConstants.app_platform.Contains("Amazon"))
		{
			AmazonIAP.initiatePurchaseRequest(storeItem.appleProductId);
		}
	}

	/// <summary>
	/// Clearing makes GetPriceForProductID return empty strings; the prices callback is not called
	/// on failure.
	/// </summary>
	private void itemDataRequestFailedEvent()
	{
		productIdToPrice.Clear();
	}

	/// <summary>
	/// The map is cleared first so each response replaces the old prices; Dictionary.Add throws if
	/// the same sku appears twice in one response.
	/// </summary>
	private void itemDataRequestFinishedEvent(List<string> unavailableSkus, List<AmazonItem> availableItems)
	{
		productIdToPrice.Clear();
		foreach (AmazonItem availableItem in availableItems)
		{
			string price = availableItem.price;
			productIdToPrice.Add(availableItem.sku, price);
		}
		if (pricesUpdatedDelegate != null)
		{
			pricesUpdatedDelegate();
		}
	}

	/// <summary>
	/// Shared by Google and Amazon.
	/// </summary>
	private void purchaseFailedEvent(string reason)
	{
		if (purchaseCanceledDelegate != null)
		{
			purchaseCanceledDelegate();
		}
		UtilScript.Log("purchaseFailedEvent: " + reason);
	}

	private void purchaseSuccessfulEvent(AmazonReceipt receipt)
	{
		PurchaseSuccessful(receipt.sku, receipt.token);
	}

	private void googleVerifiedEvent(string signedData, string signature)
	{
		UtilScript.Log("google verified:" + signedData);
	}

	/// <summary>
	/// The reported ID comes from currentStoreItem, not from the purchase itself; signature goes in
	/// as receipt and the original JSON as signedData.
	/// </summary>
	private void googlePurchaseSuccessful(GooglePurchase googlePurchase)
	{
		UtilScript.Log("google successful:" + googlePurchase.productId);
		PurchaseSuccessful(currentStoreItem.googleProductId, googlePurchase.signature, googlePurchase.originalJson);
	}

	/// <summary>
	/// Finds the item by the consumed product ID rather than currentStoreItem, so it also handles
	/// older purchases consumed after an inventory query. It clears the flag that ConsumeItems
	/// polls, reports the purchase, and grants the item.
	/// </summary>
	private void googleConsumeSuccessful(GooglePurchase googlePurchase)
	{
		UtilScript.Log("google consume successful:" + googlePurchase.productId);
		GoogleIAB.consumingSomething = false;
		StoreItem androidInAppProduct = StoreManager.instance.GetAndroidInAppProduct(googlePurchase.productId);
		if (androidInAppProduct != null)
		{
			FLIPCurrencyValues fLIPCurrencyValues = null;
			if (androidInAppProduct is ConsumableItem)
			{
				ConsumableItem consumableItem = (ConsumableItem)androidInAppProduct;
				if (consumableItem.consumableType == InventoryManager.ComsumableType.Bucks)
				{
					fLIPCurrencyValues = new FLIPCurrencyValues((int)InventoryManager.CurrencyType.Bucks, consumableItem.numberOfConsumables);
				}
				else if (consumableItem.consumableType == InventoryManager.ComsumableType.Coins)
				{
					fLIPCurrencyValues = new FLIPCurrencyValues((int)InventoryManager.CurrencyType.Coins, consumableItem.numberOfConsumables);
				}
			}
			else if (androidInAppProduct is ProductBundle)
			{
				ProductBundle productBundle = (ProductBundle)androidInAppProduct;
				fLIPCurrencyValues = new FLIPCurrencyValues();
				fLIPCurrencyValues.SetAmount((int)InventoryManager.CurrencyType.Bucks, productBundle.premiumCurrencyAmount);
				fLIPCurrencyValues.SetAmount((int)InventoryManager.CurrencyType.Coins, productBundle.softCurrencyAmount);
			}
			else
			{
				// Items that are neither a consumable nor a bundle are reported with empty
				// currency values.
				fLIPCurrencyValues = new FLIPCurrencyValues();
			}
			int bucksCount = InventoryManager.instance.GetItemCount((InventoryManager.ComsumableType)InventoryManager.CurrencyType.Bucks);
			int coinsCount = InventoryManager.instance.GetItemCount((InventoryManager.ComsumableType)InventoryManager.CurrencyType.Coins);
			FLIPCurrencyValues totalCurrency = new FLIPCurrencyValues();
			totalCurrency.SetAmount((int)InventoryManager.CurrencyType.Bucks, bucksCount);
			totalCurrency.SetAmount((int)InventoryManager.CurrencyType.Coins, coinsCount);
			try
			{
				FLIPHandler.ReportGoogleInappPurchase(androidInAppProduct.googleProductId, googlePurchase.originalJson, googlePurchase.signature, fLIPCurrencyValues, GetPrice(androidInAppProduct.googleProductId), isSandboxed);
			}
			catch
			{
				UtilScript.LogError("FAILED TO REPORT GOOGLE IN APP PURCHASE");
			}
			finally
			{
				// Placed in finally so the player receives the item even when the report throws.
				InventoryManager.instance.PurchaseItem(androidInAppProduct, InventoryManager.PurchaseType.InGameCurrency);
			}
		}
		else
		{
			UtilScript.LogError("COULD NOT FIND ITEM - " + googlePurchase.productId);
		}
	}

	/// <summary>
	/// Clearing the flag lets ConsumeItems move to the next item; nothing is granted.
	/// </summary>
	private void googleConsumeFailed(string reason)
	{
		UtilScript.Log("google consume failed: " + reason);
		GoogleIAB.consumingSomething = false;
	}

	/// <summary>
	/// Billing is ready, so the store is marked online and the inventory query covers every product
	/// whose Google ID is longer than one character.
	/// </summary>
	private void billingSupportedEvent()
	{
		UtilScript.Log("google billing supported, starting inventory query");
		sdkOnline = true;
		Dictionary<string, StoreItem> productList = StoreManager.instance.GetProductList();
		List<string> list = new List<string>();
		foreach (StoreItem value in productList.Values)
		{
			if (value.googleProductId != null && value.googleProductId.Length > 1)
			{
				list.Add(value.googleProductId);
			}
		}
		GoogleIAB.queryInventory(list.ToArray());
	}

	private void billingNotSupportedEvent(string reason)
	{
		UtilScript.LogError("GOOGLE BILLING NOT SUPPORTED - " + reason);
		sdkOnline = false;
	}

	/// <summary>
	/// Consumables that the inventory still lists as owned are consumed one after another, and each
	/// is granted through googleConsumeSuccessful; other owned items are ignored. An empty sku list
	/// leaves the earlier googleSkus in place.
	/// </summary>
	private void googleQueryInventorySuccess(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		UtilScript.Log("google inventory query success");
		List<StoreItem> list = new List<StoreItem>();
		if (purchases.Count > 0)
		{
			foreach (GooglePurchase purchase in purchases)
			{
				StoreItem androidInAppProduct = StoreManager.instance.GetAndroidInAppProduct(purchase.productId);
				if (androidInAppProduct != null && androidInAppProduct is ConsumableItem)
				{
					list.Add(androidInAppProduct);
				}
			}
			if (list.Count > 0)
			{
				StartCoroutine(ConsumeItems(list));
			}
		}
		if (skus.Count > 0)
		{
			googleSkus = skus;
		}
	}

	/// <summary>
	/// Linear search by product ID, returning "0.00USD" when no query has finished or the sku is
	/// not listed.
	/// </summary>
	private string GetPrice(string sku)
	{
		if (googleSkus == null)
		{
			return "0.00USD";
		}
		foreach (GoogleSkuInfo googleSku in googleSkus)
		{
			if (googleSku.productId == sku)
			{
				return googleSku.price;
			}
		}
		return "0.00USD";
	}

	/// <summary>
	/// Consumes one item at a time: after each request it waits a frame, then checks every quarter
	/// second until a consume handler clears consumingSomething.
	/// </summary>
	private IEnumerator ConsumeItems(List<StoreItem> items)
	{
		foreach (StoreItem item in items)
		{
			GoogleIAB.consumeProduct(item.googleProductId);
			yield return new WaitForEndOfFrame();
			while (GoogleIAB.consumingSomething)
			{
				yield return new WaitForSeconds(0.25f);
			}
		}
	}

	private void googleQueryInventoryFailed(string reason)
	{
		UtilScript.Log("google query inventory failed: " + reason);
	}

	/// <summary>
	/// Once the Amazon SDK is ready, the store is marked online, the sandbox flag follows the test
	/// mode, and the user ID is requested for purchase reports.
	/// </summary>
	private void onSdkAvailableEvent(bool isTestMode)
	{
		sdkOnline = true;
		UtilScript.Log("onSdkAvailableEvent. isTestMode: " + isTestMode);
		isSandboxed = isTestMode;
		AmazonIAP.initiateGetUserIdRequest();
	}

	/// <summary>
	/// Kept for ReportAmazonInappPurchase in PurchaseSuccessful.
	/// </summary>
	private void onGetUserIdResponseEvent(string userId)
	{
		UtilScript.Log("onGetUserIdResponseEvent. userId: " + userId);
		amazonUser = userId;
	}
}
