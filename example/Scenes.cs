// The host's part of the game's scenes: scenes are engine assets and are not written, so each
// builder makes the GameObjects of a scene with the game's own components and wires only the
// fields that the start and the tests touch. Shared by the start (Program) and the tests.
// The Game scene's core is built here; each area adds its part in its own file (Scenes.<Area>.cs)
// through the partial hooks, called while the scene's root is still inactive.
using UnityEngine;

public static partial class Scenes
{
	public const string Boot = "InitialLoad";
	public const string Game = "Game";

	// What BuildGame made, for the area hooks and the tests.
	public static GameObject Root;
	public static GameHud Hud;
	public static GameObject Menu;
	public static GameOverScript GameOver;
	public static PlayerController Player;
	public static TileGenerator Tiles;
	public static CameraArm CameraArm;
	public static Camera GameCamera;
	public static OpeningAnimation Opening;
	public static GameOverAdRunner AdRunner;
	public static AchievementsManager Achievements;
	public static CollectionManager Collection;

	public static void Register()
	{
		EngineHost.RegisterScene(Boot, BuildBoot);
		EngineHost.RegisterScene(Game, BuildGame);
	}

	// The boot scene: the loading screen camera with its label and background renderer.
	static void BuildBoot()
	{
		GameObject screen = new GameObject("LoadingScreen");
		screen.tag = "MainCamera";
		screen.AddComponent<Camera>();
		GameObject label = Child(screen, "LoadingText");
		GameObject background = Child(screen, "LoadingImage");
		background.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture"));
		InitialLoadScene load = screen.AddComponent<InitialLoadScene>();
		load.loadingText = label.AddComponent<UILabel>();
		load.loadImageRenderer = background.renderer;
	}

	static partial void BuildRun();
	static partial void BuildStore();
	static partial void BuildSpinner();
	static partial void BuildProgress();
	static partial void BuildServices();
	static partial void BuildMenus();
	static partial void BuildTutorial();
	static partial void BuildEnds();
	static partial void BuildPickups();

	// The game scene: its core under an inactive root, then each area's part, then the root wakes.
	static void BuildGame()
	{
		Root = new GameObject("Game");
		Root.SetActive(false);
		BuildManagers();
		BuildHud();
		BuildRun();
		BuildStore();
		BuildSpinner();
		BuildProgress();
		BuildServices();
		BuildMenus();
		BuildTutorial();
		BuildEnds();
		BuildPickups();
		// The options panel is made first and wakes last and active, as in the scene: its Start sets the
		// tutorial flag (OptionsPanelScript.SetTutorialFlags) before GameHud.Start reads it and hides the panel.
		Hud.optionsPanel.transform.parent = null;
		Hud.optionsPanel.transform.parent = Root.transform;
		Hud.optionsPanel.gameObject.SetActive(true);
		GameOver.adPanel = Hud.adPanel != null ? Hud.adPanel : Panel(Root, "AdPanel");
		Root.SetActive(true);
	}

	// The managers and singletons the start reaches, each on its own object.
	static void BuildManagers()
	{
		Add<FetchSettings>(Root, "FetchSettings");
		Add<FetchPrices>(Root, "FetchPrices");
		Add<FetchTileWeights>(Root, "FetchTileWeights");
		Add<FetchLocalizations>(Root, "FetchLocalizations");
		Add<FetchPrizes>(Root, "FetchPrizes");
		Add<StatsTracking>(Root, "StatsTracking");
		Add<TruckAdControl>(Root, "TruckAdControl");
		AdRunner = Add<GameOverAdRunner>(Root, "GameOverAds");
		Add<BatchAssetUnloader>(Root, "BatchAssetUnloader");
		SoundManager sound = Add<SoundManager>(Root, "SoundManager");
		sound.gameVolume = sound.musicSoundVolume = sound.guiVolume = sound.voVolume = sound.environmentVolume = 1f;
		Add<PowerupManager>(Root, "PowerupManager");
		Add<PauseHandler>(Root, "PauseHandler");
		Add<InputHandler>(Root, "InputHandler");
		Add<TileWeightManager>(Root, "TileWeightManager");
		Add<TilePool>(Root, "TilePool");
		Tiles = Add<TileGenerator>(Root, "TileGenerator");
		CameraArm = Add<CameraArm>(Root, "CameraArm");
		GameCamera = Add<Camera>(CameraArm.gameObject, "GameCamera");
		Player = Add<PlayerController>(Root, "Player");
		Player.gameObject.AddComponent<RingCollect>();
		Player.gameObject.AddComponent<BoxCollider>();
		Opening = Add<OpeningAnimation>(Root, "OpeningAnimation");
		Opening.cameraArm = CameraArm;
	}

