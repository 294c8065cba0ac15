// The Game scene's spinner part: the spin-to-win panel (SpinnerManager with its reel set, buttons, labels,
// win dialog and prize table) and the local notifications manager (a root object kept across loads).
// SpinnerManager adds the UIButtonMessages of its own buttons; the menu's spinner button and the leave
// button are GameHud's (spinnerMainMenuButton). The prize table is a panel of its own: opening the spinner
// (NGUITools.SetActive) wakes everything under the spinner panel.
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// The spinner's manager built below, also handed to the HUD as spinnerManager.
	/// </summary>
	public static SpinnerManager Spinner;

	static partial void BuildSpinner()
	{
		// Created with no parent, so it is a root object of its own rather than a child of Root.
		new GameObject("LocalNotifications").AddComponent<LocalNotificationsManager>();

		GameObject panel = Panel(Root, "SpinnerPanel").gameObject;
		SpinnerManager s = Spinner = panel.AddComponent<SpinnerManager>();
		s.leaveButton = Button(panel, "SpinnerLeaveButton").GetComponent<UIButton>();
		s.spinButton = Button(panel, "SpinButton").GetComponent<UIButton>();
		// The buy-spin button is the object named BuySpinButton, held in noSpinButton; its label
		// is a child of it.
		s.noSpinButton = Button(panel, "BuySpinButton").GetComponent<UIButton>();
		s.prizeListingButton = Button(panel, "PrizeListButton").GetComponent<UIButton>();
		s.spinsLeftLabel = Label(panel, "SpinsLeft");
		s.spinLabel = Label(s.spinButton.gameObject, "SpinLabel");
		s.spinLabel.text = "SPIN";
		s.buySpinButtonLabel = Label(s.noSpinButton.gameObject, "BuySpinLabel");
		s.freeSpinCountdownLabel = Label(panel, "FreeSpinCountdown");
		s.spinDisclaimerLabel = Label(panel, "SpinDisclaimer");
		s.spinDisclaimerLabel.text = "Free spins need a network connection";
		s.maxPrizeLabel = Label(panel, "MaxPrize");
		s.WidgetDisabler = Child(panel, "WidgetDisabler");
		s.spinArrows = Child(panel, "SpinArrows");
		s.startSpinSound = (AudioClip)Resources.Load("Sounds/Spinner/spinStart", typeof(AudioClip));
		s.spinLoopSound = (AudioClip)Resources.Load("Sounds/Spinner/spinLoop", typeof(AudioClip));
		// One material is made from the shader. The other three atlases use the Material copy
		// constructor, so each is a separate material with the same shader and settings, and a
		// change to one leaves the others as they were.
		s.spinnerAtlas = new Material(Shader.Find("Unlit/Transparent Colored"));
		s.spinnerBGAtlas = new Material(s.spinnerAtlas);
		s.spinnerTitleAtlas = new Material(s.spinnerAtlas);
		s.winDialogAtlas = new Material(s.spinnerAtlas);
		s.starFlareParticles = Child(panel, "StarFlare").AddComponent<ParticleSystem>();
		s.starBurstParticles = Child(panel, "StarBurst").AddComponent<ParticleSystem>();

		// Balances: the inventory keeps the labels current; the ringer counts a won amount up on them.
		s.buyBucksButton = Button(panel, "SpinnerBucksButton").GetComponent<UIButton>();
		// The Bucks widget's label becomes currencyCountLabel and the Coins widget's label becomes
		// gemsCountLabel; the ringer below is given these same two labels.
		s.currencyCountLabel = Widget(s.buyBucksButton.gameObject, "SpinnerBucks", InventoryManager.ComsumableType.Bucks);
		s.buyCurrencyButton = Button(panel, "SpinnerCoinsButton").GetComponent<UIButton>();
		s.gemsCountLabel = Widget(s.buyCurrencyButton.gameObject, "SpinnerCoins", InventoryManager.ComsumableType.Coins);
		s.ringer = panel.AddComponent<ConsumableRinger>();
		s.ringer.bucksText = s.currencyCountLabel;
		s.ringer.coinsText = s.gemsCountLabel;

		// The reel set's three highlight sprites are children of the Reels object.
		GameObject reels = Child(panel, "Reels");
		s.reelSet = reels.AddComponent<ReelSet>();
		s.reelSet.leftHighlight = Child(reels, "LeftHighlight").AddComponent<UISlicedSprite>();
		s.reelSet.midHighlight = Child(reels, "MidHighlight").AddComponent<UISlicedSprite>();
		s.reelSet.rightHighlight = Child(reels, "RightHighlight").AddComponent<UISlicedSprite>();

		s.spinToWinLights = Lights(panel, "SpinToWinLights");

		// The win dialog is a panel inside the spinner panel, so it is among what opening the
		// spinner wakes.
		s.winDialog = Panel(panel, "WinDialog").gameObject;
		s.prizeDescription = Label(s.winDialog, "PrizeDescription");
		s.winAcceptanceButton = Button(s.winDialog, "WinOkButton").GetComponent<UIButton>();
		Label(s.winAcceptanceButton.gameObject, "WinOkLabel");

		// The prize table sits on Root, outside the spinner panel. Its list object carries the
		// panel, dragging, grid layout and item list, and the list's back button is the table's
		// own back button.
		s.payoutDialog = Panel(Root, "PrizeTable").gameObject;
		s.prizeListingBackButton = Button(s.payoutDialog, "PrizeTableBackButton").GetComponent<UIButton>();
		GameObject list = Child(s.payoutDialog, "PrizeList");
		list.AddComponent<UIPanel>();
		list.AddComponent<UIDraggablePanel>();
		list.AddComponent<UIGridOffset>();
		list.AddComponent<PayoutItemList>().backButton = s.prizeListingBackButton;
		s.payoutDialog.SetActive(false);

		// The HUD's spinner button reference is the leave button built above.
		Hud.spinnerManager = s;
		Hud.spinnerMainMenuButton = s.leaveButton;
	}

	/// <summary>
	/// Adds a counter widget of that consumable type to the button and returns its count label,
	/// which is the value of the assignment.
	/// </summary>
	static UILabel Widget(GameObject button, string name, InventoryManager.ComsumableType type)
	{
		ConsumablesWidgetNGUI widget = button.AddComponent<ConsumablesWidgetNGUI>();
		widget.consumableType = type;
		return widget.countText = Label(button, name);
	}

	/// <summary>
	/// Builds six blinker sprites named Blinker1 to Blinker6 and a title sprite under the lights
	/// object. Loop index i maps to name i + 1, so blinkers[0] is Blinker1 and becomes blinker1.
	/// </summary>
	static SpinToWinLights Lights(GameObject parent, string name)
	{
		SpinToWinLights lights = Child(parent, name).AddComponent<SpinToWinLights>();
		UISprite[] blinkers = new UISprite[6];
		for (int i = 0; i < 6; i++) blinkers[i] = Child(lights.gameObject, "Blinker" + (i + 1)).AddComponent<UISprite>();
		lights.blinker1 = blinkers[0]; lights.blinker2 = blinkers[1]; lights.blinker3 = blinkers[2];
		lights.blinker4 = blinkers[3]; lights.blinker5 = blinkers[4]; lights.blinker6 = blinkers[5];
		lights.text = Child(lights.gameObject, "Title").AddComponent<UISprite>();
		return lights;
	}
}
