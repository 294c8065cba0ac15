/*	GameOverScript.cs
*
* This script controls the gameover screen of the game. This script controls the score and button display.
* 
* The main portion of this controls the count up of the ring, distance and score and bucks collected.
* 
*/

using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// Runs the end-of-run results screen. On game over it reads the run's distance, gems, score and
/// multiplier from KeychainPrefs and the player, works out a tricycle gem bonus, and may first show
/// a collection-won panel for how the run ended. The results then go through OnCollectionWonClosed,
/// either straight away once the load screen is down or when that panel closes. That path shows
/// pending achievements, rings up the gems, fills and caches the labels, reports the score, and
/// moves on to an FB leaderboard, an ad or the main menu. When the screen opens without a fresh
/// run, the cached label texts are restored instead, and UpdateGameOverStuff separately chooses
/// which upsell button to show.
/// </summary>
public class GameOverScript : MonoBehaviour
{
#region PROPERTIES
	/// <summary>
	/// Set in LoadGameOverTextValues from the "runDistance" key and the ring collector's count.
	/// Both are floats, so the ring-up casts earnedRings to int.
	/// </summary>
	private float distance, earnedRings;
	/// <summary>
	/// Extra gems from the tricycle upgrade, added to earnedRings at ring-up. It is reset to 0 for
	/// each run, so it stays 0 when no tricycle was used.
	/// </summary>
	private int pogoGemBonus;
	/// <summary>
	/// Both are read from KeychainPrefs on game over. TextUpdate compares them to decide on a new
	/// high score, and roundScore is reported to the server truncated to a long.
	/// </summary>
	private float roundScore, bestScore;

    public UILabel distanceText, ringText, bucksText, bonusRingText,
		scoreTitleText;
	/// <summary>
	/// Replaced in Awake by scoreTitleText's own UIWidgetHelper. Code that changes the title sets
	/// this one visible and newHSTextHelper hidden, or the other way round.
	/// </summary>
	public UIWidgetHelper scoreTitleTextHelper;
	public UILabel newHSText;
	public UIWidgetHelper newHSTextHelper;

	public UILabel scoreText, objectiveText, multiplierText, avgFpsText, ringInventoryText;
	public UILabel sumAvgFpsLabelText;
    public UILabel sumAvgFpsText;
	/* count fps per round average */
    float fpsTotal;
    float fpsCounts;

    /* generic captionText to be reused for various achievements. */
    public string caught, hedge, constructionPit, movingTruck, car, flatbed;

	/* Buttons */
	public UIButton twitterButton;
	public UIButton fbButton;

	/// <summary>
	/// Registered with InventoryManager in Start, so the counts shown on the buy buttons follow the
	/// inventory.
	/// </summary>
	public UILabel moreGemsButtonText;
	public UILabel moreBucksButtonText;

	public UIButton moreGemsButton;
	public UIButton moreBucksButton;
	public UIButton earnBucksButton;
	
	/// <summary>
	/// Cached in Start and fetched again on each UpdateGameOverStuff.
	/// </summary>
	PlayerController player;

	public UIPanel adPanel;
    public UIButton storeButton;
    /// <summary>
    /// Initialized with how many store items are currently buyable.
    /// </summary>
    public BadgeScript storeBadge;
    StoreManager storeManager;
	RingCollect ringCollect;

	/* captionText text updates up to the top, to be removed. */
	public UILabel captionText;
	/// <summary>
	/// Animates adding the earned gems to the inventory; used only when the whole-number part of
	/// earnedRings is not zero.
	/// </summary>
	public ConsumableRinger ringer;

    /// <summary>
    /// noAdsButtonGroup and buySomethingButtonGroup are used in Start and UpdateGameOverStuff
    /// without a null check, so both must be assigned.
    /// </summary>
    public UIButton noAdsButtonGroup, smallNextButtonGroup, largeNextButtonGroup, playAgainButtonGroup, buySomethingButtonGroup;

    public GameObject saleIcon;
	
	/* buy something */
    public UISprite buySomethingProdImg;
    public UILabel buySomethingText, buySomethingHeaderText, nowUnlockedHeaderText;
    public UILabel buySomethingPriceText;

    public StorePopupManager storePopupManager;
    public CollectionWonScript collectionWonPanel;
    
	/// <summary>
	/// Stored on the player as currentDeathType and paired with the current streaker to look up a
	/// collectable; ShowCollectable resets it to None after the lookup so the same death cannot
	/// award twice.
	/// </summary>
	public enum DeathType
	{
		None,
		Caught,
		Fence,
		Car,
		Flatbed,
		Hedge,
		KoiPond,
		Pool,
		Powerline,
		FallOffRoof,
		TreeBranch,
		Manhole,
		MovingTruck,
		Pit,
		SlideIntoWall,
		ToRoofSplat,
		SlideIntoTrench,
		ClothesLine,
        GnomeInvasion,
	}

