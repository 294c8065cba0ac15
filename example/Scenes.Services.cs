// The Game scene's services part: FLIP (its handler and the message actions), the game-over ad
// providers on the core's ad runner with the truck ad panel, and the offerwall (manager with its
// providers, the game-over screen's earn-bucks button and the dialog it opens). The fetch services, analytics and the truck ad control are core.
using UnityEngine;

public static partial class Scenes
{
	static partial void BuildServices()
	{
		GameObject services = Child(Root, "Services");
		Child(services, "FLIPHandler").AddComponent<FLIPHandler>();
		Child(services, "FLIPAppActionHandler").AddComponent<FLIPAppActionHandler>();
		GameObject offers = Child(services, "OfferwallManager");
		offers.AddComponent<OfferwallManager>();
		Child(offers, "MultiWallAndroid").AddComponent<MultiWallAndroid>();
		Child(offers, "AdColony").AddComponent<AdColonyIOS>();

		if (AdRunner == null || Hud == null) return;
		AdRunner.gameObject.AddComponent<TapjoyAndroidAdProvider>();
		AdRunner.gameObject.AddComponent<TruckAdProvider>();
		AdRunner.gameObject.AddComponent<MessagingAdProvider>();
		if (Hud.adPanel == null)
		{
			Hud.adPanel = Panel(Root, "AdPanel");
			Hud.adImage = Child(Hud.adPanel.gameObject, "AdImage").AddComponent<MeshRenderer>();
			Hud.adImage.material = new Material(Shader.Find("Unlit/Texture"));
			Message(Button(Hud.adPanel.gameObject, "AdDoneButton"), Hud.gameObject, "AdDoneButton");
			Message(Button(Hud.adPanel.gameObject, "AdClickedButton"), Hud.gameObject, "AdClickedButton");
			Hud.adPanel.gameObject.SetActive(false);
		}

		OfferwallDialog dialog = Panel(Root, "OfferwallDialog").gameObject.AddComponent<OfferwallDialog>();
		dialog.cancelButton = Message(Button(dialog.gameObject, "OfferwallCancelButton"), dialog.gameObject, "CancelButtonOnClick");
		dialog.offersButton = Message(Button(dialog.gameObject, "OfferwallOffersButton"), dialog.gameObject, "OfferwallButtonOnClick");
		dialog.videosButton = Message(Button(dialog.gameObject, "OfferwallVideosButton"), dialog.gameObject, "VideoButtonOnClick");
		dialog.gameObject.SetActive(false);
		Hud.offerwallDialog = dialog;
		GameObject earn = Button(GameOver != null ? GameOver.gameObject : Root, "EarnBucksButton");
		earn.AddComponent<OfferwallButton>();
		if (GameOver != null && GameOver.earnBucksButton == null) GameOver.earnBucksButton = earn.GetComponent<UIButton>();
	}

	static GameObject Message(GameObject button, GameObject target, string function)
	{
		UIButtonMessage message = button.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = function;
		return button;
	}
}
