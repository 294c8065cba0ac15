/*
 * Dialog that lets the player pick between the offerwall and reward videos. Show re-reads
 * availability, closes the dialog when nothing is offered, and enables one button per available
 * type. Each choice plays the button sound, opens that offer through the manager and hides the
 * dialog.
 */
using UnityEngine;

public class OfferwallDialog : MonoBehaviour {
  public GameObject cancelButton;
  public GameObject offersButton;
  public GameObject videosButton;

  public void Show() {
    OfferwallManager.Availability availability = OfferwallManager.GetAvailability();
    if (availability != OfferwallManager.Availability.None) {
			// Reactivating the whole dialog also turns the cancel button back on, so the hide
			// setting below is re-applied on every Show.
			gameObject.SetActiveRecursively(true);
		} else {
      gameObject.SetActiveRecursively(false);
      return;
    }

    if (FetchSettings.GetInstance != null && FetchSettings.GetInstance.GetSetting<bool>(false, "hideOfferwallCloseButton")) {
      cancelButton.SetActiveRecursively(false);
    }

    offersButton.SetActiveRecursively(OfferwallManager.AvailabilityContainsOfferType(availability, OfferwallManager.OfferType.Offerwall));
    videosButton.SetActiveRecursively(OfferwallManager.AvailabilityContainsOfferType(availability, OfferwallManager.OfferType.Video));
  }

  private void OfferwallButtonOnClick() {
    GameHud.GetInstance.PlayButtonSound();
    OfferwallManager.Show(OfferwallManager.OfferType.Offerwall);
    Hide();
  }

  private void VideoButtonOnClick() {
    GameHud.GetInstance.PlayButtonSound();
    OfferwallManager.Show(OfferwallManager.OfferType.Video);
    Hide();
  }

  private void CancelButtonOnClick() {
    GameHud.GetInstance.PlayButtonSound();
    Hide();
  }

  public void Hide() {
    gameObject.SetActiveRecursively(false);
  }
}
