/*
 * Shows tutorial hints from TutorialTriggerData: arrows, a tilting phone and a message. Each
 * public method starts a coroutine that waits messageDelay, activates its widget and runs it for
 * messageDuration. Tween callbacks hide the arrows and the message when their tweens finish. Reset
 * stops all pending coroutines, including hints still waiting on their delay, and hides every
 * widget.
 */
using UnityEngine;
using System.Collections;

public class TutorialManager : CommonBehaviour
{
	// manipulated by this script directly
	public UISprite arrowDown;
	public UISprite arrowUp;
	public UISprite arrowLeft;
	public UISprite arrowRight;
	public UISprite arrowGems;
	public UISprite phone;
	public UILabel message;

	/// <summary>
	/// Left and right arrows sit symmetrically at x ±0.3 and y -0.5; up and down go to the local
	/// origin.
	/// </summary>
	public void SetArrowPositions()
	{
		arrowLeft.transform.localPosition = new Vector3(-0.3f, -0.5f, 0.05f);
		arrowRight.transform.localPosition = new Vector3(0.3f, -0.5f, 0.05f);
		arrowUp.transform.localPosition = Vector3.zero;
		arrowDown.transform.localPosition = Vector3.zero;
	}

	public void ShowAndFadeArrow(TutorialTriggerData triggerData, UISprite thisArrow)
	{
		StartCoroutine(ShowAndFadeArrowSoon(triggerData, thisArrow));
	}
	private IEnumerator ShowAndFadeArrowSoon(TutorialTriggerData triggerData, UISprite thisArrow)
	{
		// A trigger whose visbleArrow is false shows nothing from this path.
		if (!triggerData.visbleArrow)
			yield break;
		
		yield return new WaitForSeconds(triggerData.messageDelay);
		
		NGUITools.SetActive(thisArrow.gameObject, true);
		
		UITweener[] tweens = thisArrow.GetComponents<UITweener>();
		
		foreach (UITweener tween in tweens)
		{
			// Only tweens in group 0 run, rewound and played forward with the hint's duration;
			// tweens in other groups are disabled so they stay still.
			if (tween.tweenGroup == 0)
			{
				tween.enabled = true;
				
				tween.Reset();
				tween.duration = triggerData.messageDuration;
				// The callback is looked up by name on eventReceiver, so renaming FinishTweenArrow
				// breaks the hiding.
				tween.callWhenFinished = "FinishTweenArrow";
				tween.eventReceiver = gameObject;

				tween.Play(true);
			}
			else
				tween.enabled = false;
		}
	}
	
	/// <summary>
	/// Hides the object carrying the finished tween, which is the arrow.
	/// </summary>
	public void FinishTweenArrow(UITweener tween)
	{
		NGUITools.SetActive(tween.gameObject, false);
	}
	public void TiltPhone(TutorialTriggerData tutorialMessage)
	{
		StartCoroutine(TiltPhoneSoon(tutorialMessage));
	}
	/// <summary>
	/// Splits the duration into nine equal waits around eight 15-degree tilts whose sum is zero, so
	/// the phone ends at its starting angle. Example: 4.5 s gives 0.5 s per step.
	/// </summary>
	private IEnumerator TiltPhoneSoon(TutorialTriggerData triggerData)
	{
		yield return new WaitForSeconds(triggerData.messageDelay);
		NGUITools.SetActive(phone.gameObject, true);

		float messageTimeout = triggerData.messageDuration;
		yield return new WaitForSeconds(messageTimeout / 9.0f);
		phone.transform.Rotate(0, 0, 15);
		yield return new WaitForSeconds(messageTimeout / 9.0f);
		phone.transform.Rotate(0, 0, -15);
		yield return new WaitForSeconds(messageTimeout / 9.0f);
		phone.transform.Rotate(0, 0, -15);
		yield return new WaitForSeconds(messageTimeout / 9.0f);
		phone.transform.Rotate(0, 0, 15);
		yield return new WaitForSeconds(messageTimeout / 9.0f);
		phone.transform.Rotate(0, 0, 15);
		yield return new WaitForSeconds(messageTimeout / 9.0f);
		phone.transform.Rotate(0, 0, -15);
		yield return new WaitForSeconds(messageTimeout / 9.0f);
		phone.transform.Rotate(0, 0, -15);
		yield return new WaitForSeconds(messageTimeout / 9.0f);
		phone.transform.Rotate(0, 0, 15);
		yield return new WaitForSeconds(messageTimeout / 9.0f);
		NGUITools.SetActive(phone.gameObject, false);
	}
	
