/*
 * Keeps the first manager object across scene loads; any later copy destroys its whole GameObject,
 * with every component on it.
 */
using UnityEngine;

public class ManagersPersist : MonoBehaviour {
	
	static private ManagersPersist _instance = null;

    void Awake()
    {
        if(_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        
        _instance = this;
        DontDestroyOnLoad(this);
    }
}
