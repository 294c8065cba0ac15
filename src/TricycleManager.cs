/*
 * Runs the tricycle mount: the runner rides it (tricycleRun, trick jumps) with its pedalling loop
 * for duration seconds, then it blinks and drops off. isChosen records that it was ridden this
 * run: game over then pays the TricycleUpgrade gem bonus. A stumble or the pelican takes it away
 * earlier (PlayerController.StumbleAndLoseMount, LoseTricycle).
 */
using UnityEngine;
using System.Collections;

public class TricycleManager : PowerupRootManager
{
	[HideInInspector]
	public bool isChosen;
	public float duration = 30f;

	static TricycleManager _selfRef;
	public static TricycleManager selfRef
	{
		get
		{
			if (_selfRef == null)
			{
				_selfRef = FindObjectOfType(typeof(TricycleManager)) as TricycleManager;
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
		return Ride(pwrUp, duration, "Sounds/Game/SndGame_TricyclePowerUp", "Sounds/Game/SndGame_TricycleLoop");
	}
}
