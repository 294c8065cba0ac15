// Stand-in for Amazon GameCircle as the game's Unity plugin exposes it: GameCircle (global) and
// AmazonUnitySuite.GameCircleManager. init signs in the local player the host names (default "local-user")
// unless the host refuses, then reports the service ready; overlays asked for are recorded. Achievement
// updates go through the game's Java proxy; their answer is raised by the host (RaiseUpdateAchievement).
using System;
using System.Collections.Generic;
using AmazonUnitySuite;

public static class GameCircle
{
	public static string PlayerAlias = "local-user";
	public static bool RefuseSignIn;
	public static bool IsReady { get; private set; }
	public static readonly List<string> OverlaysShown = new List<string>();

	public static void init(bool supportsWhispersync, bool supportsPlayerLogin, bool supportsAchievements, bool supportsLeaderboards)
	{
		SdkHost.Later(() => {
			IsReady = !RefuseSignIn;
			GameCircleManager.Service(IsReady ? null : "CANNOT_AUTHORIZE");
		});
	}

	public static void showAchievementsOverlay() { OverlaysShown.Add("achievements"); }

	public static void showLeaderboardsOverlay() { OverlaysShown.Add("leaderboards"); }

	internal static void ResetState()
	{
		PlayerAlias = "local-user"; RefuseSignIn = false; IsReady = false;
		OverlaysShown.Clear();
		GameCircleManager.ClearHandlers();
	}
}

namespace AmazonUnitySuite
{
	public static class GameCircleManager
	{
		public static event Action serviceReadyEvent;
		public static event Action<string> serviceNotReadyEvent;
		public static event Action updateAchievementSucceededEvent;
		public static event Action<string> updateAchievementFailedEvent;

		// Host: the answer to an achievement update sent through the proxy.
		public static void RaiseUpdateAchievement(bool success, string error = null)
		{
			if (success) { if (updateAchievementSucceededEvent != null) updateAchievementSucceededEvent(); }
			else if (updateAchievementFailedEvent != null) updateAchievementFailedEvent(error ?? "update failed");
		}

		internal static void Service(string failure)
		{
			if (failure == null) { if (serviceReadyEvent != null) serviceReadyEvent(); }
			else if (serviceNotReadyEvent != null) serviceNotReadyEvent(failure);
		}

		internal static void ClearHandlers() { serviceReadyEvent = null; serviceNotReadyEvent = null; updateAchievementSucceededEvent = null; updateAchievementFailedEvent = null; }
	}
}
