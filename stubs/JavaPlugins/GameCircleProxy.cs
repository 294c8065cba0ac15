// Stand-in for the Java side of the game's GameCircle proxy (com.brinerex.proxyprime31.GameCircleProxy), reached
// through AndroidJavaClass: a batch of achievement progress and leaderboard scores goes to GameCircle, one log line each.
using System.Collections;
using UnityEngine;

namespace com.brinerex.proxyprime31
{
	public class GameCircleProxy
	{
		public static void batchGameCircle(string json)
		{
			foreach (object o in MiniJSON.Json.Deserialize(json) as IList ?? new ArrayList())
			{
				IDictionary r = o as IDictionary;
				if (r == null) continue;
				Debug.Log(r.Contains("leaderboardId") ? "GameCircle: score " + r["score"] + " reported to " + r["leaderboardId"]
					: "GameCircle: achievement " + r["achievementId"] + " at " + r["progress"] + "% reported");
			}
		}
	}
}
