using UnityEngine;

////////////////////////////////////////////////////////////////////////////////////////
// Starter bundle button for customer's first experience when downloading the app.
// This is specific for main menu screenas
////////////////////////////////////////////////////////////////////////////////////////

public class StarterBundleButton : MonoBehaviour {

	/// <summary>
	/// Store popup opened on click; must be assigned in the scene or the click throws.
	/// </summary>
	public StorePopupManager inAppStore;
	
	void Awake () {
		// The click handler is wired at runtime, so the button needs no message component set up
		// in the editor.
		UIButtonMessage tempButton = gameObject.AddComponent<UIButtonMessage>();
		tempButton.target = gameObject;
		tempButton.functionName = "InputOnClick";
		tempButton.trigger = UIButtonMessage.Trigger.OnClick;	
	}
	
	void OnEnable () {
		// Runs on every enable, so the button hides itself once the bundle should no longer be
		// shown.
		if (!StarterBundleTimeTracker.ShouldDisplay())
		{
			gameObject.SetActiveRecursively( false );
		}
	}
	
	void InputOnClick()
	{
		inAppStore.ActivateWithSubCategory("Store More Bucks", new string[]{"Bucks", "No Ads", "Special Offers", "Starter Bundles"}, 1.5f, false);
	}
	
}
