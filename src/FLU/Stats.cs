/*
 * Counts launches and exits in PlayerPrefs so a launch with no matching exit can be reported as a
 * crash. CountLaunch and CountExit alternate. Report passes the stored counts and a persistent
 * guid to a LaunchService. A new app version resets the counts.
 */
using System;
using UnityEngine;


namespace FLU {
  public static class Stats {
    private const string LaunchKey = "FLULaunchCount";
    private const string ExitKey = "FLUExitCount";
    private const string VersionKey = "FLUAppVersion";
    private const string GUIDKey = "FLUGUID";

    /// <summary>
    /// Repeated calls do nothing until the other counter runs, so each launch is paired with at
    /// most one exit.
    /// </summary>
    private static bool countedLaunch = false;
    private static bool countedExit = false;
    
    public static int GetLaunchCount() {
      return PlayerPrefs.GetInt(LaunchKey, 0);
    }
    
    public static int GetExitCount() {
      return PlayerPrefs.GetInt(ExitKey, 0);
    }

    public static void CountLaunch() {
		if (countedLaunch) {
			return;
		}
		Debug.Log ("Count Launch!!");
      string version = Platform.getAppVersion();
      string oldVersion = PlayerPrefs.GetString(VersionKey);
      // On a version change, Reset sets launches to 1 and exits to 0 in place of the increment, so
      // this launch is still counted.
      if (!version.Equals(oldVersion)) {
        Debug.Log ("New app version (" + oldVersion + " -> " + version + "), resetting stats");
        Reset();        
        PlayerPrefs.SetString(VersionKey, version);                  
		KeychainPrefs.Save ();
      } else {
        int launchCount = PlayerPrefs.GetInt(LaunchKey, 0);
        launchCount++;
        PlayerPrefs.SetInt(LaunchKey, launchCount);
		KeychainPrefs.Save ();
      }

      countedLaunch = true;
      countedExit = false;
    }

    public static void CountExit() {
		if (countedExit) {
			return;
		}
		Debug.Log ("Count Exit!!");
      int exitCount = PlayerPrefs.GetInt(ExitKey, 0);
      exitCount++;
      PlayerPrefs.SetInt(ExitKey, exitCount);
      KeychainPrefs.Save();

      countedExit = true;
      countedLaunch = false;
    }    

    public static void Reset() {
      // Since the app version was just bumped, we want to do one final launch
      PlayerPrefs.SetInt(LaunchKey, 1);
      PlayerPrefs.SetInt(ExitKey, 0);
      KeychainPrefs.Save();
    }

    public static void Report(GameObject go, string token) {
      string guid = PlayerPrefs.GetString(GUIDKey);
      if (string.IsNullOrEmpty(guid)) {
        guid = System.Guid.NewGuid().ToString();
        PlayerPrefs.SetString(GUIDKey, guid);
        KeychainPrefs.Save();
      }

      int launchCount = GetLaunchCount();
      int exitCount = GetExitCount();

      // Negative counts, or exits that have caught up with launches, are sent as 0 and 0.
      if (launchCount < 0 || exitCount < 0 || exitCount >= launchCount) {
        launchCount = 0;
        exitCount = 0;
      }

      // If we've already called CountLaunch, but not CountExit, assume this is a crash
      // and don't record nor report this launch.
      if (launchCount > exitCount && countedLaunch && !countedExit) {
        // 5 launches and 4 exits with only the launch counted gives 4, and LaunchService turns 4 -
        // 4 into 0 crashes.
        launchCount--;
      }
      
      // The service is added to go, so with destroyWhenFinished true, go itself is destroyed when
      // the request ends.
      LaunchService launchService = (LaunchService)go.AddComponent("LaunchService");
      launchService.reportLaunch(guid, token, launchCount, exitCount);
    }
  }
}
