/*
 * Fills one friend's leaderboard row. It shows the score, or "No score" in its own colour when the
 * score is missing, and starts loading the profile picture from its URL.
 */
using UnityEngine;

public class FBLeaderboardListItem : MonoBehaviour {
	public UILabel nameLabel;
	public UILabel scoreLabel;
	public FBProfilePicSprite profilePic;
	public Color validScoreColor, noScoreColor;
	
	public void PopulateFields(FBScore score) {
		nameLabel.text = score.player.name;
		if (score.score.HasValue) {
			scoreLabel.text = score.score.Value.ToString();
			scoreLabel.color = validScoreColor;
		} else {
			scoreLabel.text = "No score";
			scoreLabel.color = noScoreColor;
		}
		profilePic.LoadImage(score.player.profilePicUrl);
	}
}
