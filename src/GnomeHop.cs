/*
 * Makes an object bob up and down in short random hops driven by InvokeRepeating and a coroutine.
 * Each hop climbs and then descends the same number of steps, so it ends at its starting height.
 * StopHopping cancels everything and snaps local y back to 0.
 */
using UnityEngine;
using System.Collections;

public class GnomeHop : CommonBehaviour {

	public bool isEnabled;
	public bool hopping;
	public bool chaser;
	
	public void StartHopping(){
		isEnabled = true;
		transform.localPosition = new Vector3(transform.localPosition.x,0,transform.localPosition.z);
		// First hop comes after 0.5–1.5 s, then it repeats every 0.25–1 s, with both times chosen
		// once per StartHopping call.
		InvokeRepeating("Hop", Random.Range(0.5f, 1.5f), Random.Range(0.25f, 1));
	}
	
	public void StopHopping(){
		isEnabled = false;
		// Snapping y to 0 is needed because a hop may be cut off mid-arc by StopAllCoroutines.
		transform.localPosition = new Vector3(transform.localPosition.x,0,transform.localPosition.z);
		CancelInvoke("Hop");
		StopAllCoroutines();
		hopping = false;
	}
	
	private void Hop(){
		// Skips the tick while a hop is still running, so hops never stack.
		if(!hopping){
			StartCoroutine(HopRoutine());
		}
	}
	
	private IEnumerator HopRoutine(){
		hopping = true;
		// Integer Random.Range excludes the max, giving 10 to 14 steps.
		int hopSteps = Random.Range(10, 15);
		for(int i = 0; i < hopSteps; i++){
			// Scale multiplies component-wise, so the offset is (0, 0.04 × up.y, 0). For example,
			// 12 steps rise 0.48 when up.y is 1.
			transform.localPosition += Vector3.Scale(new Vector3(0, 0.04f, 0), transform.up);
			if(!chaser) {
				yield return new WaitForSeconds(0.025f);
			} else {
				// This wait is shorter than any frame, so a chaser moves about one step per frame.
				yield return new WaitForSeconds(0.0005f);
			}
		}
		
		for(int i = 0; i < hopSteps; i++){
			transform.localPosition -= Vector3.Scale(new Vector3(0, 0.04f, 0), transform.up);
			if(!chaser) {
				yield return new WaitForSeconds(0.025f);
			} else {
				yield return new WaitForSeconds(0.0005f);
			}
		}
		hopping = false;
	}
}
