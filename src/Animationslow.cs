/*
 * Component whose Start and Update are empty; it adds no behaviour.
 */
using UnityEngine;

public class Animationslow : MonoBehaviour {
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
