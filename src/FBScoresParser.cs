/*
 * Turns an FQL multi-query response into a descending list of friends' scores and the current
 * player. Results are cleared first, and the data array is grouped by result-set name. Friends
 * create entries keyed by id, scores fill in entries that already exist, and the list is sorted.
 * The current player comes from the "user" set. BuildScoreList always assigns scoreList, so
 * success rests on finding a valid current player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FBScoresParser {
	/// <summary>
	/// Keyed by the friend's id string; a score whose user_id has no friend entry is dropped.
	/// </summary>
	private Dictionary<string, FBScore> parsedValues;
	public List<FBScore> scoreList;
	public FBPlayer currentPlayer;

	public bool ParseFQLResponse(object response) {
		// erase results
		Reset();
		if(response == null || !(response is Hashtable)) return false;
		Hashtable responseHashtable = (Hashtable) response;
		if(!responseHashtable.ContainsKey("data") || !(responseHashtable["data"] is ArrayList)) return false;
		// Entries without a string "name" or an ArrayList "fql_result_set" are skipped, and a
		// repeated name overwrites the earlier set.
		Dictionary<string, ArrayList> resultSets = ParseResultSets((ArrayList)responseHashtable["data"]);
		if(!resultSets.ContainsKey("scores") || !resultSets.ContainsKey("friends") || !resultSets.ContainsKey("user")) return false;
		// Friends must be parsed before scores, because ParseScores only fills entries that
		// already exist.
		ParseFriends(resultSets["friends"]);
		ParseScores(resultSets["scores"]);
		BuildScoreList();
		ParseCurrentPlayer(resultSets["user"]);
		return (scoreList != null) && (currentPlayer != null);
	}

	private void Reset() {
		parsedValues = new Dictionary<string, FBScore>();
		scoreList = null;
		currentPlayer = null;
	}

	private Dictionary<string, ArrayList> ParseResultSets(ArrayList dataArray) {
		Dictionary<string, ArrayList> resultSets = new Dictionary<string, ArrayList>();
		foreach(object t in dataArray) {
			Hashtable h = t as Hashtable;
			if(h != null) {
				string name = null;
				ArrayList result = null;
				if(h.ContainsKey("name") && h["name"] is string) name = (string) h["name"];
				if(h.ContainsKey("fql_result_set") && h["fql_result_set"] is ArrayList) result = (ArrayList) h["fql_result_set"];
				if(name != null && result != null) resultSets[name] = result;
			}
		}
		return resultSets;
	}

	private void ParseFriends(ArrayList friendsArray) {
		foreach(object t in friendsArray) {
			Hashtable userHashtable = t as Hashtable;
			if(userHashtable == null) continue;
			FBPlayer friend = ParseUser(userHashtable);
			if(friend != null) {
				FBScore entry = new FBScore();
				entry.player = friend;
				parsedValues[friend.facebookId] = entry;
			}
		}
	}

	private void ParseCurrentPlayer(ArrayList userArray) {
		foreach(object t in userArray) {
			Hashtable userHashtable = t as Hashtable;
			if(userHashtable == null) continue;
			FBPlayer user = ParseUser(userHashtable);
			if(user != null) {
				currentPlayer = user;
				break;
			}
		}
	}

	/// <summary>
	/// The uid must be numeric; it is converted to long and then to a decimal string so that it
	/// matches the string user_id in the scores set. A name is required, while the picture may be
	/// null.
	/// </summary>
	private FBPlayer ParseUser(Hashtable userHashtable) {
		long? uid = null;
		string name = null;
		string pic = null;
		if(userHashtable.ContainsKey("uid")) {
			object id = userHashtable["uid"];
			if(NumberConverter.IsNumeric(id.GetType())) {
				object uidLong = NumberConverter.Convert(id, typeof(long));
				if(uidLong != null) uid = (long) uidLong;
			}
		}
		if(userHashtable.ContainsKey("name") && userHashtable["name"] is string) name = (string) userHashtable["name"];
		if(userHashtable.ContainsKey("pic_square") && userHashtable["pic_square"] is string) pic = (string) userHashtable["pic_square"];
		if(uid != null && name != null) {
			string uidString = uid.Value.ToString();
			return new FBPlayer() {
				facebookId = uidString,
				name = name,
				profilePicUrl = pic
			};
		}
		return null;
	}

	private void ParseScores(ArrayList scoresArray) {
		foreach(object t in scoresArray) {
			Hashtable scoreHashtable = t as Hashtable;
			if(scoreHashtable == null) continue;
			string uid = null;
			long? value = null;
			// Matching is on the string form; e.g. a uid of 12345 is stored as "12345" and matches
			// a user_id of "12345".
			if(scoreHashtable.ContainsKey("user_id") && scoreHashtable["user_id"] is string) uid = (string) scoreHashtable["user_id"];
			if(scoreHashtable.ContainsKey("value")) {
				object scoreValue = scoreHashtable["value"];
				if(NumberConverter.IsNumeric(scoreValue.GetType())) {
					object scoreLong = NumberConverter.Convert(scoreValue, typeof(long));
					if(scoreLong != null) value = (long) scoreLong;
				}
			}
			FBScore score;
			if(value != null && uid != null && parsedValues.TryGetValue(uid, out score)) {
				score.score = value;
			}
		}
	}

	/// <summary>
	/// Sorts descending, with a missing score counting as 0, so 30, none, 10 becomes 30, 10, none;
	/// the order of ties is not fixed.
	/// </summary>
	private List<FBScore> BuildScoreList() {
		scoreList = new List<FBScore>(parsedValues.Values);
		scoreList.Sort(delegate(FBScore x, FBScore y) {
			return y.score.GetValueOrDefault().CompareTo(x.score.GetValueOrDefault());
		});
		return scoreList;
	}
}
