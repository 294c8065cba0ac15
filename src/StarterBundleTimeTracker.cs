/*
 * Keeps a countdown window for starter bundles, measured from a stored start time. Initialize must
 * run first: it stores the start time and app version if absent, subscribes Refresh to settings
 * changes, and calls it once. With the per-version setting on, Refresh restarts the window
 * whenever the app version changes. GetTimeLeft compares elapsed time against a remotely set
 * duration, two days by default, and both ShouldDisplay and TimeLeftString read its result.
 */
using FLU;

public static class StarterBundleTimeTracker
{
  private const string INSTALL_DATE_KEY = "StarterBundleTimeTracker_InstallDate";
  private const string LAST_VERSION_KEY = "StarterBundleTimeTracker_LastVersion";

  private const string SETTINGS_OBJECT = "StarterBundles";
  private const string SETTINGS_BUNDLE_DURATION = "Duration";
  private const string SETTINGS_BUNDLE_PER_VERSION = "PerVersion";

  private const float SECOND = 1.0f;
  private const float MINUTE = 60.0f;
  private const float HOUR   = 3600.0f;
  private const float DAY    = 86400.0f;

  private const float DEFAULT_DURATION = 2.0f * DAY;

  /// <summary>
  /// Guards Initialize so the settings handler is subscribed only once.
  /// </summary>
  private static bool initialized = false;

  public static void Initialize()
  {
    if (initialized)
    {
      return;
    }

    if (!KeychainPrefs.HasKey(INSTALL_DATE_KEY))
    {
      KeychainPrefs.SetFloat(INSTALL_DATE_KEY, UtilScript.CurrentUnixTime());
    }

    if (!KeychainPrefs.HasKey(LAST_VERSION_KEY))
    {
      KeychainPrefs.SetString(LAST_VERSION_KEY, Platform.getAppVersion());
    }

    FetchSettings.SettingsChangedEvent += Refresh;

    initialized = true;
  
    // Initial Refresh
    Refresh();
  }

  /// <summary>
  /// With PerVersion on, a new version is written and the start time is reset to now. With it off,
  /// the stored version is left as it was, so turning it on later restarts the window at the next
  /// refresh if the version has changed.
  /// </summary>
  private static void Refresh()
  {
    if (FetchSettings.GetInstance == null)
    {
      return;
    }

    bool perVersion = FetchSettings.GetInstance.GetSetting<bool>(false, SETTINGS_OBJECT, SETTINGS_BUNDLE_PER_VERSION);
    if (perVersion)
    {
      string version    = Platform.getAppVersion();
      string oldVersion = KeychainPrefs.GetString(LAST_VERSION_KEY);

      if (version != oldVersion)
      {
        KeychainPrefs.SetString(LAST_VERSION_KEY, version);
        KeychainPrefs.SetFloat(INSTALL_DATE_KEY, UtilScript.CurrentUnixTime());
      }
    }
  }

  private static float? GetTimeLeft()
  {
    if (FetchSettings.GetInstance == null || !initialized)
    {
      return null;
    }

    float duration = FetchSettings.GetInstance.GetSetting<float>(DEFAULT_DURATION, SETTINGS_OBJECT, SETTINGS_BUNDLE_DURATION);
    if (duration <= 0)
    {
      return null;
    }

    float installDate = KeychainPrefs.GetFloat(INSTALL_DATE_KEY);
    float timeElapsed = UtilScript.CurrentUnixTime() - installDate;

    // A duration of 172800 with 3600 elapsed gives 169200. Elapsed time past the duration, or
    // negative time when the clock is behind the stored start, gives null.
    return timeElapsed < duration && timeElapsed >= 0.0f ? (duration - timeElapsed) : (float?)null;
  }

  public static bool ShouldDisplay()
  {
    return GetTimeLeft().HasValue;
  }

  public static string TimeLeftString()
  {
    float? left = GetTimeLeft();
    if (!left.HasValue)
    {
      return string.Empty;
    }

    float timeLeft = left.Value;
    string result = "Only ";

    int numDays = UnityEngine.Mathf.FloorToInt(timeLeft / DAY);
    if (numDays > 0)
    {
      timeLeft -= DAY * numDays;
      result += string.Format("{0} {1} ", numDays, (numDays != 1 ? "days" : "day"));
    }

    int numHours = UnityEngine.Mathf.FloorToInt(timeLeft / HOUR);
    // Once a larger unit is shown, smaller units are shown even at zero: 169200 gives "Only 1 day
    // 23 hours 0 minutes  left!".
    if (numHours > 0 || numDays > 0)
    {
      timeLeft -= HOUR * numHours;
      result += string.Format("{0} {1} ", numHours, (numHours != 1 ? "hours" : "hour"));
    }

    int numMinutes = UnityEngine.Mathf.FloorToInt(timeLeft / MINUTE);
    if (numMinutes > 0 || numDays > 0 || numHours > 0)
    {
      timeLeft -= MINUTE * numMinutes;
      result += string.Format("{0} {1} ", numMinutes, (numMinutes != 1 ? "minutes" : "minute"));
    }

    // With under one minute remaining, the whole text is replaced and "Only" is dropped.
    if (numDays == 0 && numHours == 0 && numMinutes == 0)
    {
      result = "1 minute left!";
    }
    else
    {
      result += " left!";
    }

    return result;
  }
}
