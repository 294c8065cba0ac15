/*
 * Drives the options panel: volume sliders, subtitle, tutorial and notification checkboxes, and a
 * Facebook logout button. Subtitle and tutorial choices persist in KeychainPrefs as 1 or 0 and
 * read as on when never stored, and the tutorial choice is also pushed to the TileGenerator
 * singleton. OnEnable copies stored state into the widgets. Start subscribes the handlers and
 * points the sliders at the save methods, so widget changes flow back into storage and the sound
 * manager.
 */
using UnityEngine;

public class OptionsPanelScript : MonoBehaviour 
{
	private const string TUTORIAL_KEY = "ShowTutorial";
	private const string SUBTITLE_KEY = "ShowSubtitles";

	public UISlider musicSlider;
	public UISlider soundSlider;
	public UICheckbox captionToggleButton;
	public UICheckbox tutorialToggleButton;
	public UIButton fbButton;
	public UILabel fbText;
	public UICheckbox notificationsButton;

	private SoundManager _soundManager;
	public GenericDialog dialog;

	private bool tutorialFinished = false;
	/// <summary>
	/// Cleared by the first LateUpdate and never set again, so slider callbacks during the first
	/// frame do not overwrite the stored volumes.
	/// </summary>
	private bool firstFrame = true;


	private SoundManager soundManager
	{
		get
		{
			if(_soundManager == null)
			{
				_soundManager = SoundManager.GetInstance;
			}
			return _soundManager;
		}
		set{_soundManager = value;}
	}

	public bool IsTutorialActive
	{
		get
		{
			if(KeychainPrefs.HasKey(TUTORIAL_KEY))
			{
			    return KeychainPrefs.GetInt(TUTORIAL_KEY) == 1;
			}
			return true;
		}
		private set
		{
			int intValue = value ? 1 : 0;
			KeychainPrefs.SetInt(TUTORIAL_KEY, intValue);
		}
	}

	public bool IsSubtitlesActive
	{
		get
		{
			if(KeychainPrefs.HasKey(SUBTITLE_KEY))
			{
			    return KeychainPrefs.GetInt(SUBTITLE_KEY) == 1;
			}
			return true;
		}
		private set
		{
			int intValue = value ? 1 : 0;
			KeychainPrefs.SetInt(SUBTITLE_KEY, intValue);
		}
	}
	
	void Awake()
	{
		
	}

	void Start()
	{	
		//populate the values for the stored toggles
		SetTutorialFlags();

		captionToggleButton.onStateChange += SubtitleToggleButtonToggled;
		tutorialToggleButton.onStateChange += TutorialToggleButtonToggled;
		notificationsButton.onStateChange += NotificationToggleButtonToggled;
		SetupMessage(fbButton.gameObject, "FbButtonOnClick");
		InitFbButtons();
		
		musicSlider.eventReceiver = gameObject;
		musicSlider.functionName = "SaveMusicDelegate";
		soundSlider.eventReceiver = gameObject;
		soundSlider.functionName = "SaveSoundDelegate";

		
	}

	void OnEnable()
	{
		InitFbButtons();
		soundManager = SoundManager.GetInstance;
		if(soundManager != null)
		{
			// Sliders show volume divided by the scaling factor, and the save methods multiply
			// back: with a factor of 0.5, a volume of 0.4 shows as 0.8 and saves as 0.4.
			soundSlider.sliderValue = soundManager.GetSoundVol() / soundManager.volumeScalingFactor;
			musicSlider.sliderValue = soundManager.GetMusicVol() / soundManager.volumeScalingFactor;
		}

		//set captioning and tutorial status
		captionToggleButton.isChecked = IsSubtitlesActive;
		tutorialToggleButton.isChecked = IsTutorialActive;
		tutorialFinished = false; // the checkbox shows the finished tutorial now: the next toggle is the player's

		if(LocalNotificationsManager.Instance)
		{
			notificationsButton.isChecked = LocalNotificationsManager.Instance.IsLocalNotificationsEnabled();
		}
		else
		{
			notificationsButton.gameObject.SetActiveRecursively(false);
		}
	}
	
	void LateUpdate()
	{
		firstFrame = false;
	}