	// The HUD: GameHud on the GUI camera with the panels and buttons it shows and wires.
	static void BuildHud()
	{
		UIPanel options = Panel(Root, "OptionsPanel");
		GameObject gui = Child(Root, "GUI");
		gui.AddComponent<Camera>();
		Hud = gui.AddComponent<GameHud>();
		Hud.GameCamera = GameCamera;
		Hud.openingAnimation = Opening;
		Hud.adRunner = AdRunner;
		Opening.gameHud = Hud;
		Hud.adLoadingOverlay = Child(gui, "AdLoadingOverlay");
		Hud.blackBackground = Child(gui, "BlackBackground").AddComponent<UISprite>();
		Hud.fadeToScenePanel = Panel(gui, "FadeToScenePanel");
		Hud.subtitleText = Label(gui, "SubtitleText");

		UIPanel menu = Panel(gui, "MainMenuPanel");
		Menu = menu.gameObject;
		Hud.mainMenuPanel = menu;
		Hud.mainMenuPlayButton = Button(Menu, "PlayButton").GetComponent<UIButton>();
		Hud.mainMenuPlayButtonTV = Button(Menu, "PlayButtonTV");
		Hud.mainMenuStatsButton = Button(Menu, "StatsButton").GetComponent<UIButton>();
		Hud.mainMenuOptionsButton = Button(Menu, "OptionsButton").GetComponent<UIButton>();
		Hud.mainMenuStoreButton = Button(Menu, "StoreButton").GetComponent<UIButton>();
		Hud.storeBadge = Badge(Hud.mainMenuStoreButton.gameObject, "StoreBadge");
		Hud.mainMenuSpinnerButton = Button(Menu, "SpinnerButton").GetComponent<UIButton>();
		Hud.collectionButton = Button(Menu, "CollectionButton").GetComponent<UIButton>();
		Hud.achievementsButton = Button(Menu, "AchievementsButton").GetComponent<UIButton>();
		Label(Menu, "VersionText").gameObject.AddComponent<VersionNo>();
		Hud.menuBringIn = (AudioClip)Resources.Load("Sounds/Music/MenuIntro", typeof(AudioClip));
		Hud.menuLoop = (AudioClip)Resources.Load("Sounds/Music/MenuLoop", typeof(AudioClip));
		Hud.musicIntro = (AudioClip)Resources.Load("Sounds/Music/GameIntro", typeof(AudioClip));
		Hud.musicLoop = (AudioClip)Resources.Load("Sounds/Music/GameLoop", typeof(AudioClip));
		BuildLastRun();

		Hud.pausePanel = Panel(gui, "PausePanel");
		Hud.pauseMainMenuButton = Button(Hud.pausePanel.gameObject, "PauseMainMenuButton").GetComponent<UIButton>();
		Hud.pauseResumeButton = Button(Hud.pausePanel.gameObject, "ResumeButton").GetComponent<UIButton>();
		Hud.pauseRetryButton = Button(Hud.pausePanel.gameObject, "RetryButton").GetComponent<UIButton>();
		Hud.hideGuiButton = Button(gui, "HideGuiButton").GetComponent<UIButton>();
		Hud.hideGuiText = Label(gui, "HideGuiText");
		Hud.statsPanel = Panel(gui, "StatsPanel");
		Hud.statsMainMenuButton = Button(Hud.statsPanel.gameObject, "StatsBackButton").GetComponent<UIButton>();
		Hud.optionsPanel = options;
		Hud.optionsMainMenuButton = Button(Hud.optionsPanel.gameObject, "OptionsBackButton").GetComponent<UIButton>();
		Hud.resurrectPanel = Panel(gui, "ResurrectPanel");
		Hud.chooseMountPanel = Panel(gui, "ChooseMountPanel");
		Hud.dialog = Dialog(gui);

		Achievements = Child(gui, "Achievements").AddComponent<AchievementsManager>();
		Achievements.panelParent = Child(Achievements.gameObject, "AchievementsPanel");
		Collection = Child(gui, "Collection").AddComponent<CollectionManager>();
		Collection.panelParent = Child(Collection.gameObject, "CollectionPanel");

		GameObject loading = Child(gui, "LoadingScene");
		loading.AddComponent<LoadingScene>().gameHud = Hud;
	}

