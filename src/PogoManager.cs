/*
 * Runs the pogo stick mount: the runner bounces on it (pogoRun, pogo jumps and slides; the roll
 * sound is the player's own) for duration seconds, then it blinks and drops off. isChosen records
 * that it was ridden this run: the pelican, ghost and vacuum then last the PogoUpgrade percentage
 * longer.
 */
using UnityEngine;
using System.Collections;

public class PogoManager : PowerupRootManager
{
	[HideInInspector]
	public bool isChosen;
	public float duration = 30f;

	static PogoManager _selfRef;
	public static PogoManager selfRef
	{
		get
		{
			if (_selfRef == null)
			{
				_selfRef = FindObjectOfType(typeof(PogoManager)) as PogoManager;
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
		return Ride(pwrUp, duration, "Sounds/Game/SndGame_Pogostick", null);
	}
}
