// Stand-in for Prime31's Amazon in-app purchasing plugin: AmazonIAP, AmazonIAPManager, AmazonItem, AmazonReceipt.
// The SDK comes up on its first use (onSdkAvailableEvent, then the call's own answer), item data answers with
// the items the host registered (the other skus are unavailable), the user id is the host's (default
// "local-user"), and a purchase fails as a cancelled one does. Only test code may make a purchase succeed,
// through TestPurchaseResult. Answers come on the next frame.
using System;
using System.Collections.Generic;

public class AmazonItem
{
	public string sku { get; set; }
	public string price { get; set; }
}

public class AmazonReceipt
{
	public string sku { get; set; }
	public string token { get; set; }
}

public static class AmazonIAPManager
{
	public static event Action itemDataRequestFailedEvent;
	public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
	public static event Action<bool> onSdkAvailableEvent;
	public static event Action<string> onGetUserIdResponseEvent;

	internal static void SdkAvailable(bool testMode) { if (onSdkAvailableEvent != null) onSdkAvailableEvent(testMode); }
	internal static void UserId(string id) { if (onGetUserIdResponseEvent != null) onGetUserIdResponseEvent(id); }

	internal static void ItemData(List<string> unavailable, List<AmazonItem> available)
	{
		if (available == null) { if (itemDataRequestFailedEvent != null) itemDataRequestFailedEvent(); }
		else if (itemDataRequestFinishedEvent != null) itemDataRequestFinishedEvent(unavailable, available);
	}

	internal static void Purchased(AmazonReceipt receipt, string failure)
	{
		if (receipt != null) { if (purchaseSuccessfulEvent != null) purchaseSuccessfulEvent(receipt); }
		else if (purchaseFailedEvent != null) purchaseFailedEvent(failure);
	}

	internal static void ClearHandlers()
	{
		itemDataRequestFailedEvent = null; itemDataRequestFinishedEvent = null; purchaseFailedEvent = null;
		purchaseSuccessfulEvent = null; onSdkAvailableEvent = null; onGetUserIdResponseEvent = null;
	}
}

public static class AmazonIAP
{
	// Host: the catalogue, the signed-in user, whether the SDK runs in sandbox (test) mode, whether it is reachable.
	public static readonly List<AmazonItem> Items = new List<AmazonItem>();
	public static string UserId = "local-user";
	public static bool TestMode;
	public static bool Available = true;
	// Tests only: answers a purchase of a sku with its receipt, or null for a cancelled one. Nothing in stubs/
	// or src/ sets it; unset, every purchase is cancelled.
	public static Func<string, AmazonReceipt> TestPurchaseResult;
	public static readonly List<string> PurchaseRequests = new List<string>();
	static bool started;

	static void Answer(Action answer)
	{
		if (!started && Available)
		{
			started = true;
			bool testMode = TestMode;
			SdkHost.Later(() => AmazonIAPManager.SdkAvailable(testMode));
		}
		SdkHost.Later(answer);
	}

	public static void initiateItemDataRequest(string[] skus)
	{
		List<string> asked = new List<string>(skus ?? new string[0]);
		Answer(() => {
			if (!Available) { AmazonIAPManager.ItemData(null, null); return; }
			List<AmazonItem> found = Items.FindAll(i => asked.Contains(i.sku));
			AmazonIAPManager.ItemData(asked.FindAll(s => !found.Exists(i => i.sku == s)), found);
		});
	}

	public static void initiatePurchaseRequest(string sku)
	{
		PurchaseRequests.Add(sku);
		Answer(() => {
			if (!Available || !Items.Exists(i => i.sku == sku)) { AmazonIAPManager.Purchased(null, "INVALID_SKU"); return; }
			AmazonReceipt receipt = TestPurchaseResult != null ? TestPurchaseResult(sku) : null;
			AmazonIAPManager.Purchased(receipt, "FAILED");
		});
	}

	public static void initiateGetUserIdRequest()
	{
		Answer(() => AmazonIAPManager.UserId(Available ? UserId : null));
	}

	internal static void ResetState()
	{
		Items.Clear(); PurchaseRequests.Clear();
		UserId = "local-user"; TestMode = false; Available = true; TestPurchaseResult = null; started = false;
		AmazonIAPManager.ClearHandlers();
	}
}