	// The last run's results shown on the menu (GameOverScript), with the balances and upsell buttons.
	static void BuildLastRun()
	{
		GameObject panel = Child(Menu, "LastRun");
		GameOverScript g = GameOver = panel.AddComponent<GameOverScript>();
		Menu.AddComponent<MainMenuScript>().gameOverPanel = g;
		Hud.gameOverScript = g;
		g.storeBadge = Hud.storeBadge; // the last run's results share the menu's store button
		g.scoreText = Label(panel, "Score");
		g.distanceText = Label(panel, "Distance");
		g.ringText = Label(panel, "Gems");
		g.bonusRingText = Label(panel, "BonusGems");
		g.bucksText = Label(panel, "Bucks");
		g.multiplierText = Label(panel, "Multiplier");
		g.avgFpsText = Label(panel, "AverageFps");
		g.scoreTitleText = Label(panel, "ScoreTitle");
		g.scoreTitleText.gameObject.AddComponent<UIWidgetHelper>();
		g.newHSText = Label(panel, "NewHighScore");
		g.newHSText.gameObject.AddComponent<UIWidgetHelper>();
		g.moreGemsButton = Button(panel, "MoreGemsButton").GetComponent<UIButton>();
		g.moreGemsButtonText = Label(g.moreGemsButton.gameObject, "GemsBalance");
		g.moreBucksButton = Button(panel, "MoreBucksButton").GetComponent<UIButton>();
		g.moreBucksButtonText = Label(g.moreBucksButton.gameObject, "BucksBalance");
		g.noAdsButtonGroup = Button(panel, "NoAdsButton").GetComponent<UIButton>();
		g.noAdsButtonGroup.gameObject.AddComponent<UIWidgetHelper>();
		g.buySomethingButtonGroup = Button(panel, "BuySomethingButton").GetComponent<UIButton>();
		g.buySomethingButtonGroup.gameObject.AddComponent<UIWidgetHelper>();
		g.buySomethingProdImg = Child(g.buySomethingButtonGroup.gameObject, "ProductImage").AddComponent<UISprite>();
		g.buySomethingText = Label(g.buySomethingButtonGroup.gameObject, "ProductName");
		g.buySomethingPriceText = Label(g.buySomethingButtonGroup.gameObject, "ProductPrice");
		g.nowUnlockedHeaderText = Label(g.buySomethingButtonGroup.gameObject, "NowUnlocked");
		g.buySomethingHeaderText = Label(g.buySomethingButtonGroup.gameObject, "ProductHeader");
	}

	internal static T Add<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name).AddComponent<T>();
	}

	internal static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	internal static UILabel Label(GameObject parent, string name)
	{
		return Child(parent, name).AddComponent<UILabel>();
	}

	internal static UIPanel Panel(GameObject parent, string name)
	{
		return Child(parent, name).AddComponent<UIPanel>();
	}

	// A number badge as the mount button prefab has it: a background and a count, shown while the count is above 0.
	internal static BadgeScript Badge(GameObject parent, string name)
	{
		BadgeScript badge = Add<BadgeScript>(parent, name);
		badge.numberLabel = Label(badge.gameObject, "Count");
		badge.badgeComponents = new GameObject[] { Child(badge.gameObject, "Background"), badge.numberLabel.gameObject };
		return badge;
	}

	// A button as NGUI has it: a collider to be hit and a UIButton.
	internal static GameObject Button(GameObject parent, string name)
	{
		GameObject button = Child(parent, name);
		button.AddComponent<BoxCollider>();
		button.AddComponent<UIButton>();
		return button;
	}
}
