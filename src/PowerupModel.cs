/*
 * Forwards the first OnBecameVisible of each visible spell to myControl.BecameVisible. The flag is
 * reset on invisibility, so later reappearances fire again.
 */
using UnityEngine;

public class PowerupModel : MonoBehaviour 
{
    bool isVisible;
    public PowerupControl myControl;
	
	// Use this for initialization
	void Start () 
	{
		isVisible = false;
	}

    void OnBecameVisible()
    {
        if (!isVisible)
        {
            isVisible = true;
            myControl.BecameVisible();
        }
    }

    void OnBecameInvisible()
    {
        isVisible = false;
    }
}
