/*
 * Assigns one randomly chosen material from a list to a target renderer, doing nothing when the
 * list is empty or no renderer is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialSwap : MonoBehaviour {
	
	public List<Material> materials;
	public Renderer rendererToSwap;
	
	public void RandomSwap() {
		if(materials.Count > 0 && rendererToSwap) {
			// The integer overload excludes the max, so every list index can be picked.
			int index = Random.Range(0, materials.Count);
			rendererToSwap.material = materials[index];
		}
	}
}
