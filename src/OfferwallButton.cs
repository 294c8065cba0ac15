/*
 * Button that shows itself only while the manager reports some offer type available, and opens the
 * offerwall dialog when tapped. It follows the manager's static availability event and re-checks
 * whenever it is enabled.
 */
using UnityEngine;

public class OfferwallButton : MonoBehaviour {
  private void Awake() {
    gameObject.SetActiveRecursively(false);
    
    // Clicks are routed to ButtonOnClick by adding the NGUI message component at runtime.
    UIButtonMessage buttonMessage = gameObject.AddComponent<UIButtonMessage>();
    buttonMessage.target = gameObject;
    buttonMessage.functionName = "ButtonOnClick";
    buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
  }

  private void Start() {
    OfferwallManager.AvailabilityChanged += OfferwallAvailabilityChanged;
    RefreshVisibility();
  }

  private void OnDestroy() {
    // Unsubscribing matters because the static event would otherwise keep calling into a destroyed
    // object.
    OfferwallManager.AvailabilityChanged -= OfferwallAvailabilityChanged;
  }

  private void OnEnable() {
    RefreshVisibility();
  }

  private void OfferwallAvailabilityChanged(OfferwallManager.Availability availabilty) {
    RefreshVisibility();
  }

  private void RefreshVisibility() {
    if (!gameObject.active) {
			return;
		}

    gameObject.SetActiveRecursively(OfferwallManager.GetAvailability() != OfferwallManager.Availability.None);

    if (GameOverScript.instance) {
      GameOverScript.instance.UpdateUpsellButtonPos();
    }
  }

  private void ButtonOnClick() {
    GameHud.GetInstance.offerwallDialog.Show();
  }
}
