/*
 * Chases a single lit renderer on each side, advancing one index every 0.35 seconds from an
 * all-off start.
 */
using UnityEngine;

public class PrizeScreenLights : MonoBehaviour
{
	public Renderer[] leftLights;
	public Renderer[] rightLights;
	
	int currLight = 0;

	void Start ()
	{
		InvokeRepeating("BlinkLights",0.0f,0.35f);
		foreach(Renderer light in leftLights)
			light.enabled = false;
		foreach(Renderer light in rightLights)
			light.enabled = false;
	}

	void BlinkLights()
	{
		if(gameObject.active)
		{
			leftLights[currLight].enabled = false;
			rightLights[currLight].enabled = false;
			
			currLight++;
			// The index wraps on leftLights' length, so rightLights needs at least as many
			// entries.
			if(currLight >= leftLights.Length)
				currLight = 0;
			
			leftLights[currLight].enabled = true;
			rightLights[currLight].enabled = true;
		}
	}
}
