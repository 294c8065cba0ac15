/*
 * Runs the game's menus and in-game HUD through one scene-wide instance. Awake claims the static
 * instance, builds the HUD prefab and wires NGUI buttons to handler methods by name. Start hides
 * every panel, shows the main menu and, on a first launch, starts a run straight away. A run goes
 * from BeginPlaying through the StartButton coroutine to FinishStarting, while UpdateScoreText
 * recomputes the score every 0.1 s and AddRing and ScoreBar drive the ring meter. GameOver and the
 * quit paths bank earned currency, strip spinner equipment and return through GoToMainMenuRoutine,
 * and ads are gated by remote settings, counters and time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameHud : MonoBehaviour

{
	/// <summary>
	/// ShowPanel handles MenuPanel, PausePanel, GUIPanel, StatsPanel, OptionsPanel and
	/// ResurrectPanel; HidePanel handles those plus SpinnerPanel. LoadingPanel, OldGameOverPanel
	/// and ChooseMountPanel fall through both switches and have no effect.
	/// </summary>
	public enum Panels {
		GUIPanel,
		LoadingPanel,
		MenuPanel,
		OptionsPanel,
		StatsPanel,
		OldGameOverPanel,
		PausePanel,
		ChooseMountPanel,
		ResurrectPanel,
        SpinnerPanel,
	}

	/// <summary>
	/// Key name for the launch counter that HandleLaunch increments and EnoughLaunchesForAds
	/// compares against the remote launchesBeforeAds setting.
	/// </summary>
	private const string	LaunchCountKey          = "LaunchCountForAds";
    /// <summary>
    /// KeychainPrefs key that is loaded into gamesPlayed in Awake and written back each time
    /// SaveGameQuitData runs.
    /// </summary>
    private const string    GamesPlayedKey          = "GamesPlayed";

	public UISprite blackBackground;

	/// <summary>
	/// Panel that the hide-GUI toggle last hid, so the next press can reopen it. Its default is
	/// GUIPanel, the first enum value, so a press with nothing hidden and no pause or resurrect
	/// panel open shows the in-game GUI.
	/// </summary>
	private Panels lastOpen;

	public GenericDialog dialog;
	public OfferwallDialog offerwallDialog;

    [HideInInspector]
    public InGameHUD inGameHud;
	public UILabel tutorialText;

	private PlayerController player;
	private TileGenerator tileGenerator;
	public OpeningAnimation openingAnimation;
	private SoundManager soundManager;
	private RingCollect ringCollect;
	private PauseHandler pauseHandler;
	private StoreManager storeManager;
	public Camera GameCamera;
	public RenderTexture tvRenderTexture;

	/// <summary>
	/// Best ring count for a round, read from "roundRings" in Init. mostRingsBool records whether
	/// the current run is above it, and UpdateRings uses that flag to decide which value to
	/// persist.
	/// </summary>
	private int mostRings;
	private bool mostRingsBool;

	/// <summary>
	/// Ring count modulo 100 captured by EmptyMeter. AddRing subtracts it so the meter restarts at
	/// zero after a drain instead of jumping to the old fraction.
	/// </summary>
	private float ringMeterOffset;

	/// <summary>
	/// Points granted per full ring meter, before the multiplier is applied. ScoreBar steps it 600,
	/// 750, 1050, 1400, 2100 and leaves it at 2100. Init, EmptyMeter and FinishStarting put it back
	/// to 600.
	/// </summary>
	private int bonusValue = 600;
	/// <summary>
	/// Score multiplier: 10 plus the number of completed achievements, set by Init and EmptyMeter
	/// and also persisted under "multiplier".
	/// </summary>
	public int multiplier;
	private int gameCount;
	/// <summary>
	/// Game-mode factor applied last in UpdateScoreText; FinishStarting sets it from the equipped
	/// game mode.
	/// </summary>
	public float modeMultiplier = 1.0f;

	public GameObject startArea;

	/// <summary>
	/// Last score shown on screen. It always holds a whole number because UpdateScoreText truncates
	/// before storing it.
	/// </summary>
	public float currScore;
	/// <summary>
	/// Fraction of the ring meter from the last AddRing, in the range 0 up to but not including 1;
	/// ScoreBar zeroes it.
	/// </summary>
	private float tempVal;
	/// <summary>
	/// Bonus points accumulated this run. Bonus adds scoreToAdd times multiplier, and Init zeroes
	/// it.
	/// </summary>
	private float bonus;

	public UILabel bonusText;

	public GameObject countdownText1;
	public GameObject countdownText2;
	public GameObject countdownText3;

	public AudioClip musicIntro;
	public AudioClip musicLoop;

	public AudioClip menuBringIn;
	public AudioClip menuLoop;

	public Camera guiCamera;
	private UIPanel guiPanel;

	public UIButton hideGuiButton;
	public UILabel hideGuiText;

	public UIPanel optionsPanel;
	public OptionsPanelScript optionsPanelScript;
	public UIButton optionsMainMenuButton;

	public UIPanel mainMenuPanel;
	public UIButton mainMenuPlayButton;
	public GameObject mainMenuPlayButtonTV;
	public UIButton mainMenuStatsButton;
	public UIButton mainMenuOptionsButton;
	public UIButton mainMenuStoreButton;
	public UIButton mainMenuSpinnerButton;

	public StorePopupManager storePopup;
	public StorePopupManager inAppStorePopup;

	public FBLeaderboard fbLeaderboardPanel;

	public SpinnerManager spinnerManager;

	public UIButton collectionButton;
	public UIButton achievementsButton;
	public UIButton resetButton;
	public UIPanel achievementsBackText;

	public BadgeScript trophyBadge;
	public BadgeScript storeBadge;
	public BadgeScript achievementBadge;
	public BadgeScript spinnerBadge;

	public GameOverScript gameOverScript;

	public GameObject collectionWonPanel;

	public UIPanel resurrectPanel;

	public UIPanel fadeToScenePanel;

	public UIPanel chooseMountPanel;

	public UIPanel pausePanel;
	public UIButton pauseMainMenuButton;
	public UIButton pauseResumeButton;
	public UIButton pauseRetryButton;

	public UILabel nextAchievementTitle;
	public UILabel nextAchievementDesc;

	private float distance;
	private float earnedRings;

	[HideInInspector]
	public bool inMainMenu = true;

	public UIPanel statsPanel;
	public UIButton statsMainMenuButton;

	/// <summary>
	/// Countdown in 0.1 s ticks for how long the popup banner stays down. PopupText sets it to 40
	/// when the banner appears and raises it to 20 when a new message arrives during the hold.
	/// </summary>
	private float untilDistanceDismiss;

	public bool spinnerEnabled = true;

	public GameOverAdRunner adRunner;
	/// <summary>
	/// True when an ad was started at game over by RunAnAd and false when started at launch by
	/// HandleLaunch. GameOverInterstitialObserver picks its overlay and follow-up from it.
	/// </summary>
	private bool adsDismissToMenu;
	public GameObject adLoadingOverlay;

	public UIPanel adPanel;
	public Renderer adImage;
	/// <summary>
	/// Set by the first Awake; later copies of the component never overwrite it.
	/// </summary>
	private static GameHud myInstance;

	[HideInInspector]
	public float	runStartTime;
	private int		lastRunDist;
	private int		bestRunDist;

	/// <summary>
	/// Either "retry" or "mainMenu" as passed to ConfirmLeaveGame. QuitGameRoutine matches it
	/// exactly, while ConfirmLeaveGame only checks whether it contains "retry".
	/// </summary>
	private string	leaveGameTarget;

	/// <summary>
	/// Guard held while EmptyMeter animates. While it is set, AddRing queues fill into ringsToAdd
	/// instead of writing the meter.
	/// </summary>
	private bool ringMeterEmptying;
	/// <summary>
	/// Meter fill queued during a drain, at 0.01 per ring; EmptyMeter pays it back out after the
	/// meter reaches zero.
	/// </summary>
	private float ringsToAdd;

	public GameObject loadIcon;

	[HideInInspector]
	public bool startGame;
	[HideInInspector]
	public bool loadScreenIsUp;

	private int gamesPlayed;
    /// <summary>
    /// Real time of the last resume from OS pause. OnFreeSpinEarned only throbs the spinner within
    /// 5 s of it.
    /// </summary>
    private float lastUnpauseTime;

	[HideInInspector]
	public bool quitFromPause;

    public UIButton spinnerMainMenuButton;

	public UILabel subtitleText;
	public GameObject subtitleBackground;
	public GameObject subtitleWhiteBox;
	public GameObject subtitleChaserFace;
	public GameObject subtitleGirlfriendFace;
	public GameObject subtitleGnomeFace;
	public GameObject subtitleZombieFace;
    public bool friendNameOnTombstone;

	private int scoreUpdateCount;

	/// <summary>
	/// List handed in by GameOver and forwarded to gameOverScript by GameOverDelay.
	/// </summary>
	private List<int> achievementsCompleted;
	public MountItem mountSelected;
	public TutorialManager tutorialPanel;

	/// <summary>
	/// ShowMessage shows one face per value; any value other than male, female or gnome shows the
	/// zombie face.
	/// </summary>
	public enum ChaseFaceType {
		male,
		female,
		gnome,
		zombie,
	}

	public GameHud ()
	{
		
	}
	
	/// <summary>
	/// Returns null until the first Awake has run.
	/// </summary>
	public static GameHud GetInstance {
		get { return myInstance; }
	}

	private void Awake()
	{
		// Runs before the duplicate check, so a duplicate instance also sets its camera size
		// before destroying itself.
		camera.orthographicSize = 1.1f;
		// A second copy destroys its own GameObject and returns before touching shared state, so
		// myInstance and the button wiring belong to the first copy only.
		if (myInstance != null) {
			Destroy (gameObject);
			return;
		}
		StarterBundleTimeTracker.Initialize ();

		myInstance = this;
		// The HUD prefab's first child carries both InGameHUD and the UIPanel that becomes
		// guiPanel, so ShowPanel and HidePanel with GUIPanel toggle that child.
		UnityEngine.Object	objectToLoad = Resources.Load("Prefabs/HudFull", typeof(GameObject));
		GameObject clone = (GameObject)Instantiate(objectToLoad);

		var hudTransform = clone.transform.GetChild(0);
		inGameHud = hudTransform.gameObject.GetComponent<InGameHUD>();
		guiPanel = hudTransform.gameObject.GetComponent<UIPanel>();
		// The distance banner starts hidden; PopupText is what slides it into view.
		NGUITools.SetActive(inGameHud.distancePanel.gameObject, false);

		//uibuttonmessage to mainmenu playbutton
		UIButtonMessage message = mainMenuPlayButton.gameObject.AddComponent<UIButtonMessage>();
		// UIButtonMessage looks up functionName on the target at click time. The string must
		// therefore match a method on this object exactly, and renaming a handler breaks the
		// button without a compile error; private handlers are still reached.
		message.target = this.gameObject;
		message.functionName = "PlayButtonOnClick";
		message.trigger = UIButtonMessage.Trigger.OnClick;

        // The TV play button shares the main play handler, including its isEnabled gate on
        // mainMenuPlayButton.
        message = mainMenuPlayButtonTV.AddComponent<UIButtonMessage>();
        message.target = this.gameObject;
        message.functionName = "PlayButtonOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;

		//uibuttonmessage to mainmenu statsbutton
        message = mainMenuStatsButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = this.gameObject;
        message.functionName = "StatsButtonOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;

		//uibuttonmessage to mainmenu storebutton
        message = mainMenuStoreButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = this.gameObject;
        message.functionName = "StoreButtonOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;

		//uibuttonmessage to mainmenu spinnerbutton
        message = mainMenuSpinnerButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = this.gameObject;
        message.functionName = "SpinnerButtonOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;

		//uibuttonmessage to mainmenu optionsbutton
        message = mainMenuOptionsButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = this.gameObject;
        message.functionName = "OptionsButtonOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;

        // Optional buttons are tested with Unity's null check, so a scene without them still gets
        // the rest of its wiring.
        if (collectionButton) {
			//uibuttonmessage to mainmenu collectionbutton
            message = collectionButton.gameObject.AddComponent<UIButtonMessage>();
            message.target = this.gameObject;
            message.functionName = "CollectionButtonOnClick";
            message.trigger = UIButtonMessage.Trigger.OnClick;
        }

        if (achievementsButton) {
			//uibuttonmessage to mainmenu achievementsbutton
            message = achievementsButton.gameObject.AddComponent<UIButtonMessage>();
            message.target = this.gameObject;
            message.functionName = "AchievementsButtonOnClick";
            message.trigger = UIButtonMessage.Trigger.OnClick;
        }

        if (resetButton) {
			// add reset button handling
            message = resetButton.gameObject.AddComponent<UIButtonMessage>();
            message.target = this.gameObject;
            message.functionName = "ResetButtonOnClick";
            message.trigger = UIButtonMessage.Trigger.OnClick;
        }

        // Pause menu buttons: main menu and retry go through the confirm dialog, while resume
        // unpauses directly.
        message = pauseMainMenuButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = this.gameObject;
        message.functionName = "PauseMainMenuButtonOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;

        message = pauseResumeButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = this.gameObject;
        message.functionName = "ResumeButtonOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;

        message = pauseRetryButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = this.gameObject;
        message.functionName = "RestartButtonOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;

        // The hide-GUI toggle is wired here but stays hidden until the pause or resurrect panel
        // enables it.
        message = hideGuiButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = this.gameObject;
        message.functionName = "HideGUIButtonOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;

        message = inGameHud.pauseButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = this.gameObject;
        message.functionName = "PauseButtonOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;

		// The stats, options and spinner back buttons all go to ReturnToMainMenuOnClick, which
		// returns without restarting menu music.
		message = statsMainMenuButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = this.gameObject;
        message.functionName = "ReturnToMainMenuOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;

        message = optionsMainMenuButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = this.gameObject;
        message.functionName = "ReturnToMainMenuOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;

        message = spinnerMainMenuButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = this.gameObject;
        message.functionName = "ReturnToMainMenuOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;

        mainMenuPanel.gameObject.SetActiveRecursively(true);

        // Only a single touch is processed, so two-finger taps cannot press two buttons at once.
        Input.multiTouchEnabled = false;

        gamesPlayed = KeychainPrefs.GetInt(GamesPlayedKey, 0);

		quitFromPause = true;
	}

	// Use this for initialization
	void Start()

	{
        subtitleText.gameObject.SetActive(false);

		// In the menu the game camera draws into the TV render texture. BeginPlaying sets it to
		// null to draw to the screen, and GoToMainMenuRoutine restores it.
		GameCamera.targetTexture = tvRenderTexture;

		// Other singletons are fetched here rather than in Awake, since Unity runs every Awake in
		// the scene before any Start.
		tileGenerator = TileGenerator.GetInstance;
		player = PlayerController.GetInstance;

		VersionNo.GetInstance.SetText();

		// Every panel is hidden first so that only the main menu is visible after ShowPanel below.
		HidePanel(Panels.MenuPanel);
		HidePanel(Panels.PausePanel);
		HidePanel(Panels.GUIPanel);
		HidePanel(Panels.OptionsPanel);
		HidePanel(Panels.StatsPanel);
		HidePanel(Panels.ResurrectPanel);

		fadeToScenePanel.gameObject.SetActiveRecursively(false);
		chooseMountPanel.gameObject.SetActiveRecursively(false);

		gameCount = KeychainPrefs.GetInt("gameCount");
		hideGuiButton.isEnabled = false;
		hideGuiButton.gameObject.active = false;
		hideGuiText.gameObject.active = false;
		soundManager = SoundManager.GetInstance;
		ringCollect = player.GetComponent<RingCollect>();
		pauseHandler = PauseHandler.GetInstance;
		storeManager = StoreManager.instance;

		spinnerManager = SpinnerManager.GetInstance;
		// The spinner manager calls OnFreeSpinEarned whenever a spin is earned, which refreshes
		// the badges.
		spinnerManager.SetSpinEarnedDelegate(OnFreeSpinEarned);
		HidePanel(Panels.SpinnerPanel);

		ShowPanel(Panels.MenuPanel);
		// If a start area is assigned, a run begins immediately through the same coroutine that
		// BeginPlaying uses.
		if (startArea != null)
		{
			StartCoroutine ("StartButton");
		}

		if(storePopup) {
			storePopup.playButtonSoundDel = PlayButtonSound;
		}

		if(inAppStorePopup) {
			inAppStorePopup.playButtonSoundDel = PlayButtonSound;
		}

		// Resets score, meter and multiplier and starts the 0.1 s score ticker before any run can
		// begin.
		Init();

		// Resume launches are handled by HandleLaunch, and OnDestroy unsubscribes. The delayed
		// Invoke also counts the cold launch once the scene has settled for 0.1 s.
		FLIPCallbacks.ResumeLaunchDetected += HandleLaunch;
		Invoke("HandleLaunch", .1f);

		// Blocks the play button for the first second so an early tap cannot start a run
		// mid-setup.
		StartCoroutine(WaitToEnableButton(mainMenuPlayButton,1.0f));

		// StartupCount is still 0 only before any non-tutorial BeginPlaying, so a first launch
		// skips the menu. Remote setting newUserDefaultFemale equal to 1 first buys the "Girl"
		// item; its default of 0 plays with the current streaker.
		if(KeychainPrefs.GetInt ("StartupCount", 0) == 0) {
			if (FetchSettings.GetInstance.GetSetting<int>(0, new string[]{"newUserDefaultFemale"}) == 1){
				BuyFemaleAndPlay();
			} else{
				BeginPlaying();
			}
			// Runs after BeginPlaying has started StartButton, dropping any mount 0.1 s later.
			StartCoroutine (UnloadDelay ());
		}
	}

	IEnumerator UnloadDelay() {
		yield return new WaitForSeconds (0.1f);
		PowerupManager.instance.UnloadMount ();
	}
	
	/// <summary>
	/// Buys and equips every product whose key is exactly "Girl" with in-game currency, then starts
	/// a run whether or not a match was found.
	/// </summary>
	public void BuyFemaleAndPlay() {
		Dictionary<string, StoreItem> products = StoreManager.instance.GetProductList ();
		foreach(StoreItem item in products.Values) {
			if(item.productKey == "Girl") {
				StoreManager.instance.purchaseAndEquipItem(item, InventoryManager.PurchaseType.InGameCurrency);
			}
		}

		BeginPlaying ();
	}

	private void OnDestroy()
	{
		FLIPCallbacks.ResumeLaunchDetected -= HandleLaunch;
	}

	/// <summary>
	/// Recomputes and persists the multiplier, for example 3 completed achievements gives 13.
	/// CancelInvoke before InvokeRepeating keeps a single UpdateScoreText ticker even if Init is
	/// called again.
	/// </summary>
	public void Init() {
		KeychainPrefs.SetInt("multiplier", AchievementsManager.instance.GetCompletedAchievementCount() + 10);
		multiplier = KeychainPrefs.GetInt("multiplier");
		mostRings = KeychainPrefs.GetInt("roundRings");
		HidePanel(Panels.PausePanel);
		HidePanel(Panels.GUIPanel);
		HidePanel(Panels.OptionsPanel);
		HidePanel(Panels.StatsPanel);
		CollectionManager.instance.SetCollectionActive(false);
		inAppStorePopup.panelParentRoot.SetActiveRecursively(false);
		storePopup.panelParentRoot.SetActiveRecursively(false);
		AchievementsManager.instance.panelParent.SetActiveRecursively(false);
		currScore = 0.0f;
		bonus = 0.0f;
		ringMeterOffset = 0;
		if(inGameHud.scoreProgBar != null) {
			inGameHud.scoreProgBar.fillAmount = 0.0f;
		}

		inGameHud.scoreText.text = "0";
		inGameHud.UpdateGemText(0);

		ringMeterEmptying = false;
		NGUITools.SetActive(inGameHud.distancePanel.gameObject, false);
		bonusValue = 600;
		UpdateMultiplierIcon();
		CancelInvoke ("UpdateScoreText");
		InvokeRepeating ("UpdateScoreText", 0.0f, 0.1f);
	}

	/// <summary>
	/// Nothing is shown and nothing quits when no dialog is assigned. The message warns about
	/// losing spinner rewards if any are equipped. Yes runs QuitGame and No runs CancelQuit, which
	/// does nothing.
	/// </summary>
	public void ConfirmLeaveGame(string target) {
		leaveGameTarget = target;
		if(dialog) {
			string message = "Your progress will be lost!\nAre you sure you want to\nstart a new game?";

            if (UsingSpinnerEquipment())
            {
                message = "You will lose any active spinner rewards\nif you quit game. Are you sure?";
            }

            if (target.Contains("retry"))
            {
                dialog.ShowYesNo("Restart Game?",message,string.Empty,string.Empty, QuitGame,CancelQuit);
            }
            else {
                if (!UsingSpinnerEquipment()) message = "Your progress will be lost!\nAre you sure you want to quit?";
                dialog.ShowYesNo("Quit Current Game?", message, string.Empty, string.Empty, QuitGame, CancelQuit);
            }	
		}
	}

	private void QuitGame() {
		StartCoroutine (QuitGameRoutine());
	}

	/// <summary>
	/// Shows the load screen and lets three frames render before the save and reload work below
	/// runs.
	/// </summary>
	IEnumerator QuitGameRoutine() {
		ShowLoadScreen();

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		quitFromPause = true;
        if (PelicanManager.selfRef != null)
        {
            PelicanManager.selfRef.KillPelican();
        }
		// Banks this run's coins and bucks and counts the game before spinner items are stripped.
		SaveGameQuitData(false);
        PurgeSpinnerEquipment();

		// Retry re-enters the play flow, which may show the mount chooser first. Main menu unloads
		// player animations and reloads a streaker behind the load screen.
		if("retry" == leaveGameTarget) {
			DoRetry();
		}
		else if("mainMenu" == leaveGameTarget) {
			ShowLoadScreen();
			player.UnloadAllAnimations();
			StartCoroutine(LoadRandomStreakerBeforeMenu());
		}
	}

	/// <summary>
	/// Installed as the hardware back handler while the main menu is showing. Yes quits the
	/// application; No passes null, so the dialog just closes.
	/// </summary>
	public void ConfirmQuitStreaker() {
		string message = "Are you sure you want to leave the game?";

		dialog.ShowYesNo("Quit Streaker?", message, string.Empty, string.Empty, QuitStreaker, null);
	}

	private static void QuitStreaker() {
		Application.Quit();
	}

	/// <summary>
	/// Adds rings as coins, plus a tricycle percentage bonus when the player used it. For example,
	/// 250 rings with an upgrade value of 15 gives (int)37.5 = 37, so 287 coins and totalCollected
	/// grows by 287. Bucks picked up in the run are added separately.
	/// </summary>
	public void SaveGameQuitData(bool fromGameOver) {
		Debug.Log("Shouldn't I be called on game over?");

		float currCount	= RingCollect.GetInstance.currRings;

		int bucksToAdd = 0;
		if(player.usedTricycle) {
	
			//division by 100 because its stored as a percentage
			bucksToAdd = (int)(currCount * InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.TricycleUpgrade) / 100);
			// When the upgrade value yields 0, the defaultBoost of a product whose key contains
			// "TricycleUpgrade" is used instead; if several match, the last one found wins.
			if(bucksToAdd == 0) { //upgrade not activated from a store setting, fall back to the default boost
				float boostVal = 0;
				foreach(StoreItem realItemAsGarbage in StoreManager.instance.GetProductList().Values) {
					if(realItemAsGarbage.productKey.Contains("TricycleUpgrade")) {
						if(realItemAsGarbage is UpgradeItem) {
							UpgradeItem realItem = (UpgradeItem) realItemAsGarbage;
							boostVal = realItem.defaultBoost;
						}
					}
				}

				bucksToAdd = (int)(currCount * boostVal / 100);
			}
		}


		KeychainPrefs.SetFloat("totalCollected", KeychainPrefs.GetFloat("totalCollected") + (currCount + bucksToAdd));
		InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Coins, (int)(currCount + bucksToAdd), InventoryManager.TransactionType.Earned);
		InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Bucks, player.bucksCollected, InventoryManager.TransactionType.Earned);

		//count games played
		gamesPlayed++;
		// Persisted before Save so the game count survives a crash right after this run.
		KeychainPrefs.SetInt(GamesPlayedKey, gamesPlayed);

		//save to disk
		KeychainPrefs.Save();
	}

	private void CancelQuit() {
	}

	/// <summary>
	/// Refreshes the spinner badge and all other badges. It throbs the spinner only when the app
	/// resumed under 5 s ago, the menu is showing and no ad is running.
	/// </summary>
	public void OnFreeSpinEarned()
	{
		if (spinnerBadge)
		{
			SpinnerManager.GetInstance.CalculateConsumables();
			spinnerBadge.Initialize(SpinnerManager.GetInstance.GetSpinCount());
			UpdateBadgeCounts();
		}

        if (Time.realtimeSinceStartup - lastUnpauseTime < 5.0f &&
            mainMenuPanel.gameObject.active &&
            SpinnerEnabled() &&
            !adRunner.Running)
        {
                ThrobSpinner();
        }
	}

    /// <summary>
    /// Returns true without reading the spinnerEnabled field; that field only gates
    /// SpinnerButtonOnClick.
    /// </summary>
    public bool SpinnerEnabled()
    {
        return true;

    }

    /// <summary>
    /// Unity passes false on resume; that moment opens the 5 s window used by OnFreeSpinEarned.
    /// </summary>
    void OnApplicationPause(bool pause)
	{
        if (!pause)
        {
            lastUnpauseTime = Time.realtimeSinceStartup;
        }
	}

	/// <summary>
	/// Each badge is optional. The store badge also needs storeManager, which is only set in Start,
	/// so calls made before Start skip it.
	/// </summary>
	public void UpdateBadgeCounts()
	{
		if (trophyBadge)
		{
			trophyBadge.Initialize(BadgeUtility.GetNewItemCount(BadgeUtility.BadgeableItem.CollectionItem));
		}

		if (achievementBadge)
		{
			achievementBadge.Initialize(BadgeUtility.GetNewItemCount(BadgeUtility.BadgeableItem.Achievement));
		}

		if (storeBadge && storeManager)
		{
			storeBadge.Initialize(storeManager.HowManyBuyable());
		}

		if (spinnerBadge)
		{
			SpinnerManager.GetInstance.CalculateConsumables();
			spinnerBadge.Initialize(SpinnerManager.GetInstance.GetSpinCount());
		}
	}

	/// <summary>
	/// Ticks every 0.1 s but does nothing in the menu. Example: distance 320.7 truncates to 320, 40
	/// rings add 200, times multiplier 12 gives 6240, plus bonus 7200 gives 13440, times mode 1.5
	/// gives 20160.
	/// </summary>
	private void UpdateScoreText()
	{
		if(inMainMenu) {
			return;
		}
		scoreUpdateCount++;

		float val = (int)((((int)player.Distance + 5.0f * ringCollect.currRings) * multiplier + bonus) * modeMultiplier);

		// The label and box are touched only when the value changes. The box width is (digits + 1)
		// * 0.05, so 20160 has 5 digits and gets 0.3.
		if(val != currScore) {

			inGameHud.scoreText.text      = "" + val;
			currScore                     = val;

			float boxScaleX = (Mathf.Clamp(Digits(currScore), 0, 50) + 1) * 0.05f;

			Vector3 bScale = inGameHud.scoreBox.transform.localScale;
			bScale.x = boxScaleX;
			inGameHud.scoreBox.transform.localScale = bScale;
		}
	}

	/// <summary>
	/// Counts decimal digits for values up to 99999999999. Anything at or below 9, including
	/// negatives, counts as 1; larger values return -1, which the caller's clamp turns into 0.
	/// </summary>
	private int Digits(float argument) {
		if(argument <= 9.0f) {                return 1; }
		if(argument <= 99.0f) {               return 2; }
		if(argument <= 999.0f) {              return 3; }
		if(argument <= 9999.0f) {             return 4; }
		if(argument <= 99999.0f) {            return 5; }
		if(argument <= 999999.0f) {           return 6; }
		if(argument <= 9999999.0f) {          return 7; }
		if(argument <= 99999999.0f) {         return 8; }
		if(argument <= 999999999.0f) {        return 9; }
		if(argument <= 9999999999.0f) {       return 10;}
		if(argument <= 99999999999.0f) {      return 11;}
		return -1;
	}

	private void FixedUpdate() {
	}
	
	/// <summary>
	/// Called when the ring meter fills. It empties the meter, then grants Bonus at the current
	/// bonusValue before stepping it. With multiplier 12 the first fill adds 7200 and the next adds
	/// 9000; after 2100 the value no longer changes.
	/// </summary>
	private void ScoreBar() {

        if(inGameHud.scoreProgBar) {
			inGameHud.scoreProgBar.fillAmount = 0;
		}
		tempVal = 0;

		Bonus(bonusValue);

		//600,750,1050,1400,2100
		if(bonusValue == 600) {
            bonusValue = 750;
		}
		else if(bonusValue == 750) {
			bonusValue = 1050;
		}
		else if(bonusValue == 1050) {
			bonusValue = 1400;
		}
		else if(bonusValue == 1400) {
			bonusValue = 2100;
		}

		UpdateMultiplierIcon();
	}

	/// <summary>
	/// Skips everything when the x1 widget is missing. Otherwise it clears the gems and lights 1 to
	/// 4 of them for 750, 1050, 1400 and 2100 or more; at 600 none are lit.
	/// </summary>
	public void UpdateMultiplierIcon() {
		if(inGameHud.x1 != null) {
			inGameHud.ResetGemWidgets();

			if(bonusValue >= 2100) {
				inGameHud.MeterFill(4);
			} else if(bonusValue >= 1400) {
				inGameHud.MeterFill(3);
			} else if(bonusValue >= 1050) {
				inGameHud.MeterFill(2);
			} else if(bonusValue >= 750) {
				inGameHud.MeterFill(1);
			}
		}

	}

	/// <summary>
	/// Hides the play GUI and strips spinner items, then fills the game-over values on the main
	/// menu. The play button stays disabled until FailsafeEnableButton re-enables it 2 s into
	/// GoToMainMenuRoutine.
	/// </summary>
	public void GameOver(List<int> achieveCompleted) {
		achievementsCompleted = achieveCompleted;
		HidePanel(Panels.GUIPanel);
		HidePanel(Panels.PausePanel);
		NGUITools.SetActive(inGameHud.distancePanel.gameObject, false);

		startGame = false;
		
		PurgeSpinnerEquipment();

		GameOverDelay();

		mainMenuPlayButton.isEnabled = false;

		GoToMainMenu(true);
		
		TruckAdControl.instance.GameOverHappened();
	}

    /// <summary>
    /// Resets the spin prize gem multiplier to 1 and re-equips the default in each slot that holds
    /// a temporary spinner item.
    /// </summary>
    public void PurgeSpinnerEquipment()
    {

        KeychainPrefs.SetInt("SpinPrizeGemMultiplier.multiplier", 1);

        foreach (StoreManager.EquipType eType in DetectSpinnerEquipment())
        {
            InventoryManager.instance.EquipDefault(eType);
        }
    }

    public bool UsingSpinnerEquipment()
    {
        List<StoreManager.EquipType> spinnerItems = DetectSpinnerEquipment();

        return spinnerItems.Count > 0;
    }

    /// <summary>
    /// Goes through every EquipType and skips empty slots. An equipped item that is neither owned
    /// nor a default counts as a spinner reward.
    /// </summary>
    public List<StoreManager.EquipType> DetectSpinnerEquipment()
    {
        List<StoreManager.EquipType> spinnerItems = new List<StoreManager.EquipType>();

        foreach (StoreManager.EquipType eType in Enum.GetValues(typeof(StoreManager.EquipType)))
        {
            StoreItem item = InventoryManager.instance.GetCurrentlyEquipped(eType);
            if (null == item) continue;

            if (!InventoryManager.instance.OwnsItem(item.productKey) && !item.isDefault)
            {
                spinnerItems.Add(eType);
            }
        }

        return spinnerItems;
    }

	/// <summary>
	/// Frees unused assets, swaps the play GUI for the resurrect panel and enables the hide-GUI
	/// toggle so the player can see the scene behind it.
	/// </summary>
	public void GameOverPromptResurrect() {
		Singleton<BatchAssetUnloader>.GetInstance.UnloadUnusedAssets(0f);
		HidePanel (Panels.GUIPanel);
		resurrectPanel.gameObject.SetActiveRecursively(true);
		hideGuiButton.isEnabled = true;
		hideGuiButton.gameObject.active = true;
		hideGuiText.gameObject.active = true;
	}

	/// <summary>
	/// Returns to play mode and resets the meter to zero. It also clears the emptying guard, so
	/// AddRing writes the meter directly again.
	/// </summary>
	public void Resurrect() {
		startGame = true;
		ShowPanel (Panels.GUIPanel);
		NGUITools.SetActive(inGameHud.distancePanel.gameObject, false);
		inGameHud.scoreProgBar.fillAmount = 0.0f;
		ringMeterEmptying = false;
		hideGuiButton.isEnabled = false;
		hideGuiButton.gameObject.active = false;
		hideGuiText.gameObject.active = false;
	}

	/// <summary>
	/// The guard stops a second drain from overlapping. The offset makes the next AddRing start at
	/// zero: with 237 rings the offset is 37, so ring 238 fills (238 - 37) % 100 / 100 = 0.01.
	/// </summary>
	public IEnumerator EmptyMeter(bool makeOffset = true) {
			if (ringMeterEmptying) {
					yield break;
			}
			ringMeterEmptying = true;
			multiplier = 10 + AchievementsManager.instance.GetCompletedAchievementCount();
			bonusValue = 600;
			UpdateMultiplierIcon();
			ringMeterOffset = ringCollect.currRings % 100;
			// Drains the visible fill by 0.03 every 0.05 s. It then replays queued rings at 0.01
			// every 0.0125 s, bumping the gem label, and a full meter still triggers ScoreBar.
			while (inGameHud.scoreProgBar.fillAmount != 0) {
					inGameHud.scoreProgBar.fillAmount -= .03f;
					yield return new WaitForSeconds (0.05f);
			}
			inGameHud.scoreProgBar.fillAmount = 0.0f;
			while (ringsToAdd > 0) {
					ringsToAdd -= 0.01f;
					inGameHud.scoreProgBar.fillAmount += 0.01f;
					inGameHud.UpdateGemText(inGameHud.GemTextNumber + 1);
					if (ringCollect.currRings > 0 && inGameHud.scoreProgBar.fillAmount >= 1.0f) {
							ScoreBar ();
					}
					yield return new WaitForSeconds (0.05f / 4.0f);
			}
			// Same best-round comparison as AddRing; when the counts are equal the flag keeps its
			// last value.
			if ((int)ringCollect.currRings > mostRings)
					mostRingsBool = true;
			else if ((int)ringCollect.currRings < mostRings)
					mostRingsBool = false;
			ringMeterEmptying = false;
	}

	/// <summary>
	/// Chooses the achievement with the lowest displayOrder whose stored percentage is below 100; a
	/// missing key counts as 0. Orders of 1000 or more are never picked. With none left, the title
	/// shows the no-more message.
	/// </summary>
	private void SetNextAchievementText(bool gameOver) {
		Achievement smallestDisplayOrderAchievementYet = null;

		int smallestDisplayOrderFoundYet = 1000;

		List<Achievement> allAchievements = new List<Achievement>(AchievementsManager.instance.codeToAchievement.Values);

		foreach (Achievement ach in allAchievements) {
			float achPct = 0;
			if (KeychainPrefs.HasKey(ach.code)) {
				achPct = KeychainPrefs.GetFloat(ach.code);
			}

			if (achPct < 100) {
				if ( ach.displayOrder < smallestDisplayOrderFoundYet)
				{
					smallestDisplayOrderFoundYet = ach.displayOrder;
					smallestDisplayOrderAchievementYet = ach;
				}
			}
		}

		if ( smallestDisplayOrderAchievementYet ) {
			nextAchievementDesc.text = smallestDisplayOrderAchievementYet.newDesc;
			nextAchievementTitle.text = smallestDisplayOrderAchievementYet.achievementName;
		} else {
			nextAchievementDesc.text   = "";
			nextAchievementTitle.text  = "No More Achievements!";
		}
	}
        
	/// <summary>
	/// Queues the ring while a drain runs. Otherwise it updates the gem label and best-round flag
	/// and sets the meter to ((rings - offset) % 100) / 100; for example 137 rings with offset 0
	/// gives 0.37.
	/// </summary>
	public void AddRing() {
		if (ringMeterEmptying) {
			ringsToAdd += 0.01f;
			return;
		}
		inGameHud.UpdateGemText((int)ringCollect.currRings);
		if ((int)ringCollect.currRings > mostRings) {
			mostRingsBool = true;
		} else if ((int)ringCollect.currRings < mostRings) {
			mostRingsBool = false;
		}
		// Checks for a level event at counts divisible by 40, 41 or 42, such as 80, 82, 84 and
		// 123, and also at 0.
		if ((int)ringCollect.currRings % 40 == 0 || (int)ringCollect.currRings % 41 == 0 || (int)ringCollect.currRings % 42 == 0) {
			player.CheckForNewLevelEvent();
		}
		tempVal = ((ringCollect.currRings - ringMeterOffset) % 100) / 100.0f;
		if (inGameHud.scoreProgBar) {
			inGameHud.scoreProgBar.fillAmount = tempVal;
		}
		// A result of exactly 0 with rings above zero means another 100 were collected, so the
		// meter is paid out through ScoreBar.
		if (ringCollect.currRings > 0 && tempVal == 0.0f) {
			ScoreBar ();
		}
	}

	/// <summary>
	/// Plays the distance bell, then shows the metres in the popup banner.
	/// </summary>
	public void DisplayDistance(int distance) {
		soundManager.PlaySoundFromResources("Sounds/GUI/SndGUI_DistanceBell", SoundManager.SoundType.GameSounds, 1.0f, 1.0f, 0.0f);
		StartCoroutine(PopupText(distance + "m"));
	}

	public void DisplayBucks(int bucks)
	{
		// Uses the same banner path as DisplayDistance but plays no sound.
		StartCoroutine(PopupText("FOUND\n" + bucks + " ["));
	}

	public void DisplaySpins()
	{
		StartCoroutine(PopupText("FREE\nSPIN"));
	}

	/// <summary>
	/// Adds to the score at once, but plays the coin-meter sound 1.5 s later and only if the player
	/// has not died by then.
	/// </summary>
	public void Bonus(int scoreToAdd) {
		bonus += scoreToAdd * multiplier;
		StartCoroutine (WaitForBonusSound(1.5f));
	}

	IEnumerator WaitForBonusSound(float time) {
		yield return new WaitForSeconds(time);
		if(!player.dead && !player.dying && !player.isPlayingDeath) {
			soundManager.PlaySoundFromResources("Sounds/Game/SndGame_CoinMeterFull", SoundManager.SoundType.GameSounds, 1.0f, 1.0f, 0.0f);
		}
	}

	public void ShowText(string text) {
		StartCoroutine(PopupText(text));
	}

	/// <summary>
	/// The label is updated at once even when the banner is already down, so a second message
	/// replaces the first text in place.
	/// </summary>
	private IEnumerator PopupText(string text) {
		inGameHud.bonusText.text = text;

		if (inGameHud.distancePanel.gameObject.active) {
			// Equals 0 only during the last 0.1 s tick of the hold; during the slide-out it is -1
			// and takes the under-20 branch. At 0 the banner is hidden and a fresh PopupText is
			// started by name to slide in again.
			if (untilDistanceDismiss == 0) {
				StopCoroutine ("PopupText");
				NGUITools.SetActive(inGameHud.distancePanel.gameObject, false); // the restart shows the banner afresh
				StartCoroutine("PopupText", text);
			} else if (untilDistanceDismiss < 20) {
				untilDistanceDismiss = 20;
			}

			yield break;
		}
		else {
			// New banner: hold for 40 ticks, move it to y 0.1, then slide it down to -0.12 over 1
			// s of scaled time.
			untilDistanceDismiss = 40;

			Vector3 panelPosition = inGameHud.distancePanel.transform.localPosition;
			panelPosition.y = 0.1f;
			inGameHud.distancePanel.transform.localPosition = panelPosition;

			NGUITools.SetActive(inGameHud.distancePanel.gameObject, true);

			float	startTime	= Time.time;
			while (Time.time < startTime + 1) {
				panelPosition = inGameHud.distancePanel.transform.localPosition;
				panelPosition.y = Mathf.Lerp(0.1f, -0.12f, Time.time - startTime);
				inGameHud.distancePanel.transform.localPosition = panelPosition;

				yield return new WaitForEndOfFrame();

			}

			// The post-decrement means a start value of 40 runs the body 40 times, about 4 s, and
			// leaves the counter at -1. A message raising it during the hold lengthens the wait.
			while(untilDistanceDismiss-- > 0) {
				yield return new WaitForSeconds (0.1f);
			}

			startTime = Time.time;
			while (Time.time < startTime + 1) {
				panelPosition = inGameHud.distancePanel.transform.localPosition;
				panelPosition.y = Mathf.Lerp(-0.12f, 0.1f, Time.time - startTime);
				inGameHud.distancePanel.transform.localPosition = panelPosition;

				yield return new WaitForEndOfFrame();
			}

			NGUITools.SetActive(inGameHud.distancePanel.gameObject, false);
		}
	}

	/// <summary>
	/// Started by name so KillTryAgainText can stop it with StopCoroutine.
	/// </summary>
	public void RunTryAgainText() {
		StartCoroutine("TutorialText");
	}

	public void KillTryAgainText() {
		StopCoroutine("TutorialText");
		tutorialText.gameObject.active = false;
	}

	/// <summary>
	/// Holds full opacity for 1.1 s, then steps alpha from 1.0 down to 0.1 over ten 0.2 s waits. It
	/// then hides the text and restores full alpha for the next show.
	/// </summary>
	private IEnumerator TutorialText() {
		tutorialText.color = new Color(1.0f,1.0f,1.0f,1.0f);
		tutorialText.gameObject.active = true;
		yield return new WaitForSeconds(1.1f);
		int x = 0;
		while(x < 10) {
			tutorialText.color = new Color(1.0f,1.0f,1.0f,1.0f - 0.1f * x);
			yield return new WaitForSeconds(0.2f);
			x++;
		}
		tutorialText.gameObject.active = false;
		tutorialText.color = new Color(1.0f,1.0f,1.0f,1.0f);
	}

	/// <summary>
	/// currScore is already whole, so the cast only changes the type.
	/// </summary>
	public long GetScore() {
        return (long)currScore;
	}

	/// <summary>
	/// Saves the run's score and then the best round ring count.
	/// </summary>
	public void ScoreSet() {
		KeychainPrefs.SetFloat("currentScore", currScore);
		UpdateRings();
	}

	/// <summary>
	/// Clears all four faces and then shows exactly one. The wait is multiplied by timeScale
	/// because WaitForSeconds counts scaled time: at timeScale 1.5, waitTime 2 waits 3 game
	/// seconds, which is 2 real seconds.
	/// </summary>
	public IEnumerator ShowMessage(string subText, ChaseFaceType type, float waitTime = 2) {
		subtitleText.gameObject.SetActive(true);
		subtitleText.text = subText;

		subtitleBackground.gameObject.active = true;
		subtitleWhiteBox.gameObject.active = true;

		subtitleChaserFace.gameObject.active = false;
		subtitleGirlfriendFace.gameObject.active = false;
		subtitleGnomeFace.gameObject.active = false;
        subtitleZombieFace.gameObject.active = false;

		if(type == ChaseFaceType.male) {
			subtitleChaserFace.gameObject.active = true;
		}
		else if(type == ChaseFaceType.female) {
			subtitleGirlfriendFace.gameObject.active = true;
		}
		else if(type == ChaseFaceType.gnome) {
			subtitleGnomeFace.gameObject.active = true;
		}
        else
        {
            subtitleZombieFace.gameObject.active = true;
        }

		yield return new WaitForSeconds(waitTime * Time.timeScale);

		subtitleText.gameObject.SetActive(false);
		subtitleText.text = "";

		subtitleBackground.gameObject.active = false;
		subtitleWhiteBox.gameObject.active = false;
		subtitleChaserFace.gameObject.active = false;
		subtitleGirlfriendFace.gameObject.active = false;
		subtitleGnomeFace.gameObject.active = false;
        subtitleZombieFace.gameObject.active = false;
	}

	/// <summary>
	/// Besides activating the panel, each case sets or clears the hardware back handler. The menu
	/// gets the quit prompt, stats and options return to the menu, and GUI clears it so back does
	/// nothing in play.
	/// </summary>
	public void ShowPanel(Panels panel, List<int> achievementsCompleted = null, bool playMainMenuMusic = true) {
		switch (panel) {
			
			case Panels.MenuPanel:
				UpdateBadgeCounts();

				FLIPCallbacks.HwBackButtonPressed = ConfirmQuitStreaker;
				mainMenuPanel.gameObject.SetActiveRecursively(true);
				if(playMainMenuMusic) {
					soundManager.PlayMusic(menuBringIn, menuLoop);
				}

				// After a quit from the pause menu there is no fresh game-over result, so the
				// purchase groups on the menu are hidden.
				if(quitFromPause) {
					gameOverScript.noAdsButtonGroup.gameObject.SetActiveRecursively(false);
					gameOverScript.buySomethingButtonGroup.gameObject.SetActiveRecursively(false);
				}

				break;
				
			case Panels.PausePanel:
				pausePanel.gameObject.SetActiveRecursively(true);
				SetNextAchievementText(false);
				hideGuiButton.isEnabled = true;
				hideGuiButton.gameObject.active = true;
				hideGuiText.gameObject.active = true;
				break;
				
			case Panels.GUIPanel:
				FLIPCallbacks.HwBackButtonPressed = null;
				guiPanel.gameObject.SetActiveRecursively(true);

				if (tutorialPanel) {
					tutorialPanel.Reset ();
				}
				NGUITools.SetActive(inGameHud.distancePanel.gameObject, false);
				break;
				
			case Panels.StatsPanel:
				FLIPCallbacks.HwBackButtonPressed = MainMenuButtonOnClick;
				statsPanel.gameObject.SetActiveRecursively(true);
				break;
				
			case Panels.OptionsPanel:
				FLIPCallbacks.HwBackButtonPressed = MainMenuButtonOnClick;
				optionsPanel.gameObject.SetActiveRecursively(true);
				break;

			case Panels.ResurrectPanel:
				resurrectPanel.gameObject.SetActiveRecursively(true);
				break;

		}
	}

	/// <summary>
	/// Only the menu and GUI cases tolerate a missing reference; the others assume their panel is
	/// assigned. SpinnerPanel deactivates the spinner manager's whole object.
	/// </summary>
	public void HidePanel(Panels panel) {
		
		switch (panel) {
			
			case Panels.MenuPanel:
				if(mainMenuPanel) {
					mainMenuPanel.gameObject.SetActiveRecursively(false);
				}	
				break;
				
			case Panels.PausePanel:
				pausePanel.gameObject.SetActiveRecursively(false);
				break;
				
			case Panels.GUIPanel:
				if(guiPanel) {
					guiPanel.gameObject.SetActiveRecursively(false);
				}	
				break;
				
			case Panels.StatsPanel:
				statsPanel.gameObject.SetActiveRecursively(false);
				break;
				
			case Panels.OptionsPanel:
				optionsPanel.gameObject.SetActiveRecursively(false);
				break;

			case Panels.ResurrectPanel:
				resurrectPanel.gameObject.SetActiveRecursively(false);
				break;
            case Panels.SpinnerPanel:
                spinnerManager.gameObject.SetActiveRecursively(false);
                break;

		}
	}

	/// <summary>
	/// Counts the run for EnoughSessionRunsForAds, updates the pause-screen achievement text and
	/// shows the menu flagged as about to show game-over values. It then loads those values
	/// immediately.
	/// </summary>
	public void GameOverDelay() {
		runsThisSession++;
		SetNextAchievementText(true);

		gameOverScript.aboutToShowOnGameOver = true;
        ShowPanel(GameHud.Panels.MenuPanel);

		gameOverScript.LoadGameOverTextValues(true, this.achievementsCompleted);
	}

	/// <summary>
	/// Returns to the menu, closes the collection-won panel and tells the game-over script it
	/// closed.
	/// </summary>
	public void CloseTrophyButtonOnClick() {
		ShowPanel (Panels.MenuPanel);
		collectionWonPanel.SetActiveRecursively(false);

		gameOverScript.OnCollectionWonClosed();
	}

	public void ShowCollectionWon() {	
		collectionWonPanel.SetActiveRecursively(true);
	}
		
	private void PauseButtonOnClick()
	{
		PlayButtonSound();
		pauseHandler.Pause();
	}
	
	/// <summary>
	/// Unpauses and hides the hide-GUI toggle that the pause panel enabled.
	/// </summary>
	private void ResumeButtonOnClick()
	{
		PlayButtonSound();
		pauseHandler.UnPause();
		hideGuiButton.isEnabled = false;
		hideGuiButton.gameObject.active = false;
		hideGuiText.gameObject.active = false;
		pauseHandler.UnPause();
		hideGuiButton.gameObject.active = false;
		hideGuiText.gameObject.active = false;
	}
	
	private void RestartButtonOnClick() {
		PlayButtonSound();
		ConfirmLeaveGame("retry");
	}

	/// <summary>
	/// Used as the hardware back handler on stats and options; unlike ReturnToMainMenuOnClick it
	/// restarts menu music.
	/// </summary>
	private void MainMenuButtonOnClick(){
			GoToMainMenu(true);
	}
	
	private void ReturnToMainMenuOnClick()
	{
		PlayButtonSound();
		GoToMainMenu(false);
	}
	
	private void PauseMainMenuButtonOnClick()
	{
		PlayButtonSound();
		ConfirmLeaveGame("mainMenu");
	}

	/// <summary>
	/// Reads the remote "adsShownWhen" setting, defaulting to "After". "After" and "Before" map to
	/// their placements, and any other string disables game-over ads.
	/// </summary>
	private void UpdateAdPlacement() {
		string adsAfter = FetchSettings.GetInstance.GetSetting<string>("After", new string[]{"adsShownWhen"});

		if(adsAfter == "After") {
			GameValues.adsPlacement = GameValues.GameOverAdsPlacement.After;
		} else if(adsAfter == "Before") {
			GameValues.adsPlacement = GameValues.GameOverAdsPlacement.Before;
		} else {
			GameValues.adsPlacement = GameValues.GameOverAdsPlacement.Never;
		}
	}

	public void GoToMainMenu(bool playMusic = true)
	{
		StartCoroutine(GoToMainMenuRoutine(playMusic));
	}

	/// <summary>
	/// Puts the load screen up for about 0.2 s while it resets the camera, panels and collection
	/// and returns the tile generator to menu mode. It restores menu timeScale 1.5 and the TV
	/// render texture before hiding the load screen.
	/// </summary>
	IEnumerator GoToMainMenuRoutine(bool playMusic) {
		ShowLoadScreen();

		yield return new WaitForSeconds(0.1f);
		blackBackground.gameObject.active = true;
		
		mainMenuPanel.gameObject.SetActiveRecursively(true);

		MainMenuScript menuScript = mainMenuPanel.GetComponent<MainMenuScript>();
		menuScript.gameOverPanel.buySomethingButtonGroup.gameObject.SetActiveRecursively(false);
		menuScript.gameOverPanel.noAdsButtonGroup.gameObject.SetActiveRecursively(false);
		menuScript.gameOverPanel.newHSText.gameObject.active = false;

		inAppStorePopup.KillLoad();
		storePopup.KillLoad();
		
		// Re-enables play after 2 s, undoing the disable applied in GameOver.
		StartCoroutine(FailsafeEnableButton(mainMenuPlayButton, 2.0f));
		
		soundManager.UnmuteGameSound();
		
		PlayButtonSound();

        CameraArm.instance.ResetCamera();
		CameraArm.instance.SetCameraPositionRotation();
		CameraArm.instance.SetMainMenuOffsets();

		hideGuiButton.isEnabled = false;
		hideGuiButton.gameObject.active = false;
		hideGuiText.gameObject.active = false;

		openingAnimation.BackToMenu();

		HidePanel(Panels.PausePanel);
		HidePanel(Panels.OptionsPanel);
		HidePanel(Panels.StatsPanel);
		HidePanel(Panels.SpinnerPanel);
		CollectionManager.instance.SetCollectionActive(false);
		startGame = false;
		inMainMenu = true;
		tileGenerator.menuMode = true;
		openingAnimation.Restart(playMusic, false);
		openingAnimation.BackToMenu();
		
		ShowPanel(Panels.MenuPanel, playMainMenuMusic: playMusic);
		
		CheckToHideSpinButton();

		gameOverScript.newHSText.gameObject.active = false;
		gameOverScript.scoreText.gameObject.active = true;
		
		// Menu scenes run at 1.5x time, the same value StartButton and FinishStarting set for
		// play.
		Time.timeScale = 1.5f;

		GameCamera.targetTexture = tvRenderTexture;

		yield return new WaitForSeconds(0.1f);
		HideLoadScreen();
	}

    /// <summary>
    /// Counts runs in PlayerPrefs "RunsSinceSpun" only while at least one spin is available. With
    /// the default threshold of 5, the fifth counted run shows the dialog, zeroes the counter and
    /// sets hasSeenDailyForceToSpin, which blocks the dialog while it stays set.
    /// </summary>
    public bool CheckAndShowSpinAwardedDialog()
    {
        int spinCount = SpinnerManager.GetInstance.GetSpinCount();
        int showDialogAtRunCount = FetchSettings.GetInstance.GetSetting<int>(5, new string[] { "showSpinnerDialogFirst" });

        if (spinCount > 0)
        {
            // there are spins
            bool hasSeenDailyForceToSpin = KeychainPrefs.GetInt("hasSeenDailyForceToSpin", 0) == 1;
            int	runsSinceLastSpin	= PlayerPrefs.GetInt("RunsSinceSpun", 0);

 			runsSinceLastSpin++;
            PlayerPrefs.SetInt("RunsSinceSpun", runsSinceLastSpin);

            if(!hasSeenDailyForceToSpin && runsSinceLastSpin >= showDialogAtRunCount) {
                dialog.ShowOk("Free Spin To Win", "You have earned a free spin on the Spin to Win wheel, where you can win >  , [, resurrects or toys! ", "Spin Now!", () =>
                {
                    // Spin Now mutes game sound and opens the spinner through the same coroutine
                    // as the menu button.
                    soundManager.MuteGameSound();
                    StartCoroutine(LaunchSpinner());
                });

                PlayerPrefs.SetInt("RunsSinceSpun", 0);
                KeychainPrefs.SetInt("hasSeenDailyForceToSpin", 1);

                return true;
            }
		}

		return false;
	}

	public void ResetSpinnerCheckCount() {
		PlayerPrefs.SetInt("RunsSinceSpun", 0);
	}

    public void ResetStoreCheckCount()
    {
        PlayerPrefs.SetInt("RunsSinceStore", 0);
    }

	/// <summary>
	/// Same pattern as the spin dialog, but counts runs in "RunsSinceStore" only while something is
	/// buyable, with a default threshold of 15. The button opens the store as the menu store button
	/// does.
	/// </summary>
	public bool CheckAndShowStoreStuffDialog()
	{
		int gemsBuyable = StoreManager.instance.HowManyBuyable();
		int showDialogAtRunCount = FetchSettings.GetInstance.GetSetting<int>(15, new string[] { "showStoreDialogFirst" });

		if (gemsBuyable > 0)
		{
			bool	hasSeenDailyForceToStore	= KeychainPrefs.GetInt("hasSeenDailyForceToStore", 0) == 1;
			int		runsSinceLastVisit			= PlayerPrefs.GetInt("RunsSinceStore", 0);

			runsSinceLastVisit++;
			PlayerPrefs.SetInt("RunsSinceStore", runsSinceLastVisit);

			if (!hasSeenDailyForceToStore && runsSinceLastVisit >= showDialogAtRunCount) {
                dialog.ShowOk("You Can Buy Stuff!", "You have collected enough gems to buy cool stuff like powerups, game modes and more streakers.", "Go To Store", () => {
                    StoreButtonOnClick();
                });

				PlayerPrefs.SetInt("RunsSinceStore", 0);
				PlayerPrefs.SetInt("HasSeenStoreDiag", 1);
				PlayerPrefs.SetInt("hasSeenDailyForceToStore", 1);

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Toggles the pause or resurrect panel. With either one open it is hidden and remembered in
	/// lastOpen; otherwise the remembered panel is shown again.
	/// </summary>
	private void HideGUIButtonOnClick() {
		if(pausePanel.gameObject.active) {
			lastOpen = Panels.PausePanel;
			HidePanel(lastOpen);
		} else if(resurrectPanel.gameObject.active) {
			lastOpen = Panels.ResurrectPanel;
			HidePanel(lastOpen);
		} else {
			ShowPanel(lastOpen);
		}
	}

	/// <summary>
	/// A mount qualifies if at least one is owned, or if it has an upgrade that is maxed;
	/// &amp;&amp; binds before ||, so the upgrade check needs a non-null upgrade.
	/// </summary>
	private List<MountItem> GetMountsInInventory() {
		List<MountItem> mounts = new List<MountItem>();
		foreach(KeyValuePair<string, StoreItem> entry in StoreManager.instance.GetProductList()) {
			if(entry.Value is MountItem) {
				MountItem mount = (MountItem)entry.Value;
				if(InventoryManager.instance.GetItemCount(mount.productKey) > 0 || mount.mountUpgrade != null && mount.mountUpgrade.IsMaxed()) {
					mounts.Add(mount);
				}
			}
		}
		return mounts;
	}

	/// <summary>
	/// Ignores clicks while WaitToEnableButton or GameOver has disabled the play button.
	/// </summary>
	private void PlayButtonOnClick()
	{
		if(mainMenuPlayButton.isEnabled) {
			DoPlayButtonStuff();
		}
	}

	/// <summary>
	/// Clears any earlier mount choice, so a run started without picking one has no mount. If
	/// mounts are available the chooser opens and MountClicked continues the flow; otherwise play
	/// begins at once.
	/// </summary>
	public void DoPlayButtonStuff()
	{
		PlayButtonSound();
		mountSelected = null;
			
		List<MountItem> mountsInInventory = GetMountsInInventory();

		SoundManager.GetInstance.UnmuteGameSound();

		//This display chooseMountPanel if there is anything in the inventory and also mounts with activated upgrades
		if(mountsInInventory.Count > 0) {
			chooseMountPanel.gameObject.GetComponent<ChooseMountsPanel>().ShowWithMounts(mountsInInventory);
		} else {
			BeginPlaying();
		}
	}

	/// <summary>
	/// Stores the choice, then lets the panel animate away before BeginPlaying runs as its
	/// callback.
	/// </summary>
	public void MountClicked(MountItem mountChosen) {
		mountSelected = mountChosen;
		PlayButtonSound();
		chooseMountPanel.gameObject.GetComponent<ChooseMountsPanel>().DismissButtonsAndPanel(BeginPlaying);
	}

	IEnumerator WaitToEnableButton(UIButton toEnable, float toWait) {
		toEnable.isEnabled = false;
		yield return new WaitForSeconds(toWait);
		toEnable.isEnabled = true;
	}

	/// <summary>
	/// Unlike WaitToEnableButton it does not disable first; it only re-enables after the delay.
	/// </summary>
	IEnumerator FailsafeEnableButton(UIButton toEnable, float toWait) {
		yield return new WaitForSeconds(toWait);
		toEnable.isEnabled = true;
	}

	/// <summary>
	/// Switches the game camera to the screen and counts the start. StartupCount and AdStartupCount
	/// only grow outside the tutorial. StartButton is started by name, as Start does.
	/// </summary>
	public void BeginPlaying() {
		GameCamera.targetTexture = null;
		gameCount++;
		if(!tileGenerator.tutorialActive) {
			StatsTracking.sessionCount++;			
			KeychainPrefs.SetInt ("StartupCount", KeychainPrefs.GetInt("StartupCount") + 1);
			KeychainPrefs.SetInt("AdStartupCount",KeychainPrefs.GetInt("AdStartupCount") + 1);
		}
		StartCoroutine("StartButton");
	}
	
	/// <summary>
	/// Stats get refreshed after the panel is shown, then the main menu is hidden behind it.
	/// </summary>
	private void StatsButtonOnClick() {
		PlayButtonSound();
		ShowPanel(Panels.StatsPanel);
		statsPanel.GetComponent<StatsScript>().UpdateStats();
		mainMenuPanel.gameObject.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// Registers the equip callback and loading hook before activating the store so both are in
	/// place for its first load.
	/// </summary>
	private void StoreButtonOnClick() {
		InventoryManager.instance.SetEquipChangeDelegate(EquipmentMayHaveChanged);
		storePopup.onFinishedLoading = HideLoadIcon;
		PlayButtonSound();
		HidePanel(Panels.MenuPanel);
		storePopup.Activate("Main Menu", true);
		soundManager.MuteGameSound();
	}

	/// <summary>
	/// Goes back to the menu without restarting music.
	/// </summary>
	public void CloseStore(bool fromStore = true) {
		GoToMainMenu(false);
	}

	public void PlayButtonSound()
	{
		if (soundManager != null)
		{
			soundManager.PlaySoundFromResources("Sounds/GUI/SndGUI_button", SoundManager.SoundType.GUISounds, 1.0f, 1.0f, 0.0f);
		}
   }

    public void ReenableSpinnerButton()
    {
        spinnerEnabled = true;
    }

    /// <summary>
    /// StartCoroutine runs LaunchSpinner up to its first wait, so the load icon is hidden in the
    /// same frame. The 0.5 s delay is covered by the load screen that LaunchSpinner shows.
    /// </summary>
    private void SpinnerButtonOnClick()
    {
        if (spinnerEnabled)
        {
            ShowLoadIcon();
            PlayButtonSound();
            soundManager.MuteGameSound();
            HidePanel(Panels.MenuPanel);
            StartCoroutine(LaunchSpinner());

            HideLoadIcon();
        }
    }

	public void EquipmentMayHaveChanged(StoreItem newItem) {
	}

	/// <summary>
	/// Opens the in-app store on the gem-related subcategories; without a popup reference it only
	/// logs an error.
	/// </summary>
	public void ShowInAppStore(string origin, bool fromMainMenu = false) {
		if(inAppStorePopup != null) {
			inAppStorePopup.ActivateWithSubCategory("Store More Gems", new string[]{"Gems", "No Ads", "Special Offers", "Starter Bundles"}, 1.5f, fromMainMenu);
        }
		else{
			UtilScript.LogError("InApp StorePopup not set on GameHud script");
		}
	}
	
	/// <summary>
	/// Same as ShowInAppStore but opens on the bucks subcategory first.
	/// </summary>
	public void ShowInAppStoreBucks(string origin, bool fromMainMenu = false) {
		if(inAppStorePopup != null) {
			inAppStorePopup.ActivateWithSubCategory("Store More Bucks", new string[]{"Bucks", "No Ads", "Special Offers", "Starter Bundles"}, 1.5f, fromMainMenu);
		}
		else{
			UtilScript.LogError("InAppStorePopup not set on GameHud script.");
		}
	}

	public void ShowStore(string origin, bool fromMainMenu = false) {
		if(storePopup != null) {
			PlayButtonSound();
			storePopup.Activate(origin, fromMainMenu);
        }
		else{
			UtilScript.LogError("StorePopup not set on GameHud script");
		}
	}
	
	/// <summary>
	/// Hides the menu, opens the collection over the black background and mutes game sound.
	/// </summary>
	private void CollectionButtonOnClick() {
		PlayButtonSound();
		HidePanel(Panels.MenuPanel);
		CollectionManager.instance.SetCollectionActive(true);
		blackBackground.gameObject.active = true;
		soundManager.MuteGameSound();
	}
	
	private void AchievementsButtonOnClick() {
		StartCoroutine("ChangeAchievementBackButtonName");
		PlayButtonSound();
		AchievementsManager.instance.backClickDelegate = null;
		AchievementsManager.instance.SetAchievementActive(true, null);
		HidePanel(Panels.MenuPanel);
		soundManager.MuteGameSound();
	}
	
	public void BringMainMenuBackIn() {
	}

	private IEnumerator ChangeAchievementBackButtonName() {
		yield break;
	}

	/// <summary>
	/// Wipes every KeychainPrefs value, then grants the starting coins, spins and bucks and
	/// re-equips defaults. PlayerPrefs counters such as RunsSinceSpun and the launch count are left
	/// as they were.
	/// </summary>
	private void ResetButtonOnClick() {
		KeychainPrefs.DeleteAll();
		InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Coins, GameConstants.START_COINS_AMOUNT, InventoryManager.TransactionType.Earned);
		InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Spins, GameConstants.START_SPINS_AMOUNT, InventoryManager.TransactionType.Earned);
		InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Bucks, GameConstants.START_BUCKS_AMOUNT, InventoryManager.TransactionType.Earned);
		InventoryManager.instance.InitializeEquipped(true);
		gameCount = gamesPlayed = 0;
	}
	
	private void OptionsButtonOnClick()	{
		ShowOptions();
		soundManager.MuteGameSound();
	}

	public void ShowOptions()	{
		PlayButtonSound();
		ShowPanel(Panels.OptionsPanel);
		mainMenuPanel.gameObject.SetActiveRecursively(false);
	}
	
	private void RetryButtonOnClick() {
		PlayButtonSound();		
		ConfirmLeaveGame("retry");
	}

	/// <summary>
	/// Creates the tutorial manager under the HUD when the tile generator is in tutorial mode, or
	/// destroys any leftover one when it is not. The pause countdown text is reset in every case.
	/// </summary>
	public void ResetTutorialMessages() {
		if (tileGenerator != null) {
			if (tileGenerator.tutorialActive) {
				if (null == tutorialPanel) {
					GameObject	tutorialObject	= (GameObject) Instantiate(Resources.Load("Tiles/TutorialManager"), inGameHud.transform.position, inGameHud.transform.rotation);
					tutorialPanel		= tutorialObject.GetComponent<TutorialManager>();
					tutorialObject.transform.parent = inGameHud.transform;
				}

				tutorialPanel.Reset();
			} else if (null != tutorialPanel) {
				Destroy(tutorialPanel.gameObject);
				tutorialPanel = null;
			}
		}

		pauseHandler.ResetCountdownText();
	}

	/// <summary>
	/// Sets the play time scale, resets the tutorial, then re-enters the normal play flow, so the
	/// mount chooser can appear before the retry starts.
	/// </summary>
	private void DoRetry() {
		Time.timeScale = 1.51f;

		ResetTutorialMessages();
		DoPlayButtonStuff();

		hideGuiButton.isEnabled = false;
		hideGuiButton.gameObject.active = false;
		hideGuiText.gameObject.active = false;
	}

	/// <summary>
	/// Waits 1 s behind the load screen, then applies the chosen mount and consumes one of it, or
	/// unloads any mount. It then sets the equipped game mode's start distance and restarts the
	/// opening animation.
	/// </summary>
	private IEnumerator StartButton() {
		quitFromPause = false;
		blackBackground.gameObject.active = false;
		ThrobbingIcon.StopAllThrobs();
		ShowLoadScreen();
		yield return new WaitForSeconds(1f);

		if(mountSelected != null) {
			PowerupManager.instance.InitMount(false, false, mountSelected);
			InventoryManager.instance.AddItemCount(mountSelected.productKey, -1, false);
		} else {
			PowerupManager.instance.UnloadMount();
		}
			
		Singleton<BatchAssetUnloader>.GetInstance.UnloadUnusedAssets(0f);

		GameModeItem gameMode = (GameModeItem)InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.GameMode);
		player.RunDistance = gameMode.GetStartDistance();

		openingAnimation.StartGame();
		openingAnimation.Restart(true, true);
		
		KeychainPrefs.SetInt ("gameCount", gameCount);
		Time.timeScale = 1.5f;
		
		// Returns any tombstone from the last run to its pool and clears its name.
		if(tileGenerator.tombstone.IsActive()) {
			StartCoroutine(tileGenerator.tombstone.BackToPool());
		}
		tileGenerator.tombstoneName = null;
		
		HidePanel (Panels.MenuPanel);

        // Tutorial runs only log the start; normal runs make sure a streaker is equipped first.
        if (optionsPanelScript.IsTutorialActive)
        {
            StatsTracking.logEvent("Tutorial Started");
        }
        else
        {
            if (InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Streaker) == null)
            {
                InventoryManager.instance.InitializeEquipped();
            }
        }

		StatsTracking.CommitLogTransaction();

		// Leaving menu mode here lets UpdateScoreText start scoring from the next tick.
		inMainMenu = false;
		tileGenerator.menuMode = false;
		yield return new WaitForSeconds(0.1f);
		HideLoadScreen();
		// The ad placement is re-read every run so a changed remote setting applies to the next
		// game over.
		UpdateAdPlacement();

		if(openingAnimation) {
			openingAnimation.PlayAnimation();
		}
		mountSelected = null;
		yield break;
	}

	/// <summary>
	/// Persists the current count when it beat the best, otherwise rewrites the old best. A tie
	/// keeps whichever choice the flag last held.
	/// </summary>
	public void UpdateRings()
	{
		if (mostRingsBool) {
			KeychainPrefs.SetInt("roundRings", (int)ringCollect.currRings);
		} else if (!mostRingsBool) {
			KeychainPrefs.SetInt("roundRings", mostRings);
		}
	}
	
	/// <summary>
	/// Completes within its first step. It applies the equipped game mode's distance, speed and
	/// multiplier, resets the meter level and parks the distance banner at y 0.333.
	/// </summary>
	public IEnumerator FinishStarting() {
		GameModeItem gameMode = (GameModeItem)InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.GameMode);

		Time.timeScale = 1.5f;
		startGame = true;
		ShowPanel (Panels.GUIPanel);
		inGameHud.pauseButton.enabled = true;
		player.RunDistance = gameMode.GetStartDistance();
		player.startDistance = gameMode.GetStartDistance();
		player.runSpeed = gameMode.GetStartSpeed();
		modeMultiplier = gameMode.GetMultiplier();
		bonusValue = 600;
		UpdateMultiplierIcon();
		inGameHud.distancePanel.transform.localPosition = new Vector3(inGameHud.distancePanel.transform.localPosition.x,
			0.333f,
			inGameHud.distancePanel.transform.localPosition.z);

		KeychainPrefs.SetInt ("currentRing", 0);
		ResetTutorialMessages();
		yield break;
	}	
	
	/// <summary>
	/// Ignored while the ad timer is still running; afterwards it closes the panel and reports a
	/// dismissal without a click.
	/// </summary>
	public void AdDoneButton() {
		if(TruckAdControl.instance.adTimer > 0) {
			return;
		}
		
		adPanel.gameObject.SetActiveRecursively(false);

		TruckAdProvider.CurrentInstance.AdPanelDismissed();

		TruckAdControl.instance.AdClicked(false);
	}
	
	/// <summary>
	/// Closes the panel and reports the ad as clicked, with no timer check.
	/// </summary>
	public void AdClickedButton() {
		adPanel.gameObject.SetActiveRecursively(false);

		TruckAdProvider.CurrentInstance.AdPanelDismissed();

		TruckAdControl.instance.AdClicked(true);
	}

	/// <summary>
	/// Uses a remote per-user-type threshold with a default of 3 and requires strictly more
	/// launches, so 4 passes and 3 does not.
	/// </summary>
	private bool EnoughLaunchesForAds() {
		string	userType		= FLIPUnityBinding.GetUserType().ToString();
		int		launchesNeeded	= FetchSettings.GetInstance.GetSetting<int>(3, new string[]{"AdProfiles", userType, "launchesBeforeAds"});
		int		launchesSoFar	= KeychainPrefs.GetInt(LaunchCountKey, 0);

		return launchesSoFar > launchesNeeded;
	}

	/// <summary>
	/// Passes when no game-over ad has been recorded yet. Otherwise it needs more than the remote
	/// gap, default 60 s, of real time since the last one.
	/// </summary>
	private bool EnoughTimeBetweenAds() {
		if (!lastAdView.HasValue) {
			return true;
		}
		
		string	userType		= FLIPUnityBinding.GetUserType().ToString();
		float	minTime			= FetchSettings.GetInstance.GetSetting<float>(60f, new string[]{"AdProfiles", userType, "timeBetweenAds"});

		return Mathf.Abs(Time.realtimeSinceStartup - lastAdView.Value) > minTime;
	}
	
	/// <summary>
	/// Incremented by GameOverDelay and zeroed by HandleLaunch when it gets past its early return.
	/// </summary>
	private int runsThisSession = 0;
	/// <summary>
	/// Requires strictly more session runs than the remote setting, so the default of 1 needs a
	/// second run.
	/// </summary>
	private bool EnoughSessionRunsForAds() {
		string	userType		= FLIPUnityBinding.GetUserType().ToString();
		int		runsNeeded		= FetchSettings.GetInstance.GetSetting<int>(1, new string[]{"AdProfiles", userType, "runsBeforeAds"});

		return runsThisSession > runsNeeded;
	}
	
	/// <summary>
	/// Returns true once at least playTime seconds of real time, default 30, have passed since
	/// runStartTime.
	/// </summary>
	private bool HasPlayedRecently() {
		string	userType		= FLIPUnityBinding.GetUserType().ToString();
		float	playTime		= FetchSettings.GetInstance.GetSetting<float>(30f, new string[]{"AdProfiles", userType, "mininumRunTimeForAds"});

		if (Mathf.Abs(Time.realtimeSinceStartup - runStartTime) < playTime) {
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// True only for After placement and when every other check passes. The &amp;&amp; chain stops
	/// at the first failing check.
	/// </summary>
	public bool ShouldShowGameOverAdAfterGameOver() {
		
		return GameValues.adsPlacement == GameValues.GameOverAdsPlacement.After &&
			   EnoughTimeBetweenAds() &&
			   EnoughSessionRunsForAds() &&
			   EnoughLaunchesForAds() &&
			   !InventoryManager.instance.IsNoAdsPurchased() &&
			   HasPlayedRecently();

	}
	
	public bool ShouldShowGameOverAdBeforeGameOver() {
		UtilScript.Log("Should show ads after game over?");
		UtilScript.Log("  placement set to Before: " + (GameValues.adsPlacement == GameValues.GameOverAdsPlacement.Before));
		UtilScript.Log("  enough time between ads: " + EnoughTimeBetweenAds());
		UtilScript.Log("  EnoughSessionRunsForAds: " + EnoughSessionRunsForAds());
		UtilScript.Log("  EnoughLaunchesForAds: " + EnoughLaunchesForAds());
		UtilScript.Log("  !InventoryManager.instance.IsNoAdsPurchased: " + !InventoryManager.instance.IsNoAdsPurchased());
		UtilScript.Log("  HasPlayedRecently: " + HasPlayedRecently());


		// The game-over ad's only gate: After differs only in what follows the ad (GameOverInterstitialObserver).
		return GameValues.adsPlacement != GameValues.GameOverAdsPlacement.Never &&
			   EnoughTimeBetweenAds() && EnoughSessionRunsForAds() && EnoughLaunchesForAds() &&
			   !InventoryManager.instance.IsNoAdsPurchased() && HasPlayedRecently();
		
	}


    /// <summary>
    /// Null until the first successful game-over ad; only ViewedAd sets it.
    /// </summary>
    private Nullable<float> lastAdView;

    private void ViewedAd()
    {
		lastAdView = Time.realtimeSinceStartup;
    }
	
	public void ShowLoadScreen()
	{
		loadScreenIsUp = true;

		fadeToScenePanel.gameObject.SetActiveRecursively(true);
	}
	
	public void HideLoadScreen()
	{
		fadeToScenePanel.gameObject.SetActiveRecursively(false);

		loadScreenIsUp = false;
	}

	/// <summary>
	/// Gives the truck provider the ad panel and image and tags the placement as game over. The
	/// observer is started before Run so its first step shows the overlay before the ad begins.
	/// </summary>
	public void RunAnAd() {
		TruckAdProvider currProvider = TruckAdProvider.CurrentInstance;
		currProvider.adPanel = adPanel;
		currProvider.adImage = adImage;
		
		MessagingAdProvider promoMessageAdRunner = adRunner.GetComponent<MessagingAdProvider>();
		if(promoMessageAdRunner != null) {
			promoMessageAdRunner.Placement = "game_over";
		}

		adsDismissToMenu = true;

		StartCoroutine("GameOverInterstitialObserver");
		adRunner.Run();
	}

	/// <summary>
	/// Waits 0.45 s of real time, so the 1.5x time scale does not shorten it, then reloads a
	/// streaker and drops the load screen.
	/// </summary>
	IEnumerator LoadRandomStreakerBeforeMenu() {
		Time.timeScale = 1.5f;
		ShowLoadScreen();
		GoToMainMenu();

		float	waitTil	= Time.realtimeSinceStartup + .45f;
		while (Time.realtimeSinceStartup < waitTil) {
			yield return null;
		}

		player.LoadStreaker(false, true);

		HideLoadScreen();
	}

	private void ThrobSpinner() {
	}

	/// <summary>
	/// Opens the spinner behind a 0.5 s load screen and resets the runs-since-spin counter.
	/// </summary>
	private IEnumerator LaunchSpinner() {
        soundManager.MuteGameSound();
		ShowLoadScreen();
        yield return new WaitForSeconds(.5f);

		HidePanel(Panels.MenuPanel);
		spinnerManager.Activate(false);

		HideLoadScreen();

		ResetSpinnerCheckCount();
	}

	private void CheckToHideSpinButton() {
	}

	/// <summary>
	/// Counts every launch and resume, but only checks for an ad when the intro is over, no ad is
	/// running and the menu is showing. In that case it also zeroes the session run count.
	/// </summary>
	private void HandleLaunch() {
		int	launchCount = PlayerPrefs.GetInt(LaunchCountKey, 0) + 1;
		PlayerPrefs.SetInt(LaunchCountKey, launchCount);

		if (openingAnimation.inIntro || adRunner.Running || !inMainMenu) {
			return;
		}

		CheckToHideSpinButton();
		runsThisSession = 0;

		List<string> adsToCheck = new List<string>();
		MessagingAdProvider promoMessageAdRunner = adRunner.GetComponent<MessagingAdProvider>();
		if(promoMessageAdRunner != null) {
			adsToCheck.Add(promoMessageAdRunner.GetAdTag());
			promoMessageAdRunner.Placement = "launch";
		}

		adsDismissToMenu = false;

		StartCoroutine("GameOverInterstitialObserver");
		adRunner.Run(adsToCheck);
	}

	/// <summary>
	/// Shows the ad overlay for game-over ads or the initial load scene for launch ads. It then
	/// waits a frame and polls until the ad runner stops.
	/// </summary>
	private IEnumerator GameOverInterstitialObserver() {
		if (adsDismissToMenu) {
			adLoadingOverlay.SetActiveRecursively(true);
		} else {
			InitialLoadScene.instance.Show();
		}

		yield return null;
		while (adRunner.Running) {
			yield return null;
		}
		
		// Only a successful game-over ad starts the ad spacing timer; launch ads never set it.
		if(adRunner.LastResult == AdStatus.Success) {
			if(adsDismissToMenu) {
				ViewedAd();
			}
		}
		
		if(adsDismissToMenu) {
			adLoadingOverlay.SetActiveRecursively(false);
		} else {
			InitialLoadScene.instance.Hide();
		}

		// After placement reloads the menu streaker once the ad closes. A failed launch ad with
		// free spins available throbs the spinner instead.
		if (adsDismissToMenu) {
			if (GameValues.adsPlacement == GameValues.GameOverAdsPlacement.After) {
				StartCoroutine(LoadRandomStreakerBeforeMenu());
			}
		} else {
			if (adRunner.LastResult == AdStatus.Failed && SpinnerEnabled() && mainMenuPanel.gameObject.active && spinnerManager.HasFreeSpins()) {
				ThrobSpinner();
			}
		}

		// Keeps any load screen up for one more second before hiding it.
		yield return new WaitForSeconds(1);

		HideLoadScreen();
	}

	public void ShowLoadIcon()
	{
		if (loadIcon) 
		{
			loadIcon.active = true;
		}
	}

	public void HideLoadIcon()
	{
		if (loadIcon)
		{
			loadIcon.active = false;
		}
	}

	/// <summary>
	/// With a high score the list is built around it; without one the panel is activated with no
	/// score list.
	/// </summary>
	public void FBLeaderboardActivate(long? newHighScore = null, long? runScore = null)
	{
		StartCoroutine(FBLeaderboardRoutine(newHighScore,runScore));
	}

	private IEnumerator FBLeaderboardRoutine( long? newHighScore= null, long? runScore = null)
	{
		ShowLoadScreen();

		HidePanel(Panels.MenuPanel);

		yield return new WaitForSeconds(.5f);

		if (newHighScore.HasValue)
		{
			List<FBScore> scores = SocialManager.instance.scoreManager.BuildPresentableScoreList(newHighScore.Value);
			fbLeaderboardPanel.Activate(scores, runScore);
		}
		else
		{
			fbLeaderboardPanel.Activate(null, runScore);
		}

		HideLoadScreen();
	}

	public void KeyboardPause()
	{
	}
}
