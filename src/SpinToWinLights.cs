/*
 * Drives the spin-to-win marquee: a title that blinks on and off, a chase that lights blinkers one
 * at a time, and an award flash of everything. Title and Lights restart themselves by name, so
 * StopCoroutine with those names ends their loops; AwardPrize stops both, flashes, then restarts
 * them. Reset stops every coroutine and hides all sprites. blinker7 and blinker8 are optional and
 * skipped when unassigned.
 */
using UnityEngine;
using System.Collections;

public class SpinToWinLights : MonoBehaviour
{
	public UISprite blinker1;
	public UISprite blinker2;
	public UISprite blinker3;
	public UISprite blinker4;
	public UISprite blinker5;
	public UISprite blinker6;
    public UISprite blinker7;
    public UISprite blinker8;

	public UISprite text;
	
	/// <summary>
	/// Durations are in seconds, and timesToFlash counts full on-off cycles in AwardPrize.
	/// </summary>
	float normalTextOnTime = 2f;
	float normalTextOffTime = 0.5f;
	float flashTextOnTime = 1f;
	float flashTextOffTime = 0.25f;
	float normalTimeToBlink = 0.3f;
	int timesToFlash = 3;
	
	public void OnEnable()
	{
		// Hiding waits for the end of frame, so the blinkers turn off at the end of the enabling
		// frame rather than at once.
		StartCoroutine("DelayedDisable");
	}
	
	public IEnumerator DelayedDisable()
	{
		yield return new WaitForEndOfFrame();
		blinker1.gameObject.active = false;
		blinker2.gameObject.active = false;
		blinker3.gameObject.active = false;
		blinker4.gameObject.active = false;
		blinker5.gameObject.active = false;
		blinker6.gameObject.active = false;
        // This is a Unity null check: unassigned optional blinkers are skipped here and in every
        // other method.
        if (blinker7) blinker7.gameObject.active = false;
        if (blinker8) blinker8.gameObject.active = false;
	}
	
	public IEnumerator Title()
	{
		text.gameObject.active = true;
		yield return new WaitForSeconds(normalTextOnTime);
		
		text.gameObject.active = false;
		yield return new WaitForSeconds(normalTextOffTime);
		// Each cycle is 2 seconds on and 0.5 off, and starting by name keeps the new instance
		// stoppable by name.
		StartCoroutine("Title");
	}
	
	/// <summary>
	/// With all eight blinkers, one pass is nine 0.3 second waits, or 2.7 seconds; with only six,
	/// it is seven waits, or 2.1 seconds.
	/// </summary>
	public IEnumerator Lights()
	{
		blinker1.gameObject.active = true;
		yield return new WaitForSeconds(normalTimeToBlink);
		
		blinker1.gameObject.active = false;
		blinker2.gameObject.active = true;
		yield return new WaitForSeconds(normalTimeToBlink);
		
		blinker2.gameObject.active = false;
		blinker3.gameObject.active = true;
		yield return new WaitForSeconds(normalTimeToBlink);
		
		blinker3.gameObject.active = false;
		blinker4.gameObject.active = true;
		yield return new WaitForSeconds(normalTimeToBlink);
		
		blinker4.gameObject.active = false;
		blinker5.gameObject.active = true;
		yield return new WaitForSeconds(normalTimeToBlink);
		
		blinker5.gameObject.active = false;
		blinker6.gameObject.active = true;
		yield return new WaitForSeconds(normalTimeToBlink);
		
		blinker6.gameObject.active = false;
        if (blinker7)
        {
            blinker7.gameObject.active = true;
            yield return new WaitForSeconds(normalTimeToBlink);
            blinker7.gameObject.active = false;
        }
        if (blinker8)
        {
            blinker8.gameObject.active = true;
            yield return new WaitForSeconds(normalTimeToBlink);
            blinker8.gameObject.active = false;
        }
        
		yield return new WaitForSeconds(normalTimeToBlink);
		StartCoroutine("Lights");
	}
	
	public IEnumerator AwardPrize()
	{
		StopCoroutine("Title");
		StopCoroutine("Lights");
		// Three cycles of 1 second on and 0.25 off take 3.75 seconds before the loops restart.
		for(int i=0; i<timesToFlash; i++)
		{
			text.gameObject.active = true;
			blinker1.gameObject.active = true;
			blinker2.gameObject.active = true;
			blinker3.gameObject.active = true;
			blinker4.gameObject.active = true;
			blinker5.gameObject.active = true;
			blinker6.gameObject.active = true;
            if (blinker7) blinker7.gameObject.active = true;
            if (blinker8) blinker8.gameObject.active = true;
			yield return new WaitForSeconds(flashTextOnTime);
			
			text.gameObject.active = false;
			blinker1.gameObject.active = false;
			blinker2.gameObject.active = false;
			blinker3.gameObject.active = false;
			blinker4.gameObject.active = false;
			blinker5.gameObject.active = false;
			blinker6.gameObject.active = false;
            if (blinker7) blinker7.gameObject.active = false;
            if (blinker8) blinker8.gameObject.active = false;
			yield return new WaitForSeconds(flashTextOffTime);
		}
		
		StartCoroutine("Title");
		StartCoroutine("Lights");
	}
	
	public void Reset()
	{
		// StopAllCoroutines also ends a running AwardPrize, so its restart of Title and Lights
		// never happens.
		StopAllCoroutines();
		blinker1.gameObject.active = false;
		blinker2.gameObject.active = false;
		blinker3.gameObject.active = false;
		blinker4.gameObject.active = false;
		blinker5.gameObject.active = false;
		blinker6.gameObject.active = false;
        if (blinker7) blinker7.gameObject.active = false;
        if (blinker8) blinker8.gameObject.active = false;
		text.gameObject.active = false;
	}
}
