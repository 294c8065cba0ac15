/*
 * Sets the player's inTurnZone flag while the player's collider is inside this trigger and clears
 * it when the collider leaves.
 */
using UnityEngine;

public class TileTurnZone : CommonBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		if (!other.CompareTag("Player"))
			return;

		PlayerController.GetInstance.inTurnZone = true;
	}

	private void OnTriggerExit(Collider other)
	{
		if (!other.CompareTag("Player"))
			return;

		PlayerController.GetInstance.inTurnZone = false;
	}
}
