/*
 * Game-over ad slot that hands its panel and image to the truck ad controller and reports Playing
 * until AdPanelDismissed is called. The last instance to wake becomes CurrentInstance.
 */
using UnityEngine;

public class TruckAdProvider : GameOverAdProvider {

  public UIPanel adPanel;
  public Renderer adImage;

  private static TruckAdProvider currentInstance = null;
  public static TruckAdProvider CurrentInstance {
    get { return currentInstance; }
  }
  private bool running = false;

  private void Awake() {
    currentInstance = this;
  }

  public override string GetAdTag() { return "TruckAds"; }

  public override bool RunAd() {
    running = TruckAdControl.instance.GameOver(adPanel, adImage);
    return running;
  }

  public override AdStatus GetAdStatus() {
    return running ? AdStatus.Playing : AdStatus.Dismissed;
  }

  public void AdPanelDismissed() {
    running = false;
  }

}
