/*
 * When UtilScript's device check returns true, culls NearerCulling-layer objects beyond 35 units;
 * the other layers' zero entries use the camera's far clip plane.
 */
using UnityEngine;

public class CullingSetup : MonoBehaviour {

	public Camera targetCamera;

	// Use this for initialization
	void Start () {
		
		if(UtilScript.isShittyDevice() == false)
		{
			return;
		}

		float[] distances = new float[32];

		int layer = LayerMask.NameToLayer("NearerCulling");
		distances[layer] = 35;

		targetCamera.layerCullDistances = distances;
	}
}
