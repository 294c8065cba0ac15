/*
 * Runs the lawn mower mount: the runner rides it (mowerRun, mower jumps, sparks on slides) with
 * its engine loop for duration seconds, then it blinks and drops off. With MowerUpgrade at 2 or
 * more the player's Trip skips the stumble slowdown while mowing.
 */
using UnityEngine;
using System.Collections;

public class MowerManager : PowerupRootManager
{
	public float duration = 30f;

	static MowerManager _selfRef;
	public static MowerManager selfRef
	{
		get
		{
			if (_selfRef == null)
			{
				_selfRef = FindObjectOfType(typeof(MowerManager)) as MowerManager;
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
		return Ride(pwrUp, duration, "Sounds/Game/SndGame_MowerPowerUp", "Sounds/Game/SndGame_MowerLoop");
	}
}
