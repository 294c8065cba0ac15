/*
 * Base for reward-video networks. The manager sets Manager, then calls Initialize, HasVideos and
 * ShowVideo, and subclasses credit rewards through it.
 */
using UnityEngine;

public abstract class VideoProvider : MonoBehaviour {
  protected OfferwallManager offerwallManager;

  public abstract bool SupportsPlatform(RuntimePlatform platform);
  public abstract void Initialize();

  public abstract bool HasVideos();
  public abstract void ShowVideo();

  public OfferwallManager Manager {
    set {
      offerwallManager = value;
    }
  }
}
