/*
 * Spins each ring in a RingGroup around its local up axis at 100 degrees per second while the
 * group is shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class RingRotate : MonoBehaviour {

	private RingGroup ringGroup;
	public List<Transform> rings;
	private int ringCount;
	
	/// <summary>
	/// Runs after RingGroup's Awake, so its rings list is already filled. With no group or no
	/// rings, the component disables itself.
	/// </summary>
	private void Start(){
		ringGroup = GetComponent<RingGroup>();
		
		if(ringGroup == null || ringGroup.rings == null || ringGroup.rings.Count == 0){
			enabled = false;
			return;	
		}
		ringCount = ringGroup.rings.Count;
		// An inspector list shorter than the ring count is replaced with the group's ring
		// transforms, so Update's indexing stays in range.
		if(rings == null || rings.Count < ringCount) {
			rings = ringGroup.rings.ConvertAll(ring => ring.transform);
		}
	}
	private void Update(){
		if(ringGroup.on) {
			Vector3 amount = Vector3.up * (Time.deltaTime * 100);
			Quaternion rotAmount = Quaternion.Euler(amount);
			for(int i = 0; i < ringCount; ++i) {
				rings[i].localRotation *= rotAmount;
			}
		}
	}
}
