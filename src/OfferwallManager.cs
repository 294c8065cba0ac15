/*
 * Singleton that collects the offerwall and video providers under its object and decides from
 * remote settings and provider state which offer types can be shown. For each type it opens the
 * first provider that is ready. Providers are registered in Awake only when they support the
 * running platform. Availability is recomputed on relaunch and on settings changes, then broadcast
 * through a static event. Currency is polled from offerwall providers at start, on relaunch and on
 * resume after a wall was shown, and providers report earned amounts through GotCurrency.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class OfferwallManager : MonoBehaviour {
  public enum Availability {
    None,
    Offerwall,
    Video,
    OfferwallAndVideo
  }

  public delegate void AvailabilityChangeDelegate(Availability available);
  /// <summary>
  /// Starts with an empty handler so it can be invoked with no subscribers.
  /// </summary>
  public static AvailabilityChangeDelegate AvailabilityChanged = delegate(Availability a){};

  public enum OfferType {
    Offerwall,
    Video
  }

  /// <summary>
  /// For example, Video with Offerwall gives false, OfferwallAndVideo with either type gives true,
  /// and None always gives false.
  /// </summary>
  public static bool AvailabilityContainsOfferType(Availability availability, OfferType offerType) {
    if (availability == Availability.None) {
      return false;
    } else if (availability == Availability.OfferwallAndVideo) {
      return true;
    } else if (availability == Availability.Offerwall && offerType == OfferType.Offerwall) {
      return true;
    } else if (availability == Availability.Video && offerType == OfferType.Video) {
      return true;
    } else {
      return false;
    }
  }

  private static OfferwallManager sharedInstance;

  /// <summary>
  /// Reports None until an instance has woken.
  /// </summary>
  public static Availability GetAvailability() {
    if (sharedInstance == null) {
      return Availability.None;
    }

    return sharedInstance.GetAvailabilityStatus();
  }

  public static void Show(OfferType offerType) {
    if (sharedInstance == null) {
      return;
    }

    if (offerType == OfferType.Offerwall) {
      sharedInstance.ShowOfferwall();
    } else if (offerType == OfferType.Video) {
      sharedInstance.ShowVideo();
    }
  }

  public static OfferwallManager Instance {
    get {
      return sharedInstance;
    }
  }

  private List<OfferwallProvider> offerwallProviders;
  private List<VideoProvider> videoProviders;
  /// <summary>
  /// Set when a wall is opened and cleared on relaunch; it gates the currency check on resume.
  /// </summary>
  private bool showedOfferwall;

  private void Awake() {
    // A second copy destroys itself, so the first instance stays the only one across scene loads.
    if (sharedInstance != null) {
      Destroy(gameObject);
      return;
    }

    sharedInstance = this;
    DontDestroyOnLoad(gameObject);

    offerwallProviders = new List<OfferwallProvider>();
    OfferwallProvider[] tmpOfferwallProviders = GetComponentsInChildren<OfferwallProvider>();
    foreach (OfferwallProvider provider in tmpOfferwallProviders) {
      if (provider.SupportsPlatform(Application.platform)) {
        // The manager is assigned before Initialize because providers call back into it from their
        // callbacks.
        provider.Manager = this;
        offerwallProviders.Add(provider);
        provider.Initialize();
      }
    }

    videoProviders = new List<VideoProvider>();
    VideoProvider[] tmpVideoProviders = GetComponentsInChildren<VideoProvider>();
    foreach (VideoProvider provider in tmpVideoProviders) {
      if (provider.SupportsPlatform(Application.platform)) {
        provider.Manager = this;
        videoProviders.Add(provider);
        provider.Initialize();
      }
    }

    FLIPCallbacks.ResumeLaunchDetected += AppRelaunched;

    FetchSettings.SettingsChangedEvent += RefreshAvailability;

    CheckForNewCurrency();
  }

  private void OnApplicationPause(bool paused) {
    // Only a resume after a wall was opened triggers a check, since that is when the player may
    // have earned currency outside the game.
    if (paused == false && showedOfferwall) {
      CheckForNewCurrency();
    }
  }

  private void AppRelaunched() {
    showedOfferwall = false;

    RefreshAvailability();
    CheckForNewCurrency();
  }

  public void ExplicitCheckForNewCurrency() {
    CheckForNewCurrency();
  }

  private void CheckForNewCurrency() {
    // Skipped while nothing is available. Video providers are never polled here; they credit
    // through their own result callbacks.
    if (GetAvailabilityStatus() == Availability.None) {
      return;
    }

    foreach (OfferwallProvider provider in offerwallProviders) {
      provider.CheckForNewCurrency();
    }
  }

  /// <summary>
  /// Keeps only providers whose type name appears in the Offers OfferwallOrder list, in that list's
  /// order; a list holding TapjoyOfferwallIOS and an unknown name yields just that provider. An
  /// unset list gives no providers, so offerwalls stay unavailable.
  /// </summary>
  private List<OfferwallProvider> GetOfferwallOrder() {
    var settings = FetchSettings.GetInstance;
    var orderedTypeStrings = settings.GetListSetting<string>(new List<string>(), "Offers", "OfferwallOrder");
    List<OfferwallProvider> orderedProviders = new List<OfferwallProvider>();
    foreach (var orderedTypeString in orderedTypeStrings) {
      foreach (var provider in offerwallProviders) {
        if (provider.GetType().ToString() == orderedTypeString) {
          orderedProviders.Add(provider);
          break;
        }
      }
    }

    return orderedProviders;
  }

  /// <summary>
  /// Same matching as GetOfferwallOrder, driven by the VideoOrder list.
  /// </summary>
  private List<VideoProvider> GetVideoOrder() {
    var settings = FetchSettings.GetInstance;
    var orderedTypeStrings = settings.GetListSetting<string>(new List<string>(), "Offers", "VideoOrder");
    List<VideoProvider> orderedProviders = new List<VideoProvider>();
    foreach (var orderedTypeString in orderedTypeStrings) {
      foreach (var provider in videoProviders) {
        if (provider.GetType().ToString() == orderedTypeString) {
          orderedProviders.Add(provider);
          break;
        }
      }
    }

    return orderedProviders;
  }

  public void RefreshAvailability() {
    AvailabilityChanged(GetAvailabilityStatus());
  }

  public Availability GetAvailabilityStatus() {
    // if there's no internet connection, offerwalls obviously can't be shown
    if (Application.internetReachability == NetworkReachability.NotReachable) {
      return Availability.None;
    }

    FetchSettings settings = FetchSettings.GetInstance;

    Availability availability = Availability.None;

    // Both feature flags default to false, so an unset setting disables that offer type.
    if (settings.GetSetting<bool>(false, "Offers", "OfferwallEnabled")) {
      List<OfferwallProvider> offerwalls = GetOfferwallOrder();
      foreach (OfferwallProvider offerwall in offerwalls) {
        if (offerwall.HasOffers()) {
          availability = Availability.Offerwall;
          break;
        }
      }
    }

    if (settings.GetSetting<bool>(false, "Offers", "VideoEnabled")) {
      List<VideoProvider> videos = GetVideoOrder();
      foreach (VideoProvider video in videos) {
        if (video.HasVideos()) {
          // Combines with an offerwall already found, so Offerwall plus a ready video becomes
          // OfferwallAndVideo.
          if (AvailabilityContainsOfferType(availability, OfferType.Offerwall)) {
            availability = Availability.OfferwallAndVideo;
          } else {
            availability = Availability.Video;
          }
          break;
        }
      }
    }

    return availability;
  }

  public void ShowOfferwall() {
    FetchSettings settings = FetchSettings.GetInstance;
    if (!settings.GetSetting<bool>(false, "Offers", "OfferwallEnabled")) {
      return;
    }

    List<OfferwallProvider> offerwalls = GetOfferwallOrder();
    foreach (OfferwallProvider offerwall in offerwalls) {
      if (offerwall.HasOffers()) {
        offerwall.ShowOfferwall();
        showedOfferwall = true;
        break;
      }
    }
  }

  public void ShowVideo() {
    FetchSettings settings = FetchSettings.GetInstance;
    if (!settings.GetSetting<bool>(false, "Offers", "VideoEnabled")) {
      return;
    }

    List<VideoProvider> videos = GetVideoOrder();
    foreach (VideoProvider video in videos) {
      if (video.HasVideos()) {
        video.ShowVideo();
        break;
      }
    }
  }

  public void GotCurrency(InventoryManager.ComsumableType type, int amount) {
    StartCoroutine(GotCurrencyInternal(type, amount));
  }

  /// <summary>
  /// Waits frame by frame until the inventory exists, so rewards that arrive before it loads are
  /// added as an Earned transaction once it does.
  /// </summary>
  private IEnumerator GotCurrencyInternal(InventoryManager.ComsumableType type, int amount) {
    while (InventoryManager.instance == null) {
      yield return null;
    }

    InventoryManager.instance.AddItemCount(type, amount, InventoryManager.TransactionType.Earned); 
  }
}
