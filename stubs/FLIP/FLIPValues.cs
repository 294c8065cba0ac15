// Stand-in for the publisher's FLIP SDK value types: FLIPCurrencyValues (an amount per currency index) and
// FLIPAppSettings (the app's configuration, kept as given).
using System.Collections.Generic;
using System.Linq;

public class FLIPCurrencyValues
{
	readonly SortedDictionary<int, int> amounts = new SortedDictionary<int, int>();

	public FLIPCurrencyValues() { }

	public FLIPCurrencyValues(int index, int amount) { SetAmount(index, amount); }

	public void SetAmount(int index, int amount) { amounts[index] = amount; }

	public int AmountAtIndex(int index) { int v; return amounts.TryGetValue(index, out v) ? v : 0; }

	public override string ToString() { return string.Join(",", amounts.Select(kv => kv.Key + ":" + kv.Value)); }
}

public class FLIPAppSettings
{
	public static FLIPAppSettings Instance { get; internal set; }
	public string AccountName, AccessGroup, AppID, BuildPlatform;
	public int CurrencyCount;
	public bool HandlesAppActionReporting, TestMessages;

	static FLIPAppSettings() { Instance = new FLIPAppSettings(); }
}
