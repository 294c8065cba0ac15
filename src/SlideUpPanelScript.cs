/*
 * Runs a panel's open and close sequences behind the game's loading screen, and sends both a UI
 * back button and the hardware back callback to one close path. SetPanelActive saves the current
 * FLIPCallbacks.HwBackButtonPressed handler, installs BackButtonOnClick, enables panelParentRoot
 * and calls the subclass hooks. Deactivate hides the panel and restores the saved handler, so
 * activation has to come first.
 */
using UnityEngine;
using System.Collections;

public class SlideUpPanelScript : MonoBehaviour {
	
	public delegate void OnFinishedLoading();
	public OnFinishedLoading onFinishedLoading = null;

	public delegate void PlayButtonSound();
	public PlayButtonSound playButtonSoundDel = null;
	
	public delegate void BacktoMainMenu();
	public BacktoMainMenu backToMainMenuDel = null;

	public GenericDialog dialog = null;
	public UIButton backButton = null;
	public GameObject panelParentRoot = null;
	
	public float popupLayerDepth = -5.0f;

	public bool cameFromMainMenu = false;
	public bool popupIsActive = false;
	public bool resumeGameSounds = true;
	
	private FLIPCallbacks.HwBackButtonPressedDelegate oldHwBackButtonPressedDelegate;
	
	/// <summary>
	/// Adds a UIButtonMessage at runtime that calls BackButtonOnClick on this object by name when
	/// backButton is clicked, so renaming that method breaks the click.
	/// </summary>
	public virtual void Start () {
		if (backButton) {
			UIButtonMessage message = backButton.gameObject.AddComponent<UIButtonMessage>();
			message.target = this.gameObject;
			message.functionName = "BackButtonOnClick";
			message.trigger = UIButtonMessage.Trigger.OnClick;
		}
	}
	
	public virtual void BackButtonOnClick() {
		StartCoroutine(BackEnum());
	}
	
	/// <summary>
	/// The 0.1 second wait lets the load screen appear before navigation runs. A panel opened from
	/// the main menu then uses backToMainMenuDel, or closes the store when none is set, and every
	/// path ends in Deactivate.
	/// </summary>
	private IEnumerator BackEnum () {
		GameHud.GetInstance.ShowLoadScreen();
		yield return new WaitForSeconds(0.1f);

		if (playButtonSoundDel != null) {
			playButtonSoundDel();
		}
		
		if (cameFromMainMenu) {
			if (backToMainMenuDel != null) {
				backToMainMenuDel();
			} else {
				GameHud.GetInstance.CloseStore(true);
			}
		}
		this.Deactivate();
	}
	
	protected void SetPanelActive (float inactiveXPosition = 2.2f) {
		StartCoroutine(SetActiveRoutine());
	}
	
	/// <summary>
	/// CheckButtonsForAvailability runs before FlagPanelActive, so onFinishedLoading and
	/// PostActivateHook see the updated buttons.
	/// </summary>
	private IEnumerator SetActiveRoutine() {
		// hook the back button
		oldHwBackButtonPressedDelegate = FLIPCallbacks.HwBackButtonPressed;
		FLIPCallbacks.HwBackButtonPressed = BackButtonOnClick;
		
		GameHud.GetInstance.ShowLoadScreen();
		yield return new WaitForSeconds(0.5f);

	    if (panelParentRoot) {
			panelParentRoot.SetActiveRecursively(true);
		}

		this.CheckButtonsForAvailability();
		popupIsActive = true;
		this.FlagPanelActive();
		yield return new WaitForSeconds(0.5f);

		GameHud.GetInstance.HideLoadScreen();
	}
	
	private void FlagPanelActive() { 
		if (onFinishedLoading != null) {
			onFinishedLoading();
		}
		
		this.PostActivateHook();
	}
	
	public void Deactivate () {
		StartCoroutine(DeactivateRoutine());
	}
	
    /// <summary>
    /// FlagPanelInactive runs before the wait, so panelParentRoot is hidden and popupIsActive is
    /// false as soon as closing starts.
    /// </summary>
    private IEnumerator DeactivateRoutine() {
        this.FlagPanelInactive();

		// unhook the back button
		FLIPCallbacks.HwBackButtonPressed = oldHwBackButtonPressedDelegate;
		
		cameFromMainMenu = false;
		this.CleanupOnClose();
		GameHud.GetInstance.ShowLoadScreen();
		yield return new WaitForSeconds(0.5f);

		// Disables this object and its children, then turns only this object back on, leaving its
		// children inactive.
		gameObject.SetActiveRecursively(false);
		gameObject.active = true;

		if (this.resumeGameSounds) {
			SoundManager.GetInstance.UnmuteGameSound();
		}
		GameHud.GetInstance.HideLoadScreen();
	}
	
	private void FlagPanelInactive() { 
		if (panelParentRoot) {
			panelParentRoot.SetActiveRecursively(false);
		}
		popupIsActive = false;
	}

	protected virtual void CleanupOnClose() {

	}

	protected virtual void PostActivateHook() {

	}

	protected virtual void CheckButtonsForAvailability() {

	}
}
