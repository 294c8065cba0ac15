/*
 * A persistent single manager that rebuilds Android local notifications. On Start, on every pause
 * or resume, on a setting change and on ForceReschedule, it purges all pending ones. If the stored
 * setting is on, it then invokes ScheduleNotificationEvent so other code can schedule fresh ones.
 */
using UnityEngine;

public class LocalNotificationsManager : MonoBehaviour
{
    /// <summary>
    /// Key of the setting that toggles local notifications on and off
    /// </summary>
    public const string NOTIFICATION_KEY = "LocalNotify";

    /// <summary>
    /// Hold reference to generic local notification class
    /// </summary>
	private static LocalNotificationsManager sharedInstance = null;

    public delegate void ScheduleLocalNotificationDelegate();

    /// <summary>
    /// Get local notification manager
    /// </summary>
    public static LocalNotificationsManager Instance
    {
        get { return sharedInstance; }
    }

    /// <summary>
    /// This should only be called in one scene
    /// </summary>
    void Awake()
    {
        if (sharedInstance != null)
        {
            // A later copy destroys its whole GameObject, so the first instance is the only one
            // kept.
            Destroy(gameObject); return;
        }
	
        sharedInstance = this;
        DontDestroyOnLoad(sharedInstance);
    }

    // Use this for initialization
    void Start()
    {
        UpdateNotifications();
    }

    void OnApplicationPause(bool paused)
    {
        UpdateNotifications();
    }

    private void UpdateNotifications()
    {
        // clear notifications
        AndroidNotificationBinding.PurgeNotifications();

        // if we don't want local notifications, be done
        if (!IsLocalNotificationsEnabled())
        {
            return;
        }

        // create notifications:
        // we're not in the background but we still want to reschedule
        // notifications so that they're ready for when we go into 
        // background later
        ScheduleNotificationEvent();
    }

    public bool ToggleLocalNotificationsEnabled()
    {
        SetLocalNotificationsEnabled(!IsLocalNotificationsEnabled());
        // Reads the value back after saving, so the result is the new state.
        return IsLocalNotificationsEnabled();
    }

    public void SetLocalNotificationsEnabled(bool enabled)
    {
        KeychainPrefs.SetInt(NOTIFICATION_KEY, enabled ? 1 : 0);
        UpdateNotifications();
    }

    public bool IsLocalNotificationsEnabled()
    {
        // Defaults to 1, so notifications count as enabled until the setting is first saved.
        return KeychainPrefs.GetInt(NOTIFICATION_KEY, 1) != 0;
    }

    public void ForceReschedule()
    {
        UpdateNotifications();
    }

    /// <summary>
    /// Starts as an empty lambda so it can be invoked without a null check; adding with += keeps
    /// it, while assigning with = replaces it.
    /// </summary>
    public static ScheduleLocalNotificationDelegate ScheduleNotificationEvent = () => {};
}
