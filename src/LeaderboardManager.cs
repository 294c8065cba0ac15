/*
 * Keeps friends' best all-time distance scores so that gameplay can report which friend's score
 * was just passed. InitLeaderboard syncs achievement progress once, then loads the friend list
 * into an id-to-name map. LoadScores checks the weekly friends board, and if it holds any scores,
 * LoadAllTime fills a score-to-name map and a sorted score list. CheckForFriendsScore walks that
 * list during a run.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;

public class LeaderboardManager : MonoBehaviour {
	private Dictionary<string, string> idToUserName = new Dictionary<string, string>();
	private Dictionary<long, string> scoreToName = new Dictionary<long, string>();
	private List<long> scoreList = new List<long>();
	private long lastFriendScoreToBeat;
	public static LeaderboardManager instance;
	
	// Leaderboard ID's set in "Leaderboard List" of developer console
	public static string scoreLeaderboardID = "com.brinerex.streaker.lead_highscore";
	public static string distanceLeaderboardID = "com.brinerex.streaker.lead_distance";
	public static string coinLeaderboardID = "com.brinerex.streaker.lead_coin";
	private bool syncGC;
	
	void Awake() {
		// Only the first instance becomes the singleton. Later ones return early and keep syncGC
		// false, so they never sync achievements.
		if (instance != null) {
			return;
		}

		instance = this;
		syncGC = true;
	}
	
	public void InitLeaderboard() {
		if (syncGC)
		{
			AchievementsManager.instance.UpdateAchievementProgress();
			syncGC = false;
		}
		
		Social.localUser.LoadFriends((bool success) => {
			if (success) 
			{
				// The map is rebuilt on every successful load, and a friend id that appears twice
				// is added once.
				idToUserName.Clear();
				foreach (var friend in Social.localUser.friends) 
				{
					if (!idToUserName.ContainsKey(friend.id)) 
					{
						idToUserName.Add(friend.id, friend.userName);
					}
				}
				LoadScores();
			} 
			else 
			{
				UtilScript.Log("Leaderboard initializing failed to load friends");
			}
		});
	}
	
	private void LoadScores() 
	{
		var leaderboard = Social.CreateLeaderboard();
		leaderboard.id = distanceLeaderboardID;
		leaderboard.userScope = UserScope.FriendsOnly;
		leaderboard.timeScope = TimeScope.Week;
		leaderboard.LoadScores((bool success) => {
			if (success && leaderboard.scores.Length > 0) 
			{
				//Continue to get the "best friend"
				LoadAllTime();
			}
		});
	}
	
	private void LoadAllTime()
	{
		var leaderboard = Social.CreateLeaderboard();
		leaderboard.id = distanceLeaderboardID;
		leaderboard.userScope = UserScope.FriendsOnly;
		leaderboard.timeScope = TimeScope.AllTime;
		leaderboard.LoadScores((bool success) => {
			if (success && leaderboard.scores.Length > 0) 
			{
				string text = "Leaderboard:\n";
				scoreToName.Clear();
				scoreList.Clear();
				foreach (var score in leaderboard.scores) 
				{
					if (idToUserName.ContainsKey(score.userID)) 
					{
						// Each score and each name is stored only once, so a friend with an equal
						// score, or a name already mapped, is left out.
						if (!scoreToName.ContainsKey(score.value) && !scoreToName.ContainsValue(idToUserName[score.userID])) 
						{
							long checkScore = score.value;
							scoreToName.Add(checkScore, idToUserName[score.userID]);
							scoreList.Add(checkScore);
							
						} 
					} 
					
					text += "\t" + score.userID + " " + score.formattedValue + " " + score.date + "\n";
				}
				UtilScript.Log(text);
				// Ascending order lets CheckForFriendsScore reach the lowest passed score first.
				scoreList.Sort();
			}
		});
	}
	
	/// <summary>
	/// Returns the name of the lowest friend score that currScore now exceeds and that is above the
	/// last one reported, or null. With scores 100, 250 and 400 and a currScore of 260, calls
	/// return the 100 friend, then the 250 friend, then null until 400 is passed.
	/// </summary>
	public string CheckForFriendsScore(float currScore) 
	{
		// Not logged in, can't check leaderboards
		if (!Social.localUser.authenticated) 
		{
			return null;
		}
		
		// I guess if they died this round, need to reset the "last beaten" score
		if (currScore < lastFriendScoreToBeat) 
		{
			// Reporting then starts again from the lowest friend score.
			lastFriendScoreToBeat = 0;
		}

		foreach (long checkScore in scoreList) 
		{
			// Zero scores are never reported.
			if (checkScore != 0 && currScore > checkScore && checkScore > lastFriendScoreToBeat) 
			{
				lastFriendScoreToBeat = checkScore;
				if (scoreToName.ContainsKey(checkScore)) 
				{
					string name = scoreToName[checkScore]; 
					return name;
				} 
				else 
				{
					return null;
				}
			}
		}
		return null;
	}
}
