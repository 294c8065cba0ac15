/*
 * Shows the controller's current truck ad on every renderer of one truck and counts the truck
 * once. With no loaded image the renderers are hidden. With enabled false it stops the counting
 * call and sets each ad material colour to opaque white.
 */
using UnityEngine;
using System.Collections;

public class TruckAds : MonoBehaviour {
	
	public Renderer[] ads;
	private bool countedThisTruck = false;
	
    public void HandleTruckAds(bool enabled)
    {
        StartCoroutine(HandleTruckAdsRoutine(enabled));
    }
	private IEnumerator HandleTruckAdsRoutine(bool enabled)
	{
		TruckAdControl truckAdControl = TruckAdControl.instance;
		
		if(enabled) {
			
			if (truckAdControl != null) {
				Texture2D nextAd = truckAdControl.PickAd();
				
				if (nextAd != null)
				{
					foreach(Renderer ad in ads)
					{
						ad.material.mainTexture = nextAd;
						ad.enabled = true;
					}
					
					countedThisTruck = false;
					
					// Repeats every 0.05 s until cancelled; the flag lets only the first run
					// count.
					InvokeRepeating("AdsFadeWithTruck", 0.0f, 0.05f);
				}
				else
				{
					foreach(Renderer ad in ads)
					{
						ad.enabled = false;
					}
				}
			}
		}
		else
		{
			// Don't show any ads
			CancelInvoke("AdsFadeWithTruck");
			Color opaqueWhite = new Color(1f, 1f, 1f, 1f);
			foreach(Renderer ad in ads)
			{
				ad.material.color = opaqueWhite;
			}
		}

		yield break;
	}
	
	private void AdsFadeWithTruck()
	{
		if (!countedThisTruck)
		{
			countedThisTruck = true;
			TruckAdControl.instance.trucksActuallySeen++;
		}
	}
}
