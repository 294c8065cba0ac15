/*
 * Pauses and resumes a run. Pause (the HUD's pause button, or the app going to the background
 * during a run) stops time, the music and the looping sounds and shows the pause panel. UnPause
 * hides the panel and counts 3, 2, 1 on the HUD's countdown texts; play resumes, at the time scale
 * it had, only when the count ends, and IsPaused stays true until then. The count runs on real
 * time, since game time stands still. DoCountdown shows the same count without pausing (the
 * tutorial uses it); ResetCountdownText hides it. Init, at every new run, drops any pause left by
 * leaving a paused run.
 */
using UnityEngine;
using System.Collections;

public class PauseHandler : MonoBehaviour
{
	public float countdownSeconds = 3f;

	static PauseHandler myInstance;
	bool paused;
	bool resuming;
	float timeScaleBeforePause = 1.5f;

	public static PauseHandler GetInstance
	{
		get
		{
			if (myInstance == null)
			{
				myInstance = FindObjectOfType(typeof(PauseHandler)) as PauseHandler;
			}
			return myInstance;
		}
	}

	public bool IsPaused
	{
		get { return paused; }
	}

	void Awake()
	{
		myInstance = this;
	}

	public void Init()
	{
		StopAllCoroutines();
		if (paused)
		{
			Time.timeScale = timeScaleBeforePause;
		}
		paused = false;
		resuming = false;
		HideCountdownTexts();
	}

	public void Pause()
	{
		GameHud hud = GameHud.GetInstance;
		PlayerController player = PlayerController.GetInstance;
		if (paused || hud == null || !hud.startGame || (player != null && (player.dying || player.dead)))
		{
			return;
		}
		paused = true;
		timeScaleBeforePause = Time.timeScale;
		Time.timeScale = 0;
		hud.ShowPanel(GameHud.Panels.PausePanel);
		if (SoundManager.GetInstance != null)
		{
			SoundManager.GetInstance.PauseMusic();
		}
		if (player != null)
		{
			player.PauseLoopingSounds();
		}
		UtilScript.Log("Paused");
	}

	// The resume button sends this twice; the second call finds the count already running.
	public void UnPause()
	{
		if (!paused || resuming)
		{
			return;
		}
		resuming = true;
		if (GameHud.GetInstance != null)
		{
			GameHud.GetInstance.HidePanel(GameHud.Panels.PausePanel);
		}
		StartCoroutine(ResumeAfterCountdown());
	}

	IEnumerator ResumeAfterCountdown()
	{
		DoCountdown(countdownSeconds);
		float end = Time.realtimeSinceStartup + countdownSeconds;
		while (Time.realtimeSinceStartup < end)
		{
			yield return null;
		}
		paused = false;
		resuming = false;
		Time.timeScale = timeScaleBeforePause;
		SoundManager soundManager = SoundManager.GetInstance;
		if (soundManager != null && soundManager.currentMusicSource != null)
		{
			soundManager.currentMusicSource.Play();
		}
		if (PlayerController.GetInstance != null)
		{
			PlayerController.GetInstance.ResumeLoopingSounds();
		}
		UtilScript.Log("Resumed");
	}

	public void DoCountdown(float seconds)
	{
		StopCoroutine("Countdown");
		StartCoroutine("Countdown", seconds);
	}

	IEnumerator Countdown(float seconds)
	{
		GameHud hud = GameHud.GetInstance;
		if (hud == null)
		{
			yield break;
		}
		GameObject[] texts = { hud.countdownText3, hud.countdownText2, hud.countdownText1 };
		for (int i = 0; i < texts.Length; i++)
		{
			HideCountdownTexts();
			if (texts[i] != null)
			{
				NGUITools.SetActive(texts[i], true);
			}
			float end = Time.realtimeSinceStartup + seconds / texts.Length;
			while (Time.realtimeSinceStartup < end)
			{
				yield return null;
			}
		}
		HideCountdownTexts();
	}

	public void ResetCountdownText()
	{
		StopCoroutine("Countdown");
		HideCountdownTexts();
	}

	void HideCountdownTexts()
	{
		GameHud hud = GameHud.GetInstance;
		if (hud == null)
		{
			return;
		}
		GameObject[] texts = { hud.countdownText1, hud.countdownText2, hud.countdownText3 };
		foreach (GameObject text in texts)
		{
			if (text != null)
			{
				NGUITools.SetActive(text, false);
			}
		}
	}

	void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			Pause();
		}
	}
}
