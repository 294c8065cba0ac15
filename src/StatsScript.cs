/*
 * Controls the stats screen. Start hides the platform leaderboard buttons, showing and wiring the
 * GameCircle button only on Amazon builds, and wires the gems and Facebook leaderboard buttons.
 * UpdateStats reads the saved totals from KeychainPrefs into the labels each time it is called.
 * The gems count label is registered with the Coins consumable, so it follows that balance.
 */
using UnityEngine;

public class StatsScript : MonoBehaviour {
	private float hiScore;
	private float totalCoins;
	private float earnedRings;
	private int totalDistance;
	private int gameCount;
	private int bestDist;
	
	public UILabel hiScoreText;
	public UILabel earnedRingsText;
	public UILabel bestDistText;
	public UILabel totalCoinsText;
	
	public UILabel totalDistanceText;
	public UILabel totalGamesCount;
	
	public UILabel multiplierText;
	
	public UIButton moreGemsButton;
	public UILabel gemsCountText;
	public StorePopupManager inAppStore;
	
	public UIPanel statsPanel;

	public UIButton gcButton;
	public UIButton agcButton;
	public UIButton fbLeaderboardButton;
	// Use this for initialization
	void Start() {
		if(gcButton){
			gcButton.gameObject.SetActiveRecursively(false);
		}
		
		if(agcButton){
			
			agcButton.gameObject.SetActiveRecursively(false);
			
			// Only a platform string containing "Amazon" gets the button wired to GC and shown
			// again.
			if(GameConstants.app_platform.Contains("Amazon"))
			{
				UIButtonMessage buttonMessage;		
				buttonMessage = agcButton.gameObject.AddComponent<UIButtonMessage>();
				buttonMessage.target = gameObject;
				buttonMessage.functionName = "GC";
				buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
				
				agcButton.gameObject.SetActiveRecursively(true);
			}
		}
	
		if(moreGemsButton)
		{
			UIButtonMessage buttonMessage = moreGemsButton.gameObject.AddComponent<UIButtonMessage>();
			buttonMessage.target = gameObject;
			buttonMessage.functionName = "MoreGemsButtonOnClick";
			buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
		}
	
		if(gemsCountText)
		{
			InventoryManager.instance.RegisterConsumableText(InventoryManager.ComsumableType.Coins, gemsCountText);
		}
		if(fbLeaderboardButton){
			UIButtonMessage buttonMessage = fbLeaderboardButton.gameObject.AddComponent<UIButtonMessage>();
			buttonMessage.target = gameObject;
			buttonMessage.functionName = "FBLeaderboardButtonOnClick";
			buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
		}
	}

	//called when gamecenter/playservice button is pressed
	void GC() {
		GameHud.GetInstance.PlayButtonSound();
		
		StatsTracking.logEvent("Game Center","Origin","Stats");
		StatsTracking.CommitLogTransaction();
		
		if(GameConstants.app_platform.Contains("Amazon")){
			GameCircle.showLeaderboardsOverlay();
		}
	}
	
	
	public void UpdateStats(){
		
		
		if(gcButton){
			gcButton.gameObject.SetActiveRecursively(false);
		}
		
		// The button is hidden and reshown on every refresh, so its state follows the platform
		// check each time stats are shown.
		if(agcButton){
			agcButton.gameObject.SetActiveRecursively(false);
			
			if(GameConstants.app_platform.Contains("Amazon")){
				agcButton.gameObject.SetActiveRecursively(true);
			}
		}
		string gemColorHex = "[" + NGUITools.EncodeColor(new Color(0.1921569f, 0.6588235f, 1.0f, 1.0f)) + "]";
		// The multiplier shown is the completed achievement count plus 10, so three achievements
		// show "13*".
		this.multiplierText.text = (AchievementsManager.instance.GetCompletedAchievementCount() + 10) + "*";
		this.earnedRings = KeychainPrefs.GetInt("roundRings");
		this.hiScore = KeychainPrefs.GetFloat("bestScore");
		this.bestDist = KeychainPrefs.GetInt("bestDistance");
		this.gameCount = KeychainPrefs.GetInt("gameCount");
		this.totalDistance = KeychainPrefs.GetInt("totalDistance");
		this.totalCoins = KeychainPrefs.GetFloat("totalCollected");		
				
		// Ring and coin totals carry the blue colour tag after the leading symbol, and distances
		// get a trailing "<".
		this.hiScoreText.text = this.hiScore + "";
		this.earnedRingsText.text = ">  " +gemColorHex+ this.earnedRings;
		this.bestDistText.text = this.bestDist + "<";
		this.totalCoinsText.text = ">  " +gemColorHex+ this.totalCoins;
		this.totalDistanceText.text = this.totalDistance+ "<";
		this.totalGamesCount.text = this.gameCount+ "";
	
	}

	private void MoreGemsButtonOnClick()
	{
		inAppStore.Activate("Stats Page", StoreManager.CategoryType.InAppCurrency, null, false, null );
		GameHud.GetInstance.PlayButtonSound();
	}
	void FBLeaderboardButtonOnClick() {
		
		// Without a Facebook connection this only prompts to connect with an empty callback, so
		// the leaderboard is not opened afterwards.
		if(!SocialManager.instance.IsConnectedToFB()){
			SocialManager.instance.PromptFbConnect(delegate(){});
		}
		else {
			GameHud.GetInstance.FBLeaderboardActivate();
			GameHud.GetInstance.HidePanel(GameHud.Panels.StatsPanel);
		}
		GameHud.GetInstance.PlayButtonSound();

	}
}
