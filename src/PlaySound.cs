using UnityEngine;

public class PlaySound : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}
	
	void OnCollisionEnter ( Collision collider )
	{
	}
}
