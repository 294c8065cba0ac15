/*
 * Per-ring state read by other code: its value, collection flags, and cached renderer and
 * collider.
 */
using UnityEngine;

public class Ring : MonoBehaviour {
	
	[HideInInspector]
	public int _value;
	[HideInInspector]
	public bool collected;
	[HideInInspector]
	public bool movedToHud;
	[HideInInspector]
	public MeshRenderer myRenderer;
	[HideInInspector]
	public Collider myCollider;

  private void Awake() 
  {
    // Cached once so other code can toggle visibility and hits without repeated lookups.
    myRenderer = GetComponentInChildren<MeshRenderer>();
    myCollider = collider;
  }
}
