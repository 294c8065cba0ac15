/*
 * Flips an NGUI checkbox on the eighth Update and every seventh one after, since count must exceed
 * 6 and restarts from 1.
 */
using UnityEngine;

public class AnimateToggle : MonoBehaviour {
	
	public UICheckbox toggle;
	int count = 0;
	int updateCallsBetweenFrames = 6;
	
	// Update is called once per frame
	void Update () {
		if(count > updateCallsBetweenFrames){
			toggle.isChecked = !toggle.isChecked;
			count = 0;
		}
		count++;
	}
}
