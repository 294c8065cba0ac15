/*
 * Tracks the player's Facebook score and friends' scores. RefreshScore runs on start, on resume
 * and on connect. It fetches the player's own score from "me/scores" and sends one FQL multi-query
 * that FBScoresParser turns into friends' scores and the current player. ReportScore posts a score
 * only when it beats the known one; if the own score is still unknown, it refreshes first and
 * reports from the callback. The presentable list and the tombstone tracker are built from the
 * cached results, and every request needs a Facebook connection and network reachability.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Prime31;

public class FBScoreManager : MonoBehaviour {
	/// <summary>
	/// Three named queries: "scores" for friends' scores, "friends" for friends who use the app,
	/// and "user" for the current user; the parser needs all three names.
	/// </summary>
	private const string FriendsScoresFQL = @"{""scores"" : ""SELECT user_id,value FROM score WHERE user_id IN (SELECT uid2 FROM friend WHERE uid1 = me())"", ""friends"" : ""SELECT uid, name, pic_square FROM user WHERE is_app_user AND uid IN (SELECT uid2 FROM friend WHERE uid1 = me())"",""user"" : ""SELECT uid, name, pic_square FROM user WHERE uid = me()""}";
	private SocialManager socialManager;

	/// <summary>
	/// Null until the first successful score fetch; ReportScore uses this to choose between
	/// refreshing first and posting directly.
	/// </summary>
	private long? currentScore;
	private List<FBScore> friendsScores;
	private FBPlayer currentPlayer;
	
	private void Awake() {
		socialManager = GetComponent<SocialManager>();
	}

	private void Start() {
		RefreshScore();
	}

	private void OnApplicationPause(bool paused) {
		if(!paused) {
			RefreshScore();
		}
	}

	private bool FacebookAvailable() {
		return socialManager.IsConnectedToFB() && Application.internetReachability != NetworkReachability.NotReachable;
	}

	public void ConnectedToFacebook() {
		RefreshScore();
	}

	/// <summary>
	/// Returns true only when a post is sent. E.g. with a known score of 100, a score of 150 is
	/// posted, while 100 returns false; an unknown score or no connection also returns false.
	/// </summary>
	public bool ReportScore(long score) {
		if(!FacebookAvailable()) return false;

		if(!currentScore.HasValue) {
			RefreshScore(score);
		} else if (score > currentScore.Value) {
			DoReportScore(score);
			return true;
		}
		return false;
	}
	
	private void RefreshScore(long? scoreToReport = null) {
		if(!FacebookAvailable()) return;
		Facebook.instance.graphRequest("me/scores", delegate(string error, object response) {
			long parsedScore;
			if(error == null && ParseScore(response, out parsedScore)) {
				currentScore = parsedScore;
				// By now currentScore is set, so the nested ReportScore call posts directly
				// instead of refreshing again.
				if(scoreToReport.HasValue && currentScore != null && scoreToReport.Value > currentScore) {
					ReportScore(scoreToReport.Value);
				}
			} else {
				UtilScript.Log("[FB] error getting score: " + (error != null ? error : "Failed to parse score"));
			}
		});
		Dictionary<string, object> parameters = new Dictionary<string, object>() {{"q", FriendsScoresFQL}};
		Facebook.instance.graphRequest("fql", Prime31.HTTPVerb.GET, parameters, delegate(string error, object response) {
			if(error == null) {
				FBScoresParser scoresParser = new FBScoresParser();
				if(scoresParser.ParseFQLResponse(response)) {
					friendsScores = scoresParser.scoreList;
					currentPlayer = scoresParser.currentPlayer;
				}
			} else {
				UtilScript.Log("[FB] Scores error: " + error);
			}
		});
	}

	/// <summary>
	/// Returns false only for a malformed response; an empty data list or a missing score counts as
	/// success with value 0, meaning no score yet.
	/// </summary>
	private bool ParseScore(object response, out long value) {
		value = 0;
		if(response == null) return false;
		if(!(response is Hashtable)) return false;
		Hashtable h = (Hashtable) response;
		if(!h.ContainsKey("data") || !(h["data"] is ArrayList)) return false;
		ArrayList a = (ArrayList) h["data"];
		if(a.Count == 0) return true;
		Hashtable first = (Hashtable) a[0];
		if(!first.ContainsKey("score")) return true;
		object parsedScore = NumberConverter.Convert(first["score"], typeof(long));
		if(parsedScore == null) return true;
		value = (long) parsedScore;
		return true;
	}

	private void DoReportScore(long score) {
		Dictionary<string, object> parameters = new Dictionary<string, object>() {{"score", score.ToString()}};
		Facebook.instance.graphRequest("me/scores", Prime31.HTTPVerb.POST, parameters, delegate(string error, object response) {
			// currentScore moves only when the server answers true, so a failed post leaves the
			// old value for the next comparison.
			if(error == null && response is bool && (bool) response) {
				currentScore = score;
			} else if(error != null) {
				UtilScript.Log("[FB] Score report failed: " + error);
			}
		});
	}

	public List<FBScore> BuildPresentableScoreList() {
		if(!currentScore.HasValue) return null;
		return BuildPresentableScoreList(currentScore.Value);
	}

	/// <summary>
	/// Copies the friends list, adds the current player with newScore, and sorts it descending; a
	/// null score sorts as 0.
	/// </summary>
	public List<FBScore> BuildPresentableScoreList(long newScore) {
		if(!socialManager.IsConnectedToFB() || friendsScores == null || currentPlayer == null) return null;
		List<FBScore> scores = new List<FBScore>(friendsScores);
		FBScore newEntry = new FBScore();
		newEntry.player = currentPlayer;
		newEntry.score = newScore;
		scores.Add(newEntry);
		scores.Sort(delegate(FBScore x, FBScore y) {
			return y.score.GetValueOrDefault().CompareTo(x.score.GetValueOrDefault());
		});
		
		return scores;
	}

	public FBTombstoneTracker BuildTombstoneTracker() {
		if(!socialManager.IsConnectedToFB() || friendsScores == null || currentPlayer == null) return null;
		return new FBTombstoneTracker(friendsScores);
	}
}
