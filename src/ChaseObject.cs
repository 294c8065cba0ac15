/*
 * Holds chase settings; Kill removes only this component, at once, leaving the game object in
 * place.
 */
using UnityEngine;

public class ChaseObject : MonoBehaviour {
	
	public Chaser chaser; 				//what class it will chase
	public float 	targetStep;
	
	
	private float targetDistance;
	private float targetFollow;
	private float multiplier;
	private Tile currentTile;
	
	public void Kill()
	{
		DestroyImmediate(this);
	}
}
