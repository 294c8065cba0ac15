// The Game scene's menu part: what the options panel (music and sound sliders, subtitles, tutorial and
// notifications checkboxes, Facebook logout) and the stats panel (saved totals; more-gems, Facebook
// leaderboard, Game Center and GameCircle buttons) hold, the menu's reset
// button, and the yes/no/ok dialog that the core places as GameHud's. The core makes both panels with
// their back buttons and the menu's options and stats buttons (and wakes the options panel last).
using UnityEngine;

public static partial class Scenes
{
	static partial void BuildMenus()
	{
		Hud.resetButton = Button(Menu, "ResetButton").GetComponent<UIButton>();

		GameObject panel = Hud.optionsPanel.gameObject;
		OptionsPanelScript options = Hud.optionsPanelScript = panel.AddComponent<OptionsPanelScript>();
		options.musicSlider = Child(panel, "MusicSlider").AddComponent<UISlider>();
		options.soundSlider = Child(panel, "SoundSlider").AddComponent<UISlider>();
		options.captionToggleButton = Checkbox(panel, "SubtitlesCheckbox");
		options.tutorialToggleButton = Checkbox(panel, "TutorialCheckbox");
		options.notificationsButton = Checkbox(panel, "NotificationsCheckbox");
		options.fbButton = Button(panel, "FbLogoutButton").GetComponent<UIButton>();
		options.fbText = Label(options.fbButton.gameObject, "FbLogoutLabel");
		options.dialog = Hud.dialog;
		panel.SetActive(false); // not woken while the core moves it last (BuildGame), which activates it again

		panel = Hud.statsPanel.gameObject;
		StatsScript stats = panel.AddComponent<StatsScript>();
		stats.statsPanel = Hud.statsPanel;
		stats.hiScoreText = Label(panel, "BestScore");
		stats.bestDistText = Label(panel, "BestDistance");
		stats.totalGamesCount = Label(panel, "GamesPlayed");
		stats.totalDistanceText = Label(panel, "TotalDistance");
		stats.totalCoinsText = Label(panel, "TotalCollected");
		stats.earnedRingsText = Label(panel, "MostCollected");
		stats.multiplierText = Label(panel, "StatsMultiplier");
		// StatsScript.Start adds the UIButtonMessages of the more-gems, Facebook and GameCircle buttons itself;
		// the Game Center button, which it hides, has its own to GC as in the scene.
		stats.moreGemsButton = Button(panel, "StatsMoreGemsButton").GetComponent<UIButton>();
		stats.inAppStore = InAppStore;
		stats.fbLeaderboardButton = Button(panel, "StatsFbLeaderboardButton").GetComponent<UIButton>();
		stats.gcButton = Message(Button(panel, "StatsGameCenterButton"), panel, "GC").GetComponent<UIButton>();
		stats.agcButton = Button(panel, "StatsGameCircleButton").GetComponent<UIButton>();
	}

	static UICheckbox Checkbox(GameObject parent, string name)
	{
		GameObject box = Child(parent, name);
		box.AddComponent<BoxCollider>();
		return box.AddComponent<UICheckbox>();
	}

	// GenericDialog adds the UIButtonMessages of its buttons itself; ShowYesNo's callers give no button texts.
	internal static GenericDialog Dialog(GameObject parent)
	{
		GameObject panel = Panel(parent, "Dialog").gameObject;
		GenericDialog dialog = panel.AddComponent<GenericDialog>();
		dialog.titleText = Label(panel, "DialogTitle");
		dialog.bodyText = Label(panel, "DialogBody");
		dialog.yesButton = Button(panel, "DialogYesButton").GetComponent<UIButton>();
		dialog.noButton = Button(panel, "DialogNoButton").GetComponent<UIButton>();
		dialog.noLabel = Label(dialog.noButton.gameObject, "DialogNoLabel");
		dialog.okButton = Button(panel, "DialogOkButton").GetComponent<UIButton>();
		dialog.yesLabel = Label(dialog.okButton.gameObject, "DialogOkLabel"); // ShowOk's button text
		return dialog;
	}
}