    /// <summary>
    /// PlayerPrefs keys for the last results screen's formatted label texts. LAST_WAS_HS_KEY also
    /// marks whether any run has been cached: LoadGameOverTextValuesFromPrefs shows zeros while it
    /// is absent.
    /// </summary>
    private static string
        LAST_WAS_HS_KEY = "lastHSGO",
        LAST_DISTANCE_KEY = "lastDistGO",
        LAST_GEMS_KEY = "lastGemsGO",
        LAST_BONUS_GEMS_KEY = "lastBoGemsGO",
        LAST_BUCKS_KEY = "lastBucksGO",
        LAST_MULTI_KEY = "lastMultiGO",
		LAST_SCORE_KEY = "lastScoreGO";

    /// <summary>
    /// hasBeenStarted keeps UpdateGameOverStuff from running until Start has cached its references,
    /// since OnEnable can fire first. The FB flag is set again by NewSession and cleared when a
    /// leaderboard is shown.
    /// </summary>
    bool hasBeenStarted, forceFBLeaderboardFirstSession=true;

	/// <summary>
	/// Captured in Start; UpdateUpsellButtonPos treats Vector3.zero as not captured yet and does
	/// nothing.
	/// </summary>
	Vector3 centeredUpsellPosition;

    #endregion

    #region INIT

    /// <summary>
    /// Single shared instance; later copies destroy themselves in Awake.
    /// </summary>
    public static GameOverScript instance;

    public ThrobbingIcon throbbableStartButton;
    public PanelTransitionUtil gameOverScoreTextPanel, gameOverStatsTextPanel;

    SoundManager soundManager;
    /// <summary>
    /// While true, a call to LoadGameOverTextValues that is not for a game over skips restoring the
    /// cached texts, so they cannot overwrite the results being prepared. ThrobStartButton clears
    /// it.
    /// </summary>
    public bool aboutToShowOnGameOver;

