// The tutorial's part of the Game scene: the "try again" label GameHud flashes after a failed step.
// The tutorial's own panel (arrows, phone, message) is the Tiles/TutorialManager prefab GameHud loads.
// The runner's water effect has its splash as a first child, which a fall into a trench or pit delays.
using UnityEngine;

public static partial class Scenes
{
	static partial void BuildTutorial()
	{
		Hud.tutorialText = Label(Hud.gameObject, "TryAgainText");
		Hud.tutorialText.text = "Try Again!";
		Hud.tutorialText.gameObject.SetActive(false);
		if (Player.waterParticle.transform.childCount == 0)
			Add<ParticleSystem>(Player.waterParticle.gameObject, "Splash");
	}
}
