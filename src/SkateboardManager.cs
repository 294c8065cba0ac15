/*
 * Runs the skateboard mount: the runner rides it (skateboardIdle, board tricks) with its rolling
 * loop for duration seconds, then it blinks and drops off. While riding, the player counts
 * stepTimer down and calls StartSkateboardStepAnimation for a push-off (skateboardStep) every 5 to
 * 10 s; a slide stops it. isChosen records that it was ridden this run: the daily distance then
 * earns the SkateboardUpgrade percentage more.
 */
using UnityEngine;
using System.Collections;

public class SkateboardManager : PowerupRootManager
{
	public const string STEP_ANIMATION = "skateboardStep";

	[HideInInspector]
	public bool isChosen;
	[HideInInspector]
	public float stepTimer;
	public float duration = 30f;

	static SkateboardManager _selfRef;
	public static SkateboardManager selfRef
	{
		get
		{
			if (_selfRef == null)
			{
				_selfRef = FindObjectOfType(typeof(SkateboardManager)) as SkateboardManager;
			}
			return _selfRef;
		}
	}

	public override void Start()
	{
		_selfRef = this;
	}

	public override IEnumerator DoEffect(PowerupControl pwrUp)
	{
		isChosen = true;
		stepTimer = Random.Range(5f, 10f);
		return Ride(pwrUp, duration, "Sounds/Game/SndGame_SkateboardPowerUp", "Sounds/Game/SndGame_SkateboardLoop");
	}

	// Called on every jump out of a slide and by the step timer; only a rider pushes off.
	public void StartSkateboardStepAnimation()
	{
		if (!isActive || player.isPlayingDeath)
		{
			return;
		}
		StopCoroutine("StepRoutine");
		StartCoroutine("StepRoutine");
	}

	public void StopSkateboardStepAnimation()
	{
		StopCoroutine("StepRoutine");
	}

	IEnumerator StepRoutine()
	{
		player.LoadAndCrossFadeAnimation(STEP_ANIMATION);
		if (player.currMount)
		{
			player.currMount.PlayAnimation(STEP_ANIMATION);
		}
		float length;
		if (!player.animationLengths.TryGetValue(STEP_ANIMATION, out length))
		{
			length = 1f;
		}
		yield return new WaitForSeconds(length);
		if (isActive && !player.jumping && player.sliding == 0 && !player.isPlayingDeath)
		{
			player.Running(true);
		}
	}
}
