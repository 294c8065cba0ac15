/*
 * Rations the rare "fat guy" props: click counts down fatGuyTimer. Once it reaches zero, each
 * IsNowAGoodTimeForAFatGuy call has about a 15% chance to say yes and restart the countdown at
 * fatGuyTimerIncrease. The values come from FetchSettings, with 50 as the default, and are loaded
 * on enable or lazily on first use.
 */
using UnityEngine;

public class FatGuyManager : Singleton<FatGuyManager>
{
  public int fatGuyTimer = 50;
  public int fatGuyTimerIncrease = 50;
  public bool loaded;

  void Awake()
  {
    if (SingletonFailure())
    {
      return;
    }
  }

  void OnEnable(){
    LoadSettings();
  }

  void LoadSettings()
  {
    // This function can theoretically be called before fetchsettings awake, in which
    // case instance will be null. If no fetch settings is found, promptly return.
    PrintDebug("LoadSettings()");
    FetchSettings fs = FetchSettings.GetInstance;
    if (fs)
    {
      fatGuyTimer = fs.GetSetting<int>(50, "fatGuyTimer");
      fatGuyTimerIncrease = fs.GetSetting<int>(50, "fatGuyTimerIncrease");
      loaded = true;
    }
  }

  public void click()
  {
    fatGuyTimer--;
  }

  public bool IsNowAGoodTimeForAFatGuy()
  {
    if (!loaded)
      LoadSettings();
    // Example: with the timer at 50, fifty clicks bring it to 0, and then Random.value must be
    // above 0.85 for a yes.
    if (fatGuyTimer > 0)
      return false;
    if (UnityEngine.Random.value <= 0.85f)
      return false;
    fatGuyTimer = fatGuyTimerIncrease;
    return true;
  }
}
