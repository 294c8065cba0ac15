using UnityEngine;

public class ObjectPersist : MonoBehaviour {
	
	// Use this for initialization
	void Awake () {
	    DontDestroyOnLoad(transform.gameObject);
	}
}
