/*
 * Base for offerwall networks. The manager sets Manager, then calls Initialize, HasOffers,
 * ShowOfferwall and CheckForNewCurrency, and subclasses report rewards back through it.
 */
using UnityEngine;

public abstract class OfferwallProvider : MonoBehaviour {
  protected OfferwallManager offerwallManager;

  public abstract bool SupportsPlatform(RuntimePlatform platform);
  public abstract void Initialize();

  public abstract bool HasOffers();
  public abstract void ShowOfferwall();
  public abstract void CheckForNewCurrency();

  public OfferwallManager Manager {
    set {
      offerwallManager = value;
    }
  }
}
