// Stand-in for the game's native Android local-notification plugin: AndroidNotification and
// AndroidNotificationBinding. Added notifications wait in Pending until committed, then stay in Scheduled
// until purged; a committed notification replaces a scheduled one with the same id and time.
using System.Collections.Generic;

public class AndroidNotification
{
	public int notificationId;
	public string title;
	public string tickerText;
	public string alertBody;
	public long notifyTime;
}

public static class AndroidNotificationBinding
{
	public static readonly List<AndroidNotification> Pending = new List<AndroidNotification>();
	public static readonly List<AndroidNotification> Scheduled = new List<AndroidNotification>();

	public static void AddNotification(AndroidNotification notification) { Pending.Add(notification); }

	public static void CommitNotifications()
	{
		foreach (AndroidNotification n in Pending)
		{
			Scheduled.RemoveAll(s => s.notificationId == n.notificationId && s.notifyTime == n.notifyTime);
			Scheduled.Add(n);
		}
		Pending.Clear();
	}

	public static void PurgeNotifications() { Pending.Clear(); Scheduled.Clear(); }
}
