/*
 * Draws one achievement row. The progress stored under the achievement's code in KeychainPrefs
 * decides between two looks: unlocked, with white text, the revealed icon and the unlocked
 * background, or locked, with grey text, a black icon and the locked background.
 */
using UnityEngine;

public class AchievementListItem : MonoBehaviour {
	public const string LOCKED_SPRITE = "GUImenu_achievements_icon";
	public const string UNLOCKED_SPRITE = "GUImenu_achievements_icon_revealed";
	public UILabel achievementName;
	public UILabel achievementDesc;
	public GameObject lockedBG;
	public GameObject unlockedBG;
	public UISprite achievementIconToggle;
	
	public void SetAchievement(Achievement details) {
		achievementName.text = details.achievementName;
		float  progress = 0;
		// A missing key counts as 0 progress, and only 100 or more counts as complete, so 99.9
		// still shows as locked.
		if(KeychainPrefs.HasKey(details.code))
		{
			progress = KeychainPrefs.GetFloat(details.code);
		}
		if (progress >= 100f) {
			achievementDesc.text = details.oldDesc;
			// NGUI colour tags are put in front of the text. The unlocked state shows oldDesc and
			// the locked state shows newDesc.
			achievementDesc.text = "[" + NGUITools.EncodeColor(Color.white) + "]" + achievementDesc.text;
			achievementName.text = "[" + NGUITools.EncodeColor(Color.white) + "]" + details.achievementName;
			unlockedBG.active = true;
			lockedBG.active = false;
			achievementIconToggle.spriteName = UNLOCKED_SPRITE;
			achievementIconToggle.color = Color.white;
		} else {
			achievementDesc.text = details.newDesc;
			achievementDesc.text = "[" + NGUITools.EncodeColor(Color.grey) + "]" + achievementDesc.text;
			achievementName.text = "[" + NGUITools.EncodeColor(Color.grey) + "]" + details.achievementName;
			unlockedBG.active = false;
			lockedBG.active = true;
			achievementIconToggle.spriteName = LOCKED_SPRITE;
			achievementIconToggle.color = Color.black;
		}
	}
}
