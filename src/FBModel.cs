/*
 * Data holders for Facebook players and scores; FBScore starts with an empty FBPlayer, and its
 * score stays null until a value is known.
 */
using UnityEngine;

public class FBPlayer {
	public string name;
	public string facebookId;
	public string profilePicUrl;

	public override string ToString() {
		return "[FBPlayer " + name + " (" + facebookId + ") - " + profilePicUrl + " ]";
	}
}

public class FBScore {
	public FBPlayer player;
	public long? score;

	public FBScore() {
		player = new FBPlayer();
	}

	public override string ToString() {
		if(score.HasValue) {
			return "[FBScore Player: " + player + " Score: " + score.Value + " points]";
		} else {
			return "[FBScore Player: " + player + " ]";
		}
	}
}
