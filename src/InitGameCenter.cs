/*
 * Keeps itself across scene loads, re-authenticates the local social user on resume, and starts
 * the leaderboard once authentication succeeds.
 */
using UnityEngine;

public class InitGameCenter : MonoBehaviour
{
	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	private void OnApplicationPause(bool pausing)
	{
		if (!pausing)
		{
			Social.localUser.Authenticate(ProcessAuthentication);
		}
	}

	private void ProcessAuthentication(bool success)
	{
		if (success)
		{
			LeaderboardManager.instance.InitLeaderboard();
		}
	}
}
