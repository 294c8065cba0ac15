/*
 * Panel that offers mount choices as buttons, always starting with the default mount. The buttons
 * fly in from the right one by one with a thud, and on dismiss they fly back out in reverse order
 * with a whoosh. The isAdding, isRemoving and isWaitingForRemoval flags coordinate the two
 * coroutines: a dismiss waits for adding to finish and makes the remaining buttons appear without
 * delay. A second show starts the adding over; a second dismiss started while one is running exits at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ChooseMountsPanel : MonoBehaviour {
	/*****************************************
	 * public variables
	 *****************************************/
	public delegate void OnDismissDelegate();
	public GameObject chooseMountButtonPrefab;
	public UIButton dismissButton;

	// List of control instances
	private List<ChooseMountButton> mountButtonInstances = new List<ChooseMountButton>();
	private SoundManager soundManager;

	private bool isAdding;
	private bool isWaitingForRemoval;
	private bool isRemoving;

	/// <summary>
	/// Layout in the panel's local units: width per button, buttons before a row break, and the
	/// second row's y offset.
	/// </summary>
	private float buttonWidth = 0.32f;
	private int maxButtonsPerRow =3;
	private float buttonSpacing = 0.2f;

	/// <summary>
	/// Fly-in duration and delay between buttons, in seconds.
	/// </summary>
	private float buttonSpeed = 0.3f;
	private float buttonSpacingTime = 0.2f;

	private float whooshVol = 0.6f;
	private float thudVol = 0.8f;

	/********************************
	 * 	Overrode Functions
	 *****************************/
	void Start()
	{
		UIButtonMessage buttonMessage = dismissButton.gameObject.AddComponent<UIButtonMessage>();
		buttonMessage.target = gameObject;
		buttonMessage.functionName = "DismissMe";
		buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
		soundManager = SoundManager.GetInstance;
	}
	
	// Dismiss our panel
	private void DismissMe()
	{
		// An empty callback is passed because DismissButtons invokes onFinish without checking it.
		DismissButtonsAndPanel(delegate
		{ 
		}
		);
	}
    
	public void ShowWithMounts(List<MountItem> availMounts)
	{
		StopCoroutine("AddButtons");
		isAdding = false;
		foreach (ChooseMountButton mountButtonInstance in mountButtonInstances) {
			Destroy(mountButtonInstance.gameObject);
		}
		mountButtonInstances.Clear();

      gameObject.SetActiveRecursively(true);

    // The default mount gets the first button; the loop below skips it in availMounts.
    MountItem defaultMount = (MountItem)StoreManager.instance.GetProduct("OldSchool");
    GameObject mountButtonGameObject = (GameObject)Instantiate(chooseMountButtonPrefab);
    ChooseMountButton mountButton = mountButtonGameObject.GetComponent<ChooseMountButton>();
    mountButton.InitWithMount(defaultMount);
    mountButton.transform.parent = this.transform;
    mountButtonInstances.Add(mountButton);

		foreach(MountItem mount in availMounts)
		{
			if(mount == defaultMount) continue;
			mountButtonGameObject = (GameObject)Instantiate(chooseMountButtonPrefab);
			mountButton = mountButtonGameObject.GetComponent<ChooseMountButton>();
			mountButton.InitWithMount(mount);
			mountButton.transform.parent = this.transform;
			mountButtonInstances.Add(mountButton);
		}

		foreach (ChooseMountButton button in mountButtonInstances) {
			// Buttons start hidden so that AddButtons can reveal them one at a time.
			button.gameObject.SetActiveRecursively(false);
		}

		StartCoroutine("AddButtons");
	}

	public IEnumerator AddButtons()
	{
		if (isAdding || isRemoving) {
			yield break;
		}
		isAdding = true;

    // Example with five buttons: the first row spans 3 × 0.32 = 0.96 starting at -0.48, so centers
    // sit at -0.32, 0 and 0.32 at y 0.5. The fourth button starts a row of width 0.64 at y 0.2
    // with centers -0.16 and 0.16. Only the fourth button breaks a row.
    float totalWidth = Mathf.Clamp(mountButtonInstances.Count, 0, maxButtonsPerRow) * buttonWidth;
    float startX = -totalWidth/2;
		Vector3 buttonPosition = new Vector3(startX + buttonWidth / 2, 0.5f, -0.5f);
    int count = 0;
		foreach (ChooseMountButton button in mountButtonInstances)
		{
			button.gameObject.SetActiveRecursively(true);

      if (count == maxButtonsPerRow) {
        // Start new row.
        totalWidth = (mountButtonInstances.Count - maxButtonsPerRow) * buttonWidth;
        startX = -totalWidth/2;
        buttonPosition.x = startX + buttonWidth / 2;
        buttonPosition.y = buttonSpacing;
      }

			button.gameObject.transform.localPosition = buttonPosition;
                    
			// Each button is placed 1.2 units right of its slot and tweened into it, thudding on
			// arrival.
			Vector3 tmpPosition = buttonPosition;
			tmpPosition.x = tmpPosition.x + 1.2f;
 			button.gameObject.transform.localPosition = tmpPosition;
 		
			TweenPosition tween = TweenPosition.Begin(button.gameObject, buttonSpeed, buttonPosition);
			tween.onFinished = delegate(UITweener theTween){
					 PlayThud();
			};


			// Once a dismiss is pending, the delay is skipped, so the remaining buttons are placed
			// in the same frame.
			if (!isWaitingForRemoval) {
				yield return new WaitForSeconds(buttonSpacingTime);	
			}	
			
			buttonPosition.x += buttonWidth;
      ++count;
		}
		isAdding = false;
	}
	
	private void PlayThud()
	{
		if(soundManager != null)
			soundManager.PlaySoundFromResources("Sounds/Game/SndGame_Thud2", SoundManager.SoundType.GUISounds, thudVol);
	}
	
	private void PlayWhoosh()
	{
		if(soundManager != null)
			soundManager.PlaySoundFromResources("Sounds/GUI/Swoosh02", SoundManager.SoundType.GUISounds, whooshVol);
	}

	public void DismissButtonsAndPanel(OnDismissDelegate onFinish) {
		isWaitingForRemoval = true;

    // An inactive panel cannot run coroutines, so the pending selection is cleared instead.
    if (gameObject.active) {
		  StartCoroutine(DismissButtons(onFinish));
    } else {
      UtilScript.LogError("choose mount panel inactive, couldn't start game with chosen mount");
      GameHud.GetInstance.mountSelected = null;
      isWaitingForRemoval = false;
    }
	}

	public IEnumerator DismissButtons(OnDismissDelegate onFinish)
	{
		if (isRemoving) {
			yield break;
		}
		isRemoving = true;

		// Buttons fly out only after adding ends, checked every 0.1 seconds.
		while (isAdding) {
			yield return new WaitForSeconds(0.1f);
		}
		isWaitingForRemoval = false;

		// fly away in reverse
		List<ChooseMountButton> mountsReversed = mountButtonInstances;
		// Reverse flips mountButtonInstances itself, since no copy is made.
		mountsReversed.Reverse();
		foreach (ChooseMountButton button in mountsReversed)
		{
			// Any failure with a button is swallowed so the rest still fly out.
			try {
          Vector3 tmpPosition = button.transform.localPosition;
          tmpPosition.x = tmpPosition.x + 1.2f;
          PlayWhoosh();

          TweenPosition tween = TweenPosition.Begin(button.gameObject, buttonSpeed, tmpPosition);
        }
        catch {
        }
			yield return new WaitForSeconds(buttonSpacingTime);
		}
		// Waits 0.3 - 0.2 = 0.1 seconds more before hiding the panel.
		yield return new WaitForSeconds(buttonSpeed - buttonSpacing);
		
		try {
			GameHud.GetInstance.chooseMountPanel.gameObject.SetActiveRecursively(false);
      }
      catch {
      }
		onFinish();
		isRemoving = false;
		isWaitingForRemoval = false;
	}
}
