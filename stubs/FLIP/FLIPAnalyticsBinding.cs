// Stand-in for the publisher's FLIP SDK analytics binding: every call is recorded in Calls (name and arguments),
// and the player facts it is told are kept (gender, age, games played, currency totals, real-money purchases).
using System.Collections.Generic;

public static class FLIPAnalyticsBinding
{
	public class Call
	{
		public string Name;
		public object[] Args;
		public override string ToString() { return Name + "(" + string.Join(", ", Args) + ")"; }
	}

	public static readonly List<Call> Calls = new List<Call>();
	public static string Gender;
	public static int? Age;
	public static int GamesPlayed, ItemsPurchased, RealPurchases;
	public static FLIPCurrencyValues TotalCurrency;

	static void Record(string name, params object[] args) { Calls.Add(new Call { Name = name, Args = args }); }

	public static void ClearApp() { Record("ClearApp"); Forget(); }
	public static void ItemPurchased() { ItemsPurchased++; Record("ItemPurchased"); }
	public static void ReportVirtualPurchase(string itemName, FLIPCurrencyValues price) { Record("ReportVirtualPurchase", itemName, price); }

	public static void ReportAmazonPurchase(FLIPCurrencyValues currencyValues, string productIdentifier, string productValue, string receipt, string user, bool isSandboxed)
	{
		RealPurchases++;
		Record("ReportAmazonPurchase", currencyValues, productIdentifier, productValue, receipt, user, isSandboxed);
	}

	public static void ReportGooglePurchase(FLIPCurrencyValues currencyValues, string productIdentifier, string productValue, string signedData, string signature, bool isSandboxed)
	{
		RealPurchases++;
		Record("ReportGooglePurchase", currencyValues, productIdentifier, productValue, signedData, signature, isSandboxed);
	}

	public static void CurrencyEarned(FLIPCurrencyValues values) { Record("CurrencyEarned", values); }
	public static void CurrencySpent(FLIPCurrencyValues values) { Record("CurrencySpent", values); }
	public static void CurrencyPurchased(FLIPCurrencyValues values) { Record("CurrencyPurchased", values); }
	public static void SetTotalCurrency(FLIPCurrencyValues values) { TotalCurrency = values; Record("SetTotalCurrency", values); }
	public static void GamePlayed() { GamesPlayed++; Record("GamePlayed"); }
	public static void SetGender(string gender) { Gender = gender; Record("SetGender", gender); }
	public static void SetAge(int age) { Age = age; Record("SetAge", age); }

	static void Forget() { Gender = null; Age = null; GamesPlayed = ItemsPurchased = RealPurchases = 0; TotalCurrency = null; }

	internal static void ResetState() { Calls.Clear(); Forget(); }
}
