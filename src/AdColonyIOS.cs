/*
 * Reward-video provider backed by AdColony. It configures the SDK with one zone and reports videos
 * only when that zone has both a video and a reward ready. When a reward result arrives, it
 * credits Bucks through the manager.
 */
using UnityEngine;

public class AdColonyIOS : VideoProvider {
  private const string APP_ID = "YOUR_ADCOLONY_APP_ID";
  private const string ZONE_ID = "YOUR_ADCOLONY_ZONE_ID";

  public override bool SupportsPlatform(RuntimePlatform platform) {
    if (platform == RuntimePlatform.IPhonePlayer) return true;
    if (GameConstants.app_platform != "Google") return false;
    return platform == RuntimePlatform.Android;
  }

  public override void Initialize() {
    AdColony.Configure(FLU.Platform.getAppVersion(), APP_ID, new string[]{ZONE_ID});
    AdColony.OnV4VCResult += OnV4VCResult;
  }

  public override bool HasVideos() {
    return AdColony.IsVideoAvailable(ZONE_ID) && AdColony.IsV4VCAvailable(ZONE_ID);
  }

  public override void ShowVideo() {
    AdColony.ShowV4VC(false);
  }

  private void OnV4VCResult(bool success, string name, int amount) {
    // Failed or zero-amount results credit nothing.
    if (success && amount > 0) {
      offerwallManager.GotCurrency(InventoryManager.ComsumableType.Bucks, amount);
    }
  }
}
