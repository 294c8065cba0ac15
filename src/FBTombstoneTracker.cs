/*
 * Reports a friend whose score the player has just passed, as the score rises during a run, using
 * its own copy of a list sorted descending.
 */
using UnityEngine;
using System.Collections.Generic;

public class FBTombstoneTracker {

	private List<FBScore> scoreList;
	private long previousScore;

	public FBTombstoneTracker(List<FBScore> scoreList) {
		this.scoreList = new List<FBScore>(scoreList);
		previousScore = 0;
	}

	/// <summary>
	/// With scores 500, 300, 100 and previousScore 0, a score of 150 returns the player at 100. A
	/// following score of 200 then finds no score in (150, 200] and stops at 100, so it returns
	/// false.
	/// </summary>
	public bool CheckTombstone(long score, out string name) {
		FBScore tombstone = null;
		for(int i = 0; i < scoreList.Count; i++) {
			FBScore current = scoreList[i];
			if(!current.score.HasValue) continue;
			long currentScore = current.score.Value;
			if(previousScore < currentScore && currentScore <= score) {
				tombstone = current;
				break;
			} else if (score > currentScore) {
				break;
			}
		}
		previousScore = score;
		if(tombstone != null) {
			name = tombstone.player.name;
			return true;
		}
		name = null;
		return false;
	}
}
