// Stand-in for Prime31's Google Play billing plugin: GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo.
// No store is reachable: billing is reported supported once init is called, inventory queries answer with the
// skus and owned purchases the host registered (none by default), and a purchase fails as a cancelled one
// does. Only test code may make a purchase succeed, through TestPurchaseResult. Answers come on the next frame.
using System;
using System.Collections.Generic;

public class GooglePurchase
{
	public string productId { get; set; }
	public string signature { get; set; }
	public string originalJson { get; set; }
}

public class GoogleSkuInfo
{
	public string productId { get; set; }
	public string price { get; set; }
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported(bool supported)
	{
		if (supported) { if (billingSupportedEvent != null) billingSupportedEvent(); }
		else if (billingNotSupportedEvent != null) billingNotSupportedEvent("billing unavailable");
	}

	internal static void Purchased(GooglePurchase p, string failure)
	{
		if (p == null) { if (purchaseFailedEvent != null) purchaseFailedEvent(failure); return; }
		if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(p.originalJson, p.signature);
		if (purchaseSucceededEvent != null) purchaseSucceededEvent(p);
	}

	internal static void Inventory(List<GooglePurchase> owned, List<GoogleSkuInfo> skus, string failure)
	{
		if (failure != null) { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(failure); }
		else if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(owned, skus);
	}

	internal static void Consumed(GooglePurchase p, string failure)
	{
		if (p != null) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }
		else if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(failure);
	}

	internal static void ClearHandlers()
	{
		billingSupportedEvent = null; billingNotSupportedEvent = null; purchaseCompleteAwaitingVerificationEvent = null;
		purchaseSucceededEvent = null; purchaseFailedEvent = null; queryInventorySucceededEvent = null;
		queryInventoryFailedEvent = null; consumePurchaseSucceededEvent = null; consumePurchaseFailedEvent = null;
	}
}

public static class GoogleIAB
{
	// Host: the store's catalogue, purchases the account already owns, and whether billing is available.
	public static readonly List<GoogleSkuInfo> Skus = new List<GoogleSkuInfo>();
	public static readonly List<GooglePurchase> Owned = new List<GooglePurchase>();
	public static bool BillingAvailable = true;
	// Tests only: answers a purchase of a sku with the purchase made, or null for a cancelled one. Nothing in
	// stubs/ or src/ sets it; unset, every purchase is cancelled.
	public static Func<string, GooglePurchase> TestPurchaseResult;
	// Recorded: the key given to init, the skus asked for in purchases, in order.
	public static string PublicKey;
	public static bool AutoVerifySignatures;
	public static readonly List<string> PurchaseRequests = new List<string>();

	// Set while a consume runs; the game clears it in its consume handlers.
	public static bool consumingSomething;
	static bool bound;

	public static void init(string publicKey)
	{
		PublicKey = publicKey;
		bound = BillingAvailable;
		bool supported = bound;
		SdkHost.Later(() => GoogleIABManager.BillingSupported(supported));
	}

	public static void unbindService() { bound = false; }

	public static void setAutoVerifySignatures(bool shouldVerify) { AutoVerifySignatures = shouldVerify; }

	public static void queryInventory(string[] skus)
	{
		List<string> asked = new List<string>(skus ?? new string[0]);
		SdkHost.Later(() => {
			if (!bound) { GoogleIABManager.Inventory(null, null, "billing service not bound"); return; }
			List<GoogleSkuInfo> found = Skus.FindAll(s => asked.Contains(s.productId));
			GoogleIABManager.Inventory(new List<GooglePurchase>(Owned), found, null);
		});
	}

	public static void purchaseProduct(string sku) { Purchase(sku); }

	// The sandbox purchase of Google's static test product.
	public static void testPurchaseProduct() { Purchase("android.test.purchased"); }

	static void Purchase(string sku)
	{
		PurchaseRequests.Add(sku);
		SdkHost.Later(() => {
			if (!bound) { GoogleIABManager.Purchased(null, "billing service not bound"); return; }
			GooglePurchase p = TestPurchaseResult != null ? TestPurchaseResult(sku) : null;
			if (p != null) Owned.Add(p);
			GoogleIABManager.Purchased(p, "User canceled");
		});
	}

	public static void consumeProduct(string sku)
	{
		consumingSomething = true;
		SdkHost.Later(() => {
			GooglePurchase p = bound ? Owned.Find(o => o.productId == sku) : null;
			if (p != null) Owned.Remove(p);
			GoogleIABManager.Consumed(p, bound ? "item not owned: " + sku : "billing service not bound");
		});
	}

	internal static void ResetState()
	{
		Skus.Clear(); Owned.Clear(); PurchaseRequests.Clear();
		BillingAvailable = true; TestPurchaseResult = null; PublicKey = null; AutoVerifySignatures = false;
		consumingSomething = false; bound = false;
		GoogleIABManager.ClearHandlers();
	}
}
