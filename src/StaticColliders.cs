/*
 * Disables every child collider when the tile returns to the pool and re-enables them when it is
 * taken out, using the list cached in Awake.
 */
using UnityEngine;

public class StaticColliders : CommonBehaviour, TileStateController
{
	private Collider[] objects;

	private void Awake() {
		objects = GetComponentsInChildren<Collider>();
	}

	public void OnPoolReturn()
	{
		for(int i = 0; i < objects.Length; i++) {
			if(objects[i]) {
				objects[i].enabled = false;
			}
		}
	}

	public void OnPoolRemoval()
	{
		for(int i = 0; i < objects.Length; i++) {
			if(objects[i]) {
				objects[i].enabled = true;
			}
		}
	}
}
