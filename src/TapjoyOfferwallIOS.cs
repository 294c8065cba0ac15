/*
 * iOS offerwall provider using the Tapjoy plugin. Plugin callbacks arrive as messages named after
 * plugin events and fill nullable fields that a coroutine waits on. The order is connection first,
 * then the point balance, then spending all of it, after which the spent amount is credited as
 * Bucks.
 */
using System.Collections;

public class TapjoyOfferwallIOS : OfferwallProvider {
  private const string APP_ID = "YOUR_TAPJOY_APP_ID";
  private const string APP_SECRET = "YOUR_TAPJOY_SECRET";
  private const string GAMEOBJECT_NAME = "TapjoyOfferwallIOS";

  /// <summary>
  /// Null until a connect callback fires; HasOffers treats null as no offers.
  /// </summary>
  private bool? connected;
  private bool checkingForCurrency;
  private int? fetchedTapPoints;
  private int? spentTapPoints;

  public override bool SupportsPlatform(UnityEngine.RuntimePlatform platform) {
    return platform == UnityEngine.RuntimePlatform.IPhonePlayer;
  }

  public override void Initialize() {
    // The object is renamed to the handler name given to the plugin so that its messages reach
    // this component.
    gameObject.name = GAMEOBJECT_NAME;
    TapjoyPlugin.SetCallbackHandler(GAMEOBJECT_NAME);
    StartTapjoy();
  }

  public override bool HasOffers() {
    return connected ?? false;
  }

  public override void ShowOfferwall() {
    TapjoyPlugin.ShowOffers();
  }

  public override void CheckForNewCurrency() {
    // Only one check runs at a time; calls made during a check are ignored.
    if (!checkingForCurrency) {
      StartCoroutine(CheckForNewCurrencyInternal());
    }
  }

  private void StartTapjoy() {
    UtilScript.Log("Starting Tapjoy!");
    TapjoyPlugin.RequestTapjoyConnect(APP_ID, APP_SECRET);
  }

  public void TapjoyConnectSuccess(string message) {
    UtilScript.Log("Tapjoy connected: " + message);
    connected = true;
    offerwallManager.RefreshAvailability();
  }

  public void TapjoyConnectFail(string message) {
    UtilScript.Log("Tapjoy connect failed: " + message);
    connected = false;
    offerwallManager.RefreshAvailability();
  }

  private IEnumerator EchoCoroutine(string msg) {
    for (int i = 0; i < 10; i++) {
      yield return null;
    }
    UtilScript.Log(msg);
  }

  private IEnumerator CheckForNewCurrencyInternal() {
    checkingForCurrency = true;

    // Each wait below ends only when the matching callback sets its field; the error callbacks set
    // zero so the waits still end.
    while (!connected.HasValue) {
      yield return null;
    }

    if (!connected.Value) {
      checkingForCurrency = false;
      yield break;
    }

    fetchedTapPoints = null;
    TapjoyPlugin.GetTapPoints();
    while (!fetchedTapPoints.HasValue) {
      yield return null;
    }

    // With nothing to claim, the spend step is skipped.
    if (fetchedTapPoints.Value <= 0) {
      checkingForCurrency = false;
      yield break;
    }

    spentTapPoints = null;
    TapjoyPlugin.SpendTapPoints(fetchedTapPoints.Value);
    while (!spentTapPoints.HasValue) {
      yield return null;
    }

    if (spentTapPoints.Value > 0) {
      UtilScript.Log("Tapjoy rewarded currency: " + spentTapPoints.Value);
      offerwallManager.GotCurrency(InventoryManager.ComsumableType.Bucks, spentTapPoints.Value);
    }

    checkingForCurrency = false;
  }

  public void TapPointsLoaded(string message) {
    fetchedTapPoints = TapjoyPlugin.QueryTapPoints();
  }

  public void TapPointsLoadedError(string message) {
    fetchedTapPoints = 0;
  }

  /// <summary>
  /// Success records the whole fetched balance as spent, so fetching 40 credits 40.
  /// </summary>
  public void TapPointsSpent(string message) {
    spentTapPoints = fetchedTapPoints.Value;
  }

  public void TapPointsSpendError(string message) {
    spentTapPoints = 0;
  }
}