	public void DisplayMessage(TutorialTriggerData triggerData)
	{
		StartCoroutine(DisplayMessageSoon(triggerData));
	}
	private IEnumerator DisplayMessageSoon(TutorialTriggerData triggerData)
	{
		yield return new WaitForSeconds(triggerData.messageDelay);
		
		string messageText = triggerData.messageText;
		// Any text containing Nice Job is swapped for one of five praises, each with a 20% chance.
		if (messageText.Contains("Nice Job"))
		{
			float rand = Random.value;
			if (rand < 0.2f)
				messageText = "Amazing!";
			else if (rand < 0.4f)
				messageText = "Awesome!";
			else if (rand < 0.6f)
				messageText = "Perfect!";
			else if (rand < 0.8f)
				messageText = "Great Job!";
			else
				messageText = "Nice Work!";
		}
		
		NGUITools.SetActive(message.gameObject, true);
	    message.text = messageText.ToUpper();
		
		if(triggerData.visbleCountdown)
		{
			// The countdown starts half a second after the message's duration elapses.
			StartCoroutine(DoCountdown(triggerData.messageDuration));
		}
		
		UITweener[] tweens = message.GetComponents<UITweener>();
		
		foreach (UITweener tween in tweens)
		{
			if (tween.tweenGroup == 0)
			{
				tween.enabled = true;
				
				tween.Reset();
				tween.duration = triggerData.messageDuration;
				tween.callWhenFinished = "FinishDisplayMessage";
				tween.eventReceiver = gameObject;

				tween.Play(true);
			}
			else
				tween.enabled = false;
		}
	}
	
	/// <summary>
	/// Runs as its own coroutine, so Reset's StopAllCoroutines cancels a pending countdown too.
	/// </summary>
	private IEnumerator DoCountdown(float delay)
	{
		yield return new WaitForSeconds(delay + 0.5f);
		PauseHandler.GetInstance.DoCountdown(2.6f);
	}
	
	public void FinishDisplayMessage(UITweener tween)
	{
		message.text = string.Empty;
		NGUITools.SetActive(message.gameObject, false);
	}
	
	public void MoveArrow(TutorialTriggerData triggerData, UISprite thisArrow)
	{
		StartCoroutine(MoveArrowSoon(triggerData, thisArrow));
	}
	/// <summary>
	/// Unlike ShowAndFadeArrow, there is no visbleArrow check, and every tween on the arrow plays
	/// whatever its group.
	/// </summary>
	private IEnumerator MoveArrowSoon(TutorialTriggerData triggerData, UISprite thisArrow)
	{
		yield return new WaitForSeconds(triggerData.messageDelay);
		
		NGUITools.SetActive(thisArrow.gameObject, true);
		
		UITweener[] tweens = thisArrow.GetComponents<UITweener>();
		foreach (UITweener tween in tweens)
		{
			tween.Reset();
			tween.duration = triggerData.messageDuration;
			tween.callWhenFinished = "FinishTweenArrow";
			tween.eventReceiver = gameObject;
			tween.Play(true);
		}
	}
	public void Reset()
	{
		StopAllCoroutines();
		
		message.text = string.Empty;
		NGUITools.SetActive(arrowGems.gameObject, false);
		NGUITools.SetActive(arrowDown.gameObject, false);
		NGUITools.SetActive(arrowUp.gameObject, false);
		NGUITools.SetActive(arrowLeft.gameObject, false);
		NGUITools.SetActive(arrowRight.gameObject, false);

		NGUITools.SetActive(phone.gameObject, false);
		NGUITools.SetActive(message.gameObject, false);
		
	}
}
