using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using com.brinerex.mint;
using MiniJSON;
using AmazonUnitySuite;

public class AchievementsManager : MonoBehaviour {
	
	public delegate void OnBackClicked();
	
	private const int AGC_CONNECT_ATTEMPTS = 4;
	static string reportStateSuffix = ".rs";
	public static string newAchievementListKey = "achieve.newlist";
	static string countSuffix = ".c";
	
	public GameObject regularTitle;
	public GameObject earnedTitle;
	public GameObject regularTitleText;
	public GameObject earnedTitleText;
	
	private bool shouldRecheckState = false;
	
	private bool regularTitleActive = false;
	
	[HideInInspector]
	public Dictionary<string, Achievement> codeToAchievement = new Dictionary<string, Achievement>();
	
	private string agcConnectState = string.Empty;
	private int agcConnectAttempt = 0;
	
	public AbstractItemsList scrollListObject;
	
	// scroll view items
	public UILabel titleText;
	public UILabel gemCount;
	public UIButton moreGemsButton;
	
	public UIButton gameCenterButton;
	public UIButton gameCircleButton;
	public UIButton backButton;
	public UIButton closeButton;
	
	// received from caller
	public OnBackClicked backClickDelegate;
	public GameObject panelParent;
	public GenericDialog dialog;
	
	public static bool achievementsIsActive = false;
	
	public static AchievementsManager instance;
	
	StoreItem lastUnlockedStoreItem = null;

	public GameCenterConnectScreen gameCenterScreen;

	public List<object> androidAchievementBatch;

	void Awake()
	{													
		if(instance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		instance = this;			
		
		if(backButton)
		{
			UIButtonMessage message = backButton.gameObject.AddComponent<UIButtonMessage>();
			message.target = base.gameObject;
			message.functionName = "BackButtonOnClick";
			message.trigger = UIButtonMessage.Trigger.OnClick;
		}
		if(closeButton)
		{
			UIButtonMessage message = closeButton.gameObject.AddComponent<UIButtonMessage>();
			message.target = base.gameObject;
			message.functionName = "BackButtonOnClick";
			message.trigger = UIButtonMessage.Trigger.OnClick; 
		}
		if(gameCircleButton && GameConstants.app_platform.Contains("Amazon"))
		{
			UIButtonMessage message = gameCircleButton.gameObject.AddComponent<UIButtonMessage>();
			message.target = base.gameObject;
			message.functionName = "GCircleButtonOnClick";
			message.trigger = UIButtonMessage.Trigger.OnClick;
			GameCircleManager.updateAchievementSucceededEvent += reportAchievementSucceeded;
			GameCircleManager.updateAchievementFailedEvent += reportAchievementFailed;
			GameCircleManager.serviceReadyEvent+= reportServiceReady;
			GameCircleManager.serviceNotReadyEvent+= reportServiceNotReady;
			ConnectAGC();
			this.androidAchievementBatch = new List<object>();
		}
		enableGameServicesButtons();
		LoadAchievements();
	}

	void enableGameServicesButtons()
	{
		if(gameCenterButton)
		{
			gameCenterButton.gameObject.SetActiveRecursively(false);
		}
		if(gameCircleButton)
		{
			gameCircleButton.gameObject.SetActiveRecursively(false);

			if(GameConstants.app_platform.Contains("Amazon"))
			{
				gameCircleButton.gameObject.SetActiveRecursively(true);
			}
		}	
	}
	
	void Start()
	{
		if(moreGemsButton)
		{			
			UIButtonMessage message = moreGemsButton.gameObject.AddComponent<UIButtonMessage>();
			message.target = base.gameObject;
			message.functionName = "MoreGemsButtonOnClick";
			message.trigger = UIButtonMessage.Trigger.OnClick;
		} 
		
		if(gemCount)
		{
			gemCount.text = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins).ToString();
			InventoryManager.instance.AddConsumableChangeDelegate(new InventoryManager.OnConsumableChanged(UpdateGems));
		}

	}
	
	void Update()
	{
		if(shouldRecheckState)
		{
			if(regularTitleActive)
			{
				earnedTitle.active = false;
				earnedTitleText.active = false;
				regularTitle.active = true;
				regularTitleText.active = true;
				backButton.gameObject.SetActiveRecursively(true);
				closeButton.gameObject.SetActiveRecursively(false);
			}
			else
			{
				earnedTitle.active = true;
				earnedTitleText.active = true;
				regularTitle.active = false;
				regularTitleText.active = false;
				backButton.gameObject.SetActiveRecursively(false);
				closeButton.gameObject.SetActiveRecursively(true);
			}
			
			shouldRecheckState = false;
		}
	}
	
