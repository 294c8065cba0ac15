/*
 * Keeps this object across scene loads from Start onward, with no check for duplicates.
 */
using UnityEngine;

public class DontDestroy : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
       DontDestroyOnLoad(this);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