    /// <summary>
    /// Runs before Start. A duplicate returns before touching the shared state. The two colors are
    /// encoded as NGUI inline color tags of the form "[RRGGBB]", used in the gem and bucks labels.
    /// Both helper lookups need newHSText and scoreTitleText assigned.
    /// </summary>
    void Awake()
    {
        if(instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        gemTextColor = "[" +  NGUITools.EncodeColor(new Color(49.0f/255.0f,168.0f/255.0f,1.0f)) + "]";
        buckTextColor = "[" + NGUITools.EncodeColor(new Color(170.0f/255.0f, 1.0f,85.0f/255.0f, 12.0f)) + "]";
        newHSTextHelper = newHSText.GetComponent<UIWidgetHelper>();
		scoreTitleTextHelper = scoreTitleText.GetComponent<UIWidgetHelper>();
    }
    
    /// <summary>
    /// Each UIButtonMessage sends a message to this object by method name on click, so renaming a
    /// handler such as StoreButtonOnClick silently unhooks its button. hasBeenStarted is set before
    /// UpdateGameOverStuff is called, or that call would return at once.
    /// </summary>
    void Start()
    {
        soundManager = SoundManager.GetInstance;
        hasBeenStarted = true;
        GetStoreManager();

        player = PlayerController.GetInstance;
        ringCollect = RingCollect.GetInstance;
	
        // The ad panel starts hidden.
        adPanel.gameObject.SetActiveRecursively(false);

        if(storeButton) 
        {
            UIButtonMessage aMsg = storeButton.gameObject.AddComponent<UIButtonMessage>();
            aMsg.target = gameObject;
            aMsg.functionName = "StoreButtonOnClick";
            aMsg.trigger = UIButtonMessage.Trigger.OnClick;
        }

        if(ringInventoryText) 
        {
            // Keeps the gem inventory label in step whenever a consumable count changes.
            InventoryManager.instance.AddConsumableChangeDelegate(UpdateGemCount);
        }

        if(twitterButton) 
        {
            UIButtonMessage aMsg = twitterButton.gameObject.AddComponent<UIButtonMessage>();
            aMsg.target = gameObject;
            aMsg.functionName = "TweetButtonOnClick";
            aMsg.trigger = UIButtonMessage.Trigger.OnClick;
        }

        if(moreGemsButton) 
        {
            UIButtonMessage aMsg = moreGemsButton.gameObject.AddComponent<UIButtonMessage>();
            aMsg.target = gameObject;
            aMsg.functionName = "BuyGemsButtonOnClick";
            aMsg.trigger = UIButtonMessage.Trigger.OnClick;
        }

        if(moreBucksButton) 
        {
            UIButtonMessage aMsg = moreBucksButton.gameObject.AddComponent<UIButtonMessage>();
            aMsg.target = gameObject;
            aMsg.functionName = "BuyBucksButtonOnClick";
            aMsg.trigger = UIButtonMessage.Trigger.OnClick;
        }

        {
            UIButtonMessage aMsg = noAdsButtonGroup.gameObject.AddComponent<UIButtonMessage>();
            aMsg.target = gameObject;
            aMsg.functionName = "NoAdsButtonOnClick";
            aMsg.trigger = UIButtonMessage.Trigger.OnClick;
        }

        {
            UIButtonMessage aMsg = buySomethingButtonGroup.gameObject.AddComponent<UIButtonMessage>();
            aMsg.target = gameObject;
            aMsg.functionName = "BuySomethingButtonOnClick";
            aMsg.trigger = UIButtonMessage.Trigger.OnClick;
        }

		// Must be captured before UpdateGameOverStuff, whose UpdateUpsellButtonPos offsets the
		// buttons from this spot.
		centeredUpsellPosition = buySomethingButtonGroup.transform.localPosition;

		UpdateGameOverStuff();
        // false means no fresh run: the cached texts are restored unless a game over is about to
        // show.
        LoadGameOverTextValues(false);

        // A resume launch counts as a new session and re-arms the FB flag; OnDestroy removes the
        // handler.
        FLIPCallbacks.ResumeLaunchDetected += NewSession;

        if(moreGemsButtonText) 
		{
            InventoryManager.instance.RegisterConsumableText(InventoryManager.ComsumableType.Coins, moreGemsButtonText);
        }
        if(moreBucksButtonText) 
		{
            InventoryManager.instance.RegisterConsumableText(InventoryManager.ComsumableType.Bucks, moreBucksButtonText);
        }
    }

	/// <summary>
	/// Removes the handler so the static event holds no destroyed object; for a duplicate destroyed
	/// in Awake, which never subscribed, removing it does nothing.
	/// </summary>
	void OnDestroy()
	{
		FLIPCallbacks.ResumeLaunchDetected -= NewSession;
	}

	void NewSession()
	{
		forceFBLeaderboardFirstSession = true;
	}

    void UpdateGemCount()
    {
        if(ringInventoryText) 
        {
            ringInventoryText.text = InventoryManager.instance.GetItemCount(InventoryManager.ComsumableType.Coins).ToString();
        }
    }

    /// <summary>
    /// Lazily caches StoreManager.instance; it is fetched again while the cached reference is
    /// missing or destroyed.
    /// </summary>
    StoreManager GetStoreManager()
    {
        if(!storeManager)
        {
            storeManager = StoreManager.instance;
        }
        return storeManager;
    }

    /// <summary>
    /// Resets transient visuals so the next showing starts clean: hides the high score stamp, stops
    /// the unlocked header's throb and hides the session button.
    /// </summary>
    void OnDisable() 
    {
		if(newHSText != null)
			newHSTextHelper.ControlVisible = false;

		if(nowUnlockedHeaderText != null)
		{
			ThrobbingIcon t = nowUnlockedHeaderText.GetComponent<ThrobbingIcon>();
			if (t != null) { t.StopThrob();}
		}

		if(sessionMButton != null)
			sessionMButton.CanShow = false;
    }
    
    /// <summary>
    /// Refreshes the upsell and counts each time the screen is shown. Before Start has run,
    /// UpdateGameOverStuff returns early. The twitter button follows a remote setting, shown by
    /// default.
    /// </summary>
    void OnEnable()
    {
        UpdateGameOverStuff();

        FetchSettings settings = FetchSettings.GetInstance;

        if(settings != null && twitterButton != null) 
        {
            twitterButton.gameObject.SetActiveRecursively(settings.GetSetting<bool>(true,"ShowTwitterButton"));
        }
    }
    #endregion

	/// <summary>
	/// Shifts both upsell buttons 0.15 to the right of their captured spot while the earn-bucks
	/// button is active, and puts them back on the spot otherwise.
	/// </summary>
	public void UpdateUpsellButtonPos() {
		if (centeredUpsellPosition == Vector3.zero) return;
		if(earnBucksButton && earnBucksButton.gameObject.active) {
			buySomethingButtonGroup.transform.localPosition = new Vector3(centeredUpsellPosition.x + 0.15f, centeredUpsellPosition.y, centeredUpsellPosition.z);
			noAdsButtonGroup.transform.localPosition = new Vector3(centeredUpsellPosition.x + 0.15f, centeredUpsellPosition.y, centeredUpsellPosition.z);
		} else {
			buySomethingButtonGroup.transform.localPosition = centeredUpsellPosition;
			noAdsButtonGroup.transform.localPosition = centeredUpsellPosition;
		}
	}

	/// <summary>
	/// Chooses the upsell after hiding both groups. A quit from pause leaves them hidden. Otherwise
	/// a just-unlocked item wins. If items are buyable, the no-ads button shows when its counter is
	/// due, else the female streaker offer if enabled and not owned, else a random buyable. With
	/// nothing buyable, only the no-ads counter runs. Tutorial messages and head modes are reset at
	/// the end.
	/// </summary>
	public void UpdateGameOverStuff()
	{
		if(!hasBeenStarted) return;
        
        newHSTextHelper.ControlVisible = false;

        UpdateGemCount();
        StoreManager.instance.UpdateConsumableValues();
        
		player = PlayerController.GetInstance;

		// set store badge
		int totalUnbought = GetStoreManager().HowManyBuyable();
        if (storeBadge) storeBadge.Initialize(totalUnbought);

        bool showNoAdsButton = FetchSettings.GetInstance.GetSetting<int>(0, "showNoAds") == 1;
        UpdateUpsellButtonPos();

        buySomethingButtonGroup.GetComponent<UIWidgetHelper>().ControlVisible = false;
        noAdsButtonGroup.GetComponent<UIWidgetHelper>().ControlVisible = false;

        if(GameHud.GetInstance.quitFromPause) return;

        bool purchasedNoAds = InventoryManager.instance.IsNoAdsPurchased();
        //we use lastunlocked item for things like if player buys upgrade like tricycle but that could also be
        //anything unlockable at the time of buying, bad show features, etc
        StoreItem item = AchievementsManager.instance.GetLastUnlockedItem();
		// Cleared on every pass so a click opens the store popup unless the female offer branch
		// below sets it again.
		showingFemaleOffer = false;
        if(item != null)
        {
            // An unlocked item is already owned, so no price is shown.
            buySomethingProdImg.spriteName = item.buttonIcon.name;
            buySomethingText.text = item.productName;
            buySomethingPriceText.text = string.Empty;

				// Restarts the header throb so it plays again on each showing.
				ThrobbingIcon t = nowUnlockedHeaderText.GetComponent<ThrobbingIcon>();
				if (t != null) { t.StopThrob(); t.Throb(8.0f, 3.0f, 1.1f); }

            buySomethingButtonGroup.GetComponent<UIWidgetHelper>().ControlVisible = true;

            if(saleIcon) saleIcon.active = false;
            buySomethingHeaderText.gameObject.active = false;
            nowUnlockedHeaderText.gameObject.active = true;
        }
        else if(totalUnbought > 0) 
        {
            // Show the no-ads button once every this many counted passes; defaults to 5.
            int frequency = FetchSettings.GetInstance.GetSetting<int>(5, "noAdsButtonFreq");

            if(saleIcon) saleIcon.active = false;

            // "GamesSinceNoAds" goes up on every call that reaches this branch. With a frequency
            // of 5, the pass that takes it from 4 to 5 shows the button, when shown and not
            // purchased, and sets it back to 0.
            if(!KeychainPrefs.HasKey("GamesSinceNoAds"))
            {
                KeychainPrefs.SetInt("GamesSinceNoAds", 0);
            }
            KeychainPrefs.SetInt("GamesSinceNoAds", KeychainPrefs.GetInt("GamesSinceNoAds" ) + 1);

            if(showNoAdsButton && KeychainPrefs.GetInt("GamesSinceNoAds") >= frequency && !purchasedNoAds) 
            {
                noAdsButtonGroup.gameObject.SetActiveRecursively(true);
                KeychainPrefs.SetInt("GamesSinceNoAds", 0);
            }
			else if (FetchSettings.GetInstance.GetSetting<int>(0, "showCheckOutFemale") == 1 && !InventoryManager.instance.OwnsItem("Girl"))
			{
				buySomethingProdImg.spriteName = femaleButtonIcon.name;
				buySomethingText.text = FetchSettings.GetInstance.GetSetting<string>("Check out the new female streaker!", "checkOutFemaleMessage");
				buySomethingPriceText.text = FetchSettings.GetInstance.GetSetting<string>("Free!", "checkOutFemalePrice");
				buySomethingHeaderText.text = FetchSettings.GetInstance.GetSetting<string>("New Streaker!", "checkOutFemaleHeader");
				
				buySomethingButtonGroup.gameObject.SetActiveRecursively(true);
                nowUnlockedHeaderText.gameObject.active = false;
                if(saleIcon) saleIcon.active = false;
				showingFemaleOffer = true;
			}
            else
            {
                // May return null, and then neither upsell group is shown this pass.
                StoreItem buyable = StoreManager.instance.GetRandomBuyable(true, true);
                if(buyable != null)
                {
                    buySomethingProdImg.spriteName = buyable.buttonIcon.name;
                    buySomethingText.text = buyable.productName;
                    // The price prefix marks the currency the same way the bucks ("[") and gem
                    // (">") labels do, which is also how ConvertStringToNGUI tells them apart.
                    if(buyable.GetCurrencyUsed() == InventoryManager.ComsumableType.Bucks) 
                    {
                            buySomethingPriceText.text = "[ "+buyable.GetCurrentPrice(StoreManager.instance);
                    } 
                    else 
                    {
                        buySomethingPriceText.text = ">  "+buyable.GetCurrentPrice(StoreManager.instance);
                    }
                    buySomethingHeaderText.text = "Now Able to buy!";
                    buySomethingButtonGroup.GetComponent<UIWidgetHelper>().ControlVisible = true;
                    nowUnlockedHeaderText.gameObject.active = false;
                    buySomethingHeaderText.gameObject.active = true;
                    
                    // The sale icon follows the chosen item's sale flag.
                    if(buyable.isOnSale)
                    {
                        if(saleIcon) saleIcon.active = true;
                    }
                    else {
                        if(saleIcon) saleIcon.active = false;
                    }
                }
            }

        }
        else if(!purchasedNoAds && showNoAdsButton) 
        {
            // Same counter as the branch above, used when nothing is buyable but no-ads is on
            // offer.
            int frequency = FetchSettings.GetInstance.GetSetting<int>(5, "noAdsButtonFreq");

            if(!KeychainPrefs.HasKey("GamesSinceNoAds"))
            {
                KeychainPrefs.SetInt("GamesSinceNoAds", 0);
            }
            KeychainPrefs.SetInt("GamesSinceNoAds", KeychainPrefs.GetInt("GamesSinceNoAds" ) + 1);

            if(showNoAdsButton && KeychainPrefs.GetInt("GamesSinceNoAds") >= frequency && !purchasedNoAds) 
            {
                noAdsButtonGroup.gameObject.SetActiveRecursively(true);
                if(saleIcon) saleIcon.active = false;
                KeychainPrefs.SetInt("GamesSinceNoAds", 0);
            }
        }

		GameHud.GetInstance.ResetTutorialMessages();
        player.UnloadHeadModes();

    }

    /// <summary>
    /// Waits 0.2 seconds before loading the streaker.
    /// </summary>
    IEnumerator LoadRandomStreaker()
    {    
        yield return new WaitForSeconds(0.2f);
        player.LoadStreaker(false, true);
    }
	    

    void StoreButtonOnClick()
    {
        GameHud.GetInstance.ShowStore("Game Over Store Btn");
    }

    /// <summary>
    /// Reloads the streaker model and reinitializes mount and powerups after the equipment may have
    /// changed.
    /// </summary>
    public void EquipmentMayHaveChanged(StoreItem newItem) 
    {
        player.LoadStreaker(true,false);
        PowerupManager.instance.InitMountAndPowerups(false);
    }

    /// <summary>
    /// Continues the results after the collection-won step. When achievements are pending, they are
    /// shown and the gem ring-up is deferred to OnCloseAchievements through backClickDelegate.
    /// Otherwise the gems are rung up now, for example 40 earned plus a 10 bonus rings up 50, but
    /// only when the earned count is not zero. The screen then moves on.
    /// </summary>
    public void OnCollectionWonClosed()
    {
        if(achievementsCompleted != null && achievementsCompleted.Count > 0)
        {
            AchievementsManager.instance.SetAchievementActive(true, achievementsCompleted);
            AchievementsManager.instance.backClickDelegate = OnCloseAchievements;
        }
        else if(ringer && (int)earnedRings != 0)
        {
            ringer.RingUpConsumable((int)earnedRings + pogoGemBonus, InventoryManager.ComsumableType.Coins);
            DoThisRightAsGameOverDisplays();
        }
        else
        {
            DoThisRightAsGameOverDisplays();
        }

        // Restarts the unlocked header throb when that header is the one showing.
        if(nowUnlockedHeaderText.gameObject.active)
        {
            ThrobbingIcon t = nowUnlockedHeaderText.GetComponent<ThrobbingIcon>();
            if(t) { t.StopThrob(); t.Throb(8.0f, 3.0f, 1.1f); }
        }
    }

    /// <summary>
    /// Returns true when a new collectable was awarded and its panel opened; LoadGameOverTextValues
    /// then does not start ShowResultsOnMenu. With spinner equipment it returns false before
    /// reading or clearing the death type.
    /// </summary>
    bool ShowCollectable()
    {
        if(GameHud.GetInstance.UsingSpinnerEquipment()) return false;

        Collectable collectable = CollectionManager.instance.FindCollectable(player.currStreaker, player.currentDeathType);
        player.currentDeathType = DeathType.None;

        if(collectable != null && !CollectionManager.instance.IsCollectionUnlocked(collectable))
        {
            // ReportAchievementComplete is called only when marking this collectable completes the
            // collection. The achievement is kept for LoadGameOverTextValues to append to the
            // list.
            if(CollectionManager.instance.MarkCollectionCompleted(collectable) && AchievementsManager.instance.ReportAchievementComplete("streaker.allPhotos"))
            {
                newAchievement = AchievementsManager.instance.AchievementForCode("streaker.allPhotos");
            }

            collectionWonPanel.loadingImage.mainTexture = collectable.collectionTexture;
            collectionWonPanel.description.text = collectable.caption;
            GameHud.GetInstance.ShowCollectionWon();

            if(captionText && collectable.caption != null)
            {
                captionText.text = collectable.caption;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Restores the last results screen from PlayerPrefs. When nothing has been cached yet, it
    /// shows zero placeholders with the same currency and color prefixes TextUpdate uses, plus the
    /// plain score title.
    /// </summary>
    public void LoadGameOverTextValuesFromPrefs()
    {
        if(!PlayerPrefs.HasKey(GameOverScript.LAST_WAS_HS_KEY))
        {
            distanceText.text = "0";
            ringText.text = ">  " + gemTextColor + "0";
            bonusRingText.text = string.Empty;
            scoreText.text = "0";
            multiplierText.text = "0";
            bucksText.text =  "[" + buckTextColor + "0";
            newHSTextHelper.ControlVisible = false;
            scoreTitleTextHelper.ControlVisible = true;
            return;
        }

        distanceText.text = ConvertStringToNGUI(PlayerPrefs.GetString(LAST_DISTANCE_KEY));
        ringText.text = ConvertStringToNGUI(PlayerPrefs.GetString(LAST_GEMS_KEY));
        bonusRingText.text = ConvertStringToNGUI(PlayerPrefs.GetString(LAST_BONUS_GEMS_KEY));
        scoreText.text = ConvertStringToNGUI(PlayerPrefs.GetString(LAST_SCORE_KEY));
        multiplierText.text = ConvertStringToNGUI(PlayerPrefs.GetString(LAST_MULTI_KEY));
        bucksText.text = ConvertStringToNGUI(PlayerPrefs.GetString(LAST_BUCKS_KEY));
        
        // Shows the high score stamp instead of the score title when the cached run was a high
        // score.
        if(PlayerPrefs.GetInt(LAST_WAS_HS_KEY, 0) == 1)
        {
            newHSTextHelper.ControlVisible = true;
            scoreTitleTextHelper.ControlVisible = false;
        }
        else
        {
            scoreTitleTextHelper.ControlVisible = true;
            newHSTextHelper.ControlVisible = false;
        }
    }

    /// <summary>
    /// Enables the start button, makes it throb and ends the aboutToShowOnGameOver window.
    /// </summary>
    void ThrobStartButton()
    {
        if(throbbableStartButton)
        {
            throbbableStartButton.GetComponent<UIButton>().isEnabled = true;
            throbbableStartButton.Throb(10.0f, 2.5f, 1.2f);
        }
        aboutToShowOnGameOver = false;
    }

    /// <summary>
    /// Entry point for filling the screen. With false it only restores cached texts. With true it
    /// records the run, computes the tricycle bonus, and either waits on a collectable panel or
    /// starts ShowResultsOnMenu. achievementsCompleted holds the display orders of achievements to
    /// show first.
    /// </summary>
    public void LoadGameOverTextValues(bool calledOnGameOver, List<int> achievementsCompleted = null) 
    {
        UpdateGameOverStuff();

        if(!calledOnGameOver)
        {
            if(!aboutToShowOnGameOver)
            {
                LoadGameOverTextValuesFromPrefs();
            }
            return;
        }
        
        // The best distance is only ever raised, never lowered.
        if((int)player.Distance > player.bestDist) KeychainPrefs.SetInt("bestDistance", (int)player.Distance);

        this.achievementsCompleted = achievementsCompleted;
		
		distance = KeychainPrefs.GetInt("runDistance");
        earnedRings = ringCollect.currRings;
        pogoGemBonus = 0;

        if(player.usedTricycle)
        {
            // The upgrade value is a percentage of earned gems, truncated: 40 gems at 25 gives
            // (int)(40*25/100) = 10.
            pogoGemBonus = (int)(earnedRings*InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.TricycleUpgrade)/100.0f);
            //HACK HERE PROTECT FOR BAD DATA
            if(pogoGemBonus == 0) 
            {
                // When the result is 0, the defaultBoost of the last product in the list whose key
                // contains "TricycleUpgrade" is used instead. Three gems at 25% still truncate to
                // 0.
                float boostToUse = 0.0f;
                foreach(StoreItem item in StoreManager.instance.GetProductList().Values)
                {
                    if(item.productKey.Contains("TricycleUpgrade") && item is UpgradeItem)
                    {
                        boostToUse = ((UpgradeItem)item).defaultBoost;
                    }
                }
                pogoGemBonus = (int)(earnedRings*boostToUse/100.0f);
            }
        }
        
        roundScore = KeychainPrefs.GetFloat("currentScore");
        bestScore = KeychainPrefs.GetFloat("bestScore");
        // Shown with a "*" suffix; TextUpdate caches this label as it stands.
        multiplierText.text = KeychainPrefs.GetInt("multiplier").ToString() + "*";
		
        GameHud.GetInstance.SaveGameQuitData(true);
        bool collectableShown = ShowCollectable();

		// Adds the collection achievement from ShowCollectable by its display order, creating the
		// list if the caller passed none, and clears it so it is added once.
		if (newAchievement != null){

			if (this.achievementsCompleted == null) this.achievementsCompleted = new List<int>();
			this.achievementsCompleted.Add(newAchievement.displayOrder);
			newAchievement = null;
		}
        if(!collectableShown) StartCoroutine(ShowResultsOnMenu());
    }

    // GameHud.GameOver goes back to the menu; its restart would hide a panel opened before it is back.
    IEnumerator ShowResultsOnMenu()
    {
        while(GameHud.GetInstance.loadScreenIsUp) yield return null;
        // Results follow the same path as closing a collection-won panel.
        OnCollectionWonClosed();
    }

	/// <summary>
	/// Set as the achievements screen's back action. It rings up the gems that
	/// OnCollectionWonClosed deferred, then moves on.
	/// </summary>
	void OnCloseAchievements(){

		if(ringer && (int)earnedRings != 0) {
			ringer.RingUpConsumable((int)earnedRings + pogoGemBonus, InventoryManager.ComsumableType.Coins);
		}
		DoThisRightAsGameOverDisplays();
	}



	/// <summary>
	/// TextUpdate must run first, because it writes LAST_WAS_HS_KEY, which StampNewHSIfNecessary
	/// reads. The leaderboard opens when the score was reported or the setting forces it, and gets
	/// the score as its high score only when reported. The ad check always runs. The main menu is
	/// entered here only when no leaderboard was opened.
	/// </summary>
	void DoThisRightAsGameOverDisplays(){
		TextUpdate();
		StampNewHSIfNecessary();
		// Now dependent on a Facebook Leaderboard Request it was not successful, go to main meny
		bool reportedToServer = SocialManager.instance.scoreManager.ReportScore((long)roundScore);
		bool doFBLeaderboard = FetchSettings.GetInstance.GetSetting<bool>( false, "forceFBLeaderboard");
		bool doFBFirstSession = FetchSettings.GetInstance.GetSetting<bool>( true, "forceFBOncePerSession");

		bool showedFBLeaderboard = false;

		if (!reportedToServer && !doFBLeaderboard) {
			// can put a dialog here that simply says "do you ant to go back to the main menu?"
		} else {
			forceFBLeaderboardFirstSession = false;
			long? highScore = null;
			if(reportedToServer)
				highScore = (long)roundScore;
			GameHud.GetInstance.FBLeaderboardActivate(highScore, (long)roundScore);
			showedFBLeaderboard = true;
		}

		UtilScript.Log("Check to see if we should show ad before game over");
		if(GameHud.GetInstance.ShouldShowGameOverAdBeforeGameOver())
        {
            UtilScript.Log(" SHOW AD");
            GameHud.GetInstance.RunAnAd();
        } else if(!showedFBLeaderboard && GameHud.GetInstance.CheckAndShowSpinAwardedDialog()){
			UtilScript.Log("showed spinner dialog");
		} else if (!showedFBLeaderboard) {
			UtilScript.Log("showed store dialog");
		}

		if (!showedFBLeaderboard) {
			GameHud.GetInstance.GoToMainMenu(true);
		}
	}

    /// <summary>
    /// Reads the flag TextUpdate has just written for this run.
    /// </summary>
    void StampNewHSIfNecessary()
    {
        if(PlayerPrefs.GetInt(LAST_WAS_HS_KEY, 0) == 1)
        {
            StartCoroutine(PlayStamp());
        }
        else
        {
            scoreTitleTextHelper.ControlVisible = true;
        }
    }
    /// <summary>
    /// Set in UpdateGameOverStuff; picks what the buy-something button does.
    /// </summary>
    bool showingFemaleOffer;

    /// <summary>
    /// Hides the score title, then after 0.4 seconds shows the stamp at double scale.
    /// </summary>
    IEnumerator PlayStamp()
    {
        scoreTitleTextHelper.ControlVisible = false;
        yield return new WaitForSeconds(0.4f);
        newHSText.transform.localScale = new Vector3(2,2,2);
        newHSTextHelper.ControlVisible = true;
    }

    void PlayThudSound()
    {
        if (soundManager != null)
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_Thud2", SoundManager.SoundType.GUISounds, 1, 1, 0.0f);
    }
    
    #region UPDATE GAMEOVER TEXT
    /// <summary>
    /// Fills the result labels for the new run and caches their formatted texts for
    /// LoadGameOverTextValuesFromPrefs. Negative distance is shown as 0, with "&lt;" appended.
    /// </summary>
    void TextUpdate()
    {
        if(distance >= 0)
        {
            distanceText.text = distance + "<";
        }
        else
        {
            distance = 0;
            distanceText.text = distance + "<";
        }

        ringText.text = ">  " + gemTextColor + earnedRings.ToString();
        bonusRingText.text = string.Empty;
        // With a bonus the gem label reads, for example, ">  " plus the color tag plus "40 + 10".
        // The bonus text is cached separately and cleared when there is no bonus.
        if(pogoGemBonus > 0) 
        {
            ringText.text = ">  "+gemTextColor + earnedRings.ToString() + " + " + pogoGemBonus.ToString();
            bonusRingText.text = " + "+gemTextColor+pogoGemBonus.ToString();
            PlayerPrefs.SetString(LAST_BONUS_GEMS_KEY, bonusRingText.text);
        } 
        else
        { 
            PlayerPrefs.SetString(LAST_BONUS_GEMS_KEY, string.Empty);
        }
        
        scoreText.text = roundScore.ToString();
        // Only a strictly higher score counts as a new high score; a tie keeps the plain title.
        // The distance is logged in five-hundred ranges.
        if(roundScore > bestScore)
        {
            KeychainPrefs.SetFloat("bestScore", roundScore);
            PlayerPrefs.SetInt(LAST_WAS_HS_KEY, 1);
            // TRACK USER BEST SCORE
            StatsTracking.logEvent("New High Score", "Distance", StatsTracking.ToRange((int)distance, StatsTracking.rangesInFiveHun));
			StatsTracking.CommitLogTransaction();
            newHSTextHelper.ControlVisible = true;
            scoreTitleTextHelper.ControlVisible = false;
        }
        else
        {
            newHSTextHelper.ControlVisible = false;
            scoreTitleTextHelper.ControlVisible = true;
            PlayerPrefs.SetInt(LAST_WAS_HS_KEY, 0);
        }
        
        bucksText.text =  "[" + buckTextColor + player.bucksCollected.ToString();
        // Bucks are zeroed once shown, so the next run counts from 0 and a second call would show
        // 0.
        player.bucksCollected = 0;

        PlayerPrefs.SetString(LAST_DISTANCE_KEY, distanceText.text);
        PlayerPrefs.SetString(LAST_GEMS_KEY, ringText.text);
        PlayerPrefs.SetString(LAST_BUCKS_KEY, bucksText.text);
        PlayerPrefs.SetString(LAST_MULTI_KEY, multiplierText.text);
        PlayerPrefs.SetString(LAST_SCORE_KEY, scoreText.text);

        {
            if(HUDFPS.instance != null)
            {
                avgFpsText.gameObject.active = true;
                float averageFps = HUDFPS.instance.StopAndGetAverage();
                if(!float.IsNaN(averageFps))
                {
                    // One decimal place: 58.46 shows as "58.5fps".
                    avgFpsText.text = string.Format("{0:0.0}", averageFps) + "fps";
                    fpsTotal += averageFps;
                    fpsCounts++;
                }
            } else {
                avgFpsText.gameObject.active = false;
            }
        }
    }
   
	/// <summary>
	/// Hidden whenever this screen is disabled.
	/// </summary>
	public SessionMButton sessionMButton;
    

    
    #endregion

    #region EVENT HANDLERS
    void TweetButtonOnClick()
    {
        GameHud.GetInstance.PlayButtonSound();
        // On a posted tweet, TweetPosted hides the twitter button.
        SocialManager.instance.DoTweet(TweetPosted);
    }

    void TweetPosted()
    {
        twitterButton.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Plays the button sound only.
    /// </summary>
    void FacebookButtonOnClick()
    {
        GameHud.GetInstance.PlayButtonSound();
    }

    void FbPosted()
    {
    }

    protected void BuyGemsButtonOnClick()
    {
		GameHud.GetInstance.ShowInAppStore("Game Over");
        GameHud.GetInstance.PlayButtonSound();
    }

    protected void BuyBucksButtonOnClick()
    {
    	GameHud.GetInstance.ShowInAppStoreBucks("Game Over");
        GameHud.GetInstance.PlayButtonSound();
    }

    protected void BuySomethingButtonOnClick()
    {
		// Either buys the female streaker and starts play, or opens the store popup on the in-game
		// currency category.
		print("RIGHT BEFORE " + showingFemaleOffer);
		if (showingFemaleOffer) {
			GameHud.GetInstance.PlayButtonSound();
			GameHud.GetInstance.BuyFemaleAndPlay();
		} else {
			storePopupManager.Activate("Game Over Buy Something", StoreManager.CategoryType.InGameCurrency);
			GameHud.GetInstance.PlayButtonSound();
		}
    }

    protected void NoAdsButtonOnClick()
    {
        // Starts the real-money purchase. Only its success callback records the purchase and hides
        // the button; the failure callback does nothing. The button sound plays at once, not after
        // the purchase.
        StoreItem buyNoAds = StoreManager.instance.GetInAppProduct("com.brinerex.streaker.noads");

        InAppPurchaseManager.instance.StartPurchase(buyNoAds, delegate
        {
            StoreManager.instance.purchaseItem( buyNoAds, InventoryManager.PurchaseType.RealCash );

            noAdsButtonGroup.gameObject.SetActiveRecursively(false);
        },
        delegate
        {
        }, 
        "Game Over No Ads" );

        GameHud.GetInstance.PlayButtonSound();
    }
    #endregion

    #region UTILITIES
    /// <summary>
    /// Turns a cached text holding a Unity Color string into NGUI markup. For "&gt;  RGBA(r, g, b,
    /// a)40", "RGBA" becomes the gem tag, and the first "(" through the first ")" is removed,
    /// giving "&gt;  " + tag + "40". Texts starting with "[" get the bucks tag. A text starting
    /// with neither keeps "RGBA" but loses the parentheses. Texts without "RGBA" come back
    /// unchanged.
    /// </summary>
    string ConvertStringToNGUI(string toConvert)
    {
        if(toConvert.Contains("RGBA"))
        {
            if(toConvert.StartsWith(">"))
            {
                toConvert = toConvert.Replace("RGBA", gemTextColor);
            }
            else if(toConvert.StartsWith("["))
            {
                toConvert = toConvert.Replace("RGBA", buckTextColor);
            }
            
            int startClip = toConvert.IndexOf("(");
            int endClip = toConvert.IndexOf(")");
            int size = endClip + 1 - startClip;
            
            toConvert = toConvert.Remove(startClip, size);
        }
        return toConvert;
    }
    #endregion

	/// <summary>
	/// NGUI color tags built in Awake; each label puts them after its currency marker.
	/// </summary>
	private string gemTextColor;
	private string buckTextColor;

    #region INAPP PURCHASE
    
	/// <summary>
	/// Set by ShowCollectable and moved into achievementsCompleted in LoadGameOverTextValues.
	/// </summary>
	private Achievement newAchievement;
	/// <summary>
	/// When non-empty, the achievements screen comes before the gem ring-up.
	/// </summary>
	private List<int> achievementsCompleted;

    #endregion
        /// <summary>
        /// Sprite used by the female streaker offer in UpdateGameOverStuff.
        /// </summary>
        public Texture2D femaleButtonIcon;
}