	public void UpdateGems()
	{
		gemCount.text = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins).ToString();
	}
		
	private void ConnectAGC() {
		if(agcConnectAttempt > AGC_CONNECT_ATTEMPTS)
		{
			return;
		}
		agcConnectAttempt++;
		Invoke("AGCInit", Mathf.Pow(2f, agcConnectAttempt));
		
	}
	
	private void AGCInit() {
		
		GameCircle.init(
            false,      // whispersync
            true,       // player login
            true,       // achievements
            false       // leaderboards
            );		
	}
	
	public void reportServiceNotReady(string state)
	{
		UtilScript.Log("Report AGC NOT ready:" + state);
		this.agcConnectState = state;
		ConnectAGC();
	}
	public void reportServiceReady()
	{
		UtilScript.Log("Report AGC ready");
		this.agcConnectState = "A-OK";
	}
	public void reportAchievementSucceeded()
	{
		UtilScript.Log("Report achievement succeeded" );
	}
	public void reportAchievementFailed(string err)
	{
		UtilScript.Log("Report achievement failed:" + err);
	}
	
	public bool IsAGCConnected()
	{
		return ("A-OK" == this.agcConnectState);
	}
	
	
	void LoadAchievements()
	{		
		UnityEngine.Object[] achievementArray = Resources.LoadAll("Achievements",typeof(Achievement));
		foreach (UnityEngine.Object obj in achievementArray)
		{			
			Achievement achievement = (Achievement)obj;
			codeToAchievement.Add(achievement.code,achievement);
		}
	}
		
	public int GetCompletedAchievementCount()
	{
		int count = 0;
		foreach(Achievement achievement in codeToAchievement.Values)
		{
			int countReached = KeychainPrefs.GetInt(achievement.code + countSuffix);
			if(countReached >= achievement.targetEventCount)
			{
				count ++;
			}
		}
		return count;
	}
	
	public void SetAchievementActive(bool active, List<int> achievementsCompleted = null)
	{
		panelParent.SetActiveRecursively(true);
		if(achievementsCompleted == null)
		{
			regularTitle.active = true;
			earnedTitle.active = false;
			regularTitleText.active = true;
			earnedTitleText.active = false;
			regularTitleActive = true;

			if(backButton)
				backButton.gameObject.active = true;
			if(closeButton)
				closeButton.gameObject.active = false;
		}
		else
		{
			regularTitle.active = false;
			earnedTitle.active = true;
			regularTitleText.active = false;
			earnedTitleText.active = true;
			regularTitleActive = false;
			
			if(backButton)
				backButton.gameObject.active = false;
			if(closeButton)
				closeButton.gameObject.active = true;
		}	
		
		if(active)
		{				
			if(panelParent)
			{
				panelParent.SetActiveRecursively(true);
			}
			
			enableGameServicesButtons();

			FLIPCallbacks.HwBackButtonPressed = BackButtonOnClick;

			if(achievementsCompleted!=null)
			{
				scrollListObject.LoadListItems(achievementsCompleted);
			}
			else
			{
                scrollListObject.LoadListItems();
			}
			
			achievementsIsActive = true;
		}
		else
		{               
			GameHud.GetInstance.BringMainMenuBackIn();
			scrollListObject.UnloadListItems();
		}
		
		shouldRecheckState = true;
	}
	
	IEnumerator FlagAchievementsInactive(float timeToWait)
	{
		yield return new WaitForSeconds(timeToWait);
		if(panelParent)
		{
			panelParent.SetActiveRecursively(false);
		}
		
		achievementsIsActive = false;
	    
		if(backClickDelegate != null)
		{
			backClickDelegate();
		}
	}
	
	void BackButtonOnClick() 
	{                		
		SetAchievementActive(false, null);

		GameHud.GetInstance.PlayButtonSound();	
		panelParent.SetActiveRecursively(false);
		if(backClickDelegate == null)
			GameHud.GetInstance.GoToMainMenu(false);
		StartCoroutine(FlagAchievementsInactive(0f));
		backButton.gameObject.SetActiveRecursively(false);
	}

	void MoreGemsButtonOnClick()
	{
	  if (GameHud.GetInstance.inAppStorePopup)
        {
            GameHud.GetInstance.inAppStorePopup.Activate("Achievements", StoreManager.CategoryType.InAppCurrency, null, false, null);
        }
		GameHud.GetInstance.PlayButtonSound();	
	}
	
	void GCircleButtonOnClick()
	{
		GameHud.GetInstance.PlayButtonSound();	

		StatsTracking.logEvent("Game Center","Origin","Achievements");
		StatsTracking.CommitLogTransaction();
		GameCircle.showAchievementsOverlay();
	}
	
	/// general 
	public Achievement AchievementForCode(string code)
	{		
		if(codeToAchievement.ContainsKey(code))
			return codeToAchievement[code];
		return null;
	}
	public Dictionary<string, Achievement> GetCodeToAchievementsDict()
	{
		return codeToAchievement;
	}
	
	//call this to check an achievement
		public void CheckAchievement(Achievement details, int count, bool externalCount)
		{   
			int countReached = count;
			
			//do not need to add if count is ext
			if(externalCount == false)
			{
				int lastCount = 0;
				if(KeychainPrefs.HasKey(details.code + countSuffix))
				{
					lastCount = KeychainPrefs.GetInt(details.code + countSuffix);
				}
				
				lastCount += count;
				countReached = lastCount;
			}
			
			if(countReached >= details.targetEventCount)
			{
				
				ReportToGameCenter(details, 1.0F);
			}
			// prevent double counting
			if(externalCount == false)
			{
				KeychainPrefs.SetInt((details.code + countSuffix), countReached);
			}
		}
	//call this to check an achievement by code, this can be easier than setting up your pointer in some situations
		public void CheckAchievement(string achievementCode, int count, bool externalCount)
		{  
			if(codeToAchievement.ContainsKey(achievementCode))
			{			
				Achievement checkingAchievement = AchievementForCode(achievementCode);	
				CheckAchievement(checkingAchievement, count, externalCount);
			}
			else
			{
				UtilScript.LogError("Attempting to check achievement on invalid achievement code: " + achievementCode);	
			}
		}

		public bool ReportAchievementComplete(string achievementCode) 
		{
            float prevProgress = 0;

			if(codeToAchievement.ContainsKey(achievementCode))
			{
				if(KeychainPrefs.HasKey(achievementCode))
				{
					prevProgress = KeychainPrefs.GetFloat(achievementCode);
				}	
				
				// only report it if the achievement isn't already complete
				if(prevProgress < 100.0F) 
				{
					CheckAchievement(AchievementForCode(achievementCode), 1, false);
					return true;
				}				
			}
			else
			{
				UtilScript.LogError("Attempting to report achievement complete on invalid achievement code: " + achievementCode);	
			}
			
			return false;
		}
	
	public void IncrementAchievementCount(Achievement details, int amountToIncrement)
	{   
		CheckAchievement(details, amountToIncrement, false);
	}
	
	public bool IncrementAchievementCount(string achievementCode, int amountToIncrement) 
	{
		float prevProgress = 0;

		if(codeToAchievement.ContainsKey(achievementCode))
		{
			if(KeychainPrefs.HasKey(achievementCode))
			{
				prevProgress = KeychainPrefs.GetFloat(achievementCode);
			}	
			
			// only report it if the achievement isn't already complete
			if(prevProgress < 100.0F) 
			{
				IncrementAchievementCount(codeToAchievement[achievementCode], amountToIncrement);
				
				// update progress incase we completed the achievement with that report
				if(KeychainPrefs.HasKey(achievementCode))
				{
					prevProgress = KeychainPrefs.GetFloat(achievementCode);
				}	
				
				if(prevProgress >= 100.0F) 
				{
					return true;
				}
				
			}		
		}
		else
		{
			UtilScript.LogError("Attempting to incrememnt achievement count on invalid achievement code: " + achievementCode);	
		}
		
		return false;
	}
	
	
	public void UpdateAchievementProgress()
	{
      StartCoroutine(UpdateGameCenterAsync());
	}
	
	
	IEnumerator UpdateGameCenterAsync()
	{
		foreach(Achievement achieve in codeToAchievement.Values)
		{
			ReportToGameCenter(achieve);
			yield return new WaitForSeconds(.1f);  // to allow gamecenter interact
		}


		CommitReporting();
	}
	
	private void ReportToGameCenter(Achievement details)
	{
		int countReached = KeychainPrefs.GetInt(details.code + countSuffix);		
		ReportToGameCenter(details,((float)countReached)/details.targetEventCount);
	}

	public void ReportLeaderboard( string leaderboardId, long score )
	{
		Dictionary<string,object> report = new Dictionary<string, object>();
		report.Add("marker", "leaderboard");
		report.Add("leaderboardId", leaderboardId);
		report.Add("score", score);

		this.androidAchievementBatch.Add(report);
	}

	public void CommitReporting()
	{
		if("Amazon" == GameConstants.app_platform && IsAGCConnected())
		{
			string jsonString = Json.Serialize(this.androidAchievementBatch);
			using(AndroidJavaClass jc = new AndroidJavaClass("com.brinerex.proxyprime31.GameCircleProxy"))
			{
	     		jc.CallStatic("batchGameCircle", jsonString);	
			}
			this.androidAchievementBatch = new List<object>();
		}
	}

	private void ReportToGameCenter(Achievement achievement, float prct)
	{
		int convertedPrct = Mathf.RoundToInt(prct * 100);

		float prevProgress = 0;
		
		if(KeychainPrefs.HasKey(achievement.code))
		{
			prevProgress = KeychainPrefs.GetFloat(achievement.code);
		}
		KeychainPrefs.SetFloat(achievement.code, convertedPrct >= 100 || prevProgress >= 100.0F ? 100 : convertedPrct); // report achievement as being so far complete; a completed one stays complete
		
		// only report it if the achievement isn't already complete
		if(prevProgress < 100.0F && convertedPrct >= 100)                           // so achievement was incomplete but will complete
		{			
			string achievementNotice = "Achievement completed:\n" + achievement.achievementName;
			
			// give player reward if any
			if(achievement.rewardItem != null)
			{
				achievementNotice += "\nReceived reward: " + achievement.rewardItem.productName;
				UtilScript.Log("Achievement completed: "+ achievement.achievementName +", giving reward: " + achievement.rewardItem.productName);		
				
				InventoryManager.instance.AchievementComplete(achievement.rewardItem);
				lastUnlockedStoreItem = achievement.rewardItem;

                StatsTracking.logEvent("Achievement Unlock - " + lastUnlockedStoreItem.productName, "TotalSessionTime", StatsTracking.GetInstance.GetTotalSessionToDate());
			}
			else
			{
				StoreItem achievementStoreItem = StoreManager.instance.CheckForAchievementRewards(achievement);
				if(achievementStoreItem)
				{
					lastUnlockedStoreItem = achievementStoreItem;					
                    StatsTracking.logEvent("Achievement Unlock - " + achievementStoreItem.productName, "TotalSessionTime", StatsTracking.GetInstance.GetTotalSessionToDate());
				}
				
			}
			StatsTracking.CommitLogTransaction();
		}

		if("Amazon" == GameConstants.app_platform)
		{
			Dictionary<string,object> report = new Dictionary<string, object>();
			report.Add("marker", "achievement");
			report.Add("achievementId", achievement.AmazonCode);
			report.Add("progress", convertedPrct >= 100 ? 100 : convertedPrct);
			this.androidAchievementBatch.Add(report);
		}

		if(UnityEngine.Social.localUser.authenticated)
		{	
			String reportKey = achievement.code + reportStateSuffix + "." + UnityEngine.Social.localUser.id ;
			int prevConverted = KeychainPrefs.GetInt(reportKey, 0);
			int toReport = (convertedPrct >= 100) ? 100 : convertedPrct;
			bool shouldReport = prevConverted != toReport && toReport > 0 && prevConverted < 100;

#if UNITY_IPHONE
			if(shouldReport)
            {
				UnityEngine.Social.ReportProgress(achievement.gkIdentifier, (double)toReport, (bool success) => {
					// handle success or failure
					if(success)
					{
						UtilScript.Log("Report to gamecenter succeed:" + achievement.code + ", " + prevConverted + " -> " + toReport);
						KeychainPrefs.SetInt(reportKey, toReport);
					}
					else
					{
						UtilScript.Log("Report to gamecenter FAILED:" + achievement.code + ", " + prevConverted + " -> " + toReport);
					}
				});
			} else {
				UtilScript.Log("ignore report of " + achievement.code + ", " + prevConverted + " -> " + toReport);
			}
#endif
		}
		else
		{			
			UtilScript.Log("User not logged in to GameCenter, couldn't report " + achievement.code);
		}
	}
	
	public StoreItem GetLastUnlockedItem()
	{
		StoreItem cur = lastUnlockedStoreItem;
		lastUnlockedStoreItem = null;
		return cur;
	}
}
