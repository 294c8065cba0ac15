// The Game scene's ends of a run: the pause panel's run figures and the resume countdown, the resurrect
// offer, and what the last run's results on the menu still need (the store they open, the coin ringer).
// The core makes the pause and resurrect panels, the pause buttons and the results' labels; GameHud adds
// the pause buttons' UIButtonMessages, ResurrectScript and GameOverScript add their own. The panels wait
// inactive, so their scripts wake when first shown, after the managers they read.
using UnityEngine;

public static partial class Scenes
{
	static partial void BuildEnds()
	{
		GameObject pause = Hud.pausePanel.gameObject;
		PausePanelScript figures = pause.AddComponent<PausePanelScript>();
		figures.gameHud = Hud;
		figures.player = Player;
		figures.scoreText = Label(pause, "PauseScore");
		figures.distanceText = Label(pause, "PauseDistance");
		figures.multiplierText = Label(pause, "PauseMultiplier");
		figures.ringText = Label(pause, "PauseGems");
		pause.SetActive(false);
		Hud.countdownText3 = Countdown("3");
		Hud.countdownText2 = Countdown("2");
		Hud.countdownText1 = Countdown("1");

		GameObject offer = Hud.resurrectPanel.gameObject;
		ResurrectScript resurrect = offer.AddComponent<ResurrectScript>();
		resurrect.gameHud = Hud;
		resurrect.myStateInteractivePanel = Hud.resurrectPanel;
		resurrect.inAppStore = InAppStore;
		resurrect.scoreText = Label(offer, "ResurrectScore");
		resurrect.resurrectText = Label(offer, "ResurrectText");
		resurrect.resurrectButton = Button(offer, "ResurrectButton").GetComponent<UIButton>();
		resurrect.noThanksButton = Button(offer, "NoThanksButton").GetComponent<UIButton>();
		resurrect.moreGemsButton = Button(offer, "ResurrectMoreBucksButton").GetComponent<UIButton>();
		resurrect.moreGemsText = Label(resurrect.moreGemsButton.gameObject, "ResurrectBucksBalance");
		offer.SetActive(false);

		GameOver.storePopupManager = Store;
		GameOver.ringer = GameOver.gameObject.AddComponent<ConsumableRinger>();
		GameOver.ringer.coinsText = GameOver.moreGemsButtonText;
	}

	// A number of the resume countdown on the HUD, hidden until PauseHandler shows it.
	static GameObject Countdown(string number)
	{
		UILabel label = Label(Hud.gameObject, "Countdown" + number);
		label.text = number;
		label.gameObject.SetActive(false);
		return label.gameObject;
	}
}
