// Stand-in for the Java side of the game's Android offer plugins, reached through AndroidJavaObject:
// com.brinerex.currency.CurrencyManager keeps the currency the player earned on the offer networks (the host adds
// to Balance, as an offer completed on a wall); a balance check sends the game's callback (UnitySendMessage to the
// object and method it was given) on the next frame when there is a balance to take; consumeCurrency takes an
// amount off when the balance holds it. com.brinerex.unityplugin.multiwall.WallManager opens the offerwall.
using UnityEngine;

namespace com.brinerex.currency
{
	public class CurrencyManager
	{
		public static float Balance;
		readonly string objectName, methodName;

		public CurrencyManager(object context, string objectName, string methodName, bool sponsorpay, bool flurry, bool aarki, bool tapjoy,
			string sponsorpaySecret, string flurryKey, string aarkiApp, string aarkiSecret, string tapjoyApp, string tapjoySecret)
		{
			this.objectName = objectName;
			this.methodName = methodName;
		}

		public void startCheckingForBalanceUpdate() { SdkHost.Later(() => { if (Balance > 0f) SdkHost.Send(objectName, methodName, ""); }); }

		public float requestCurrentBalance() { return Balance; }

		public bool consumeCurrency(float amount)
		{
			if (amount < 0f || amount > Balance) return false;
			Balance -= amount;
			return true;
		}
	}
}

namespace com.brinerex.unityplugin.multiwall
{
	public class WallManager
	{
		public WallManager(string providerOrder, string udid, object context, string flurryDefaultFree, string flurryDefaultPaid, string currencyName,
			string flurryKey, string aarkiApp, string tapjoyApp)
		{
			Debug.Log("Offerwall opened: " + providerOrder + " (" + currencyName + ")");
		}
	}
}