	void SetupMessage(GameObject buttonGameObject, string methodName)
	{
		UIButtonMessage buttonMessage = buttonGameObject.AddComponent<UIButtonMessage>();
		buttonMessage.target = gameObject;
		buttonMessage.functionName = methodName;
		buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
	}

	void TutorialToggleButtonToggled(bool newValue)
	{
		TriggerTutorialButton(newValue);
		GameHud.GetInstance.PlayButtonSound();
	}

	void SubtitleToggleButtonToggled(bool newValue)
	{
		SubtitleButton(newValue);
		GameHud.GetInstance.PlayButtonSound();
	}

	void NotificationToggleButtonToggled(bool newValue)
	{
		GameHud.GetInstance.PlayButtonSound();
		FLIPHandler.SetUserToggledLocalNotifications();
		LocalNotificationsManager.Instance.SetLocalNotificationsEnabled(newValue);

		// The dialog text is picked from the checkbox state; the bracketed hex codes are NGUI
		// colour tags.
		if(notificationsButton.isChecked)
		{
			dialog.ShowOk("Notifications", "You will now be notified when\nyou receive [EA6D10]FREE[FFFFFF] goodies " +
				"from us. \nLike [FAF200]spins[FFFFFF], [31A8FF]gems[FFFFFF], or [AAFF55]BUCKS[FFFFFF]!", "Ok", null);
		}
		else
		{
			dialog.ShowOk("Notifications", "You will no longer be notified when\nyou receive [EA6D10]FREE[FFFFFF] goodies " +
				"from us. \nLike [FAF200]spins[FFFFFF], [31A8FF]gems[FFFFFF], or [AAFF55]BUCKS[FFFFFF]!", "Ok", null);
		}
	}
	
	public void SaveMusicDelegate(float newValue)
	{
		if(!firstFrame)
			soundManager.SetMusicVol(musicSlider.sliderValue * soundManager.volumeScalingFactor);
	}
	
	public void SaveSoundDelegate(float newValue)
	{
		if(!firstFrame)
			soundManager.SetSoundVol(soundSlider.sliderValue * soundManager.volumeScalingFactor);
	}
	
	/// <summary>
	/// Turning the tutorial off and then raising the flag makes the next TriggerTutorialButton call
	/// return once without touching the stored value.
	/// </summary>
	public void TutorialFinished()
	{
		TriggerTutorialButton(false);
		tutorialFinished = true;
	}

	public bool SetTutorialFlags()
	{
		bool tutorialActive = IsTutorialActive;
		Singleton<TileGenerator>.GetInstance.tutorialActive = tutorialActive;
		return tutorialActive;
	}
	
	public void TriggerTutorialButton(bool? forcedValue = null)
	{
		// The flag is consumed here, so only one call is skipped.
		if(tutorialFinished)
		{
			tutorialFinished = false;
			return;
		}
		
		bool newValue;
		if(forcedValue != null)
		{
			newValue = forcedValue.Value;
		}
		else
		{
			// With no forced value the stored setting flips: a stored 1 becomes 0, and an absent
			// key, read as on, also becomes 0.
			newValue = !IsTutorialActive;
		}

		IsTutorialActive = newValue;

		SetTutorialFlags();
	}

	void SubtitleButton(bool newValue)
	{
		IsSubtitlesActive = newValue;
	}
	void FbButtonOnClick()
	{
		if(SocialManager.instance.IsConnectedToFB()){
			SocialManager.instance.DoFacebookLogout(CompleteFbLogout);
		}
		// The buttons are refreshed at once, and again from CompleteFbLogout when the logout
		// reports back.
		InitFbButtons();
	}
	
	void InitFbButtons()
	{
		if(SocialManager.instance.IsConnectedToFB()){
			fbButton.gameObject.SetActiveRecursively(true);
			fbText.gameObject.SetActiveRecursively(true);
			string logoutText;
			// Falls back to "Logout" when the translator has no "options_fblogout" entry.
			if(Localization.Translator.Instance.TryGetString("options_fblogout", out logoutText))
			{
				fbText.text = logoutText;
			}
			else
			{
				fbText.text = "Logout";
			}
		}
		else{
			fbButton.gameObject.SetActiveRecursively(false);
			fbText.gameObject.SetActiveRecursively(false);
		}
		
	}
	
	void CompleteFbLogout()
	{
		InitFbButtons();
	}
}
