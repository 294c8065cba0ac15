/*
 * Each time the player's collider enters this trigger, the generator shuffles tiles and the seam
 * deactivates itself.
 */
using UnityEngine;

public class TileSeam : CommonBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		if (!other.CompareTag("Player"))
			return;

		TileGenerator.GetInstance.ShuffleTiles();
		gameObject.SetActiveRecursively(false);
	}
}
