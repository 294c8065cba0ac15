/*
 * Resets a tile's child rigidbodies between pool uses. It records each body's local pose in Awake,
 * freezes and restores that pose on pool return, and turns physics back on when the tile is taken
 * from the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class PhysicsObjects : CommonBehaviour, TileStateController
{
	[HideInInspector]
	private List<Vector3> positions;
	[HideInInspector]
	private List<Quaternion> rotations;
	
	private Rigidbody[] objects;
	
	private void Awake() {
		objects = GetComponentsInChildren<Rigidbody>();
		positions = new List<Vector3>();
		rotations = new List<Quaternion>();
		foreach(Rigidbody body in objects) {
			if(body) {
				// Index i here lines up with objects[i], because GetComponentsInChildren returns
				// only existing components.
				positions.Add(body.transform.localPosition);
				rotations.Add(body.transform.localRotation);
			}
		}
	}

	public void OnPoolReturn()
	{
		for(int i = 0; i < objects.Length; i++) {
			if(objects[i]) {
				// Kinematic and gravity are switched off before restoring the pose, so the body
				// stays where it is put.
				objects[i].isKinematic = true;
				objects[i].useGravity = false;
				objects[i].transform.localPosition = positions[i];
				objects[i].transform.localRotation = rotations[i];
			}
		}
	}

	public void OnPoolRemoval()
	{
		for(int i = 0; i < objects.Length; i++) {
			if(objects[i]) {
				objects[i].isKinematic = false;
				objects[i].useGravity = true;
			}
		}
	}
}
