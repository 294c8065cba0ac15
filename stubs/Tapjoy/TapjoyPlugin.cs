// Stand-in for the Tapjoy Unity plugin's TapjoyPlugin. Its answers are messages sent, on the next frame, to the
// callback GameObject named by SetCallbackHandler (TapjoyConnectSuccess/Fail, TapPointsLoaded/LoadedError,
// TapPointsSpent/SpendError). The point balance is kept: the host awards points (an offer completed on the
// offerwall) and a spend takes them off, failing when the balance is short. Offerwall shows are counted.
public static class TapjoyPlugin
{
	public static bool RefuseConnect;
	public static int OfferwallShows;
	public static string AppId, SecretKey;
	static string handler;
	static bool connected;
	static int points;

	public static int Points { get { return points; } }

	public static void AwardTapPoints(int amount) { points += amount; }

	public static void SetCallbackHandler(string handlerName) { handler = handlerName; }

	public static void RequestTapjoyConnect(string appId, string secretKey)
	{
		AppId = appId; SecretKey = secretKey;
		SdkHost.Later(() => {
			connected = !RefuseConnect;
			SdkHost.Send(handler, connected ? "TapjoyConnectSuccess" : "TapjoyConnectFail", connected ? "" : "connect refused");
		});
	}

	public static void ShowOffers()
	{
		if (!connected) return;
		OfferwallShows++;
		UnityEngine.Debug.Log("Tapjoy: offerwall opened");
	}

	public static void GetTapPoints()
	{
		SdkHost.Later(() => SdkHost.Send(handler, connected ? "TapPointsLoaded" : "TapPointsLoadedError", connected ? points.ToString() : "not connected"));
	}

	public static int QueryTapPoints() { return points; }

	public static void SpendTapPoints(int amount)
	{
		SdkHost.Later(() => {
			bool ok = connected && amount >= 0 && amount <= points;
			if (ok) points -= amount;
			SdkHost.Send(handler, ok ? "TapPointsSpent" : "TapPointsSpendError", ok ? points.ToString() : "balance too low");
		});
	}

	internal static void ResetState()
	{
		RefuseConnect = false; OfferwallShows = 0; AppId = SecretKey = null;
		handler = null; connected = false; points = 0;
	}
}
