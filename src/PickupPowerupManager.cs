/*
 * Base for pickup power-ups: keeps voice-line paths and picks a random line that differs from the
 * last one played.
 */
using UnityEngine;
using System.Collections.Generic;

public class PickupPowerupManager : PowerupRootManager
{
    protected int lastVO;
	protected List<string> grabVO;
	
	public override void Start()
    {
    }


    public virtual void LoadVO(string folderToLoad)
    {
    }

    public int GetRandomVO(int arrayLength, int notThisOne)
    {
        if (arrayLength == 1)
        {
            return 0;
        }
        int i = Random.Range(0, arrayLength);
        while (i == notThisOne)
        {
            i = Random.Range(0, arrayLength);
        }
        return i;
    }
}
