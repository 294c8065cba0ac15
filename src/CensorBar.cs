/*
 * Keeps a censor box facing the game camera and flickers its texture: LateUpdate turns the parent
 * toward the camera each frame, a repeating call every 0.1 seconds shifts the texture offset, and
 * Activate and Deactivate toggle the renderer.
 */
using UnityEngine;

public class CensorBar : MonoBehaviour
{
	public Camera mainCam;
	private Transform myParentTransform;
	private Transform mainCamTransform = null;
	[HideInInspector]
	public bool _enabled = false;
	private int xCounter = 0;
	private int yCounter = 0;

	void Start()
	{
		myParentTransform = transform.parent.transform;
		InvokeRepeating("DitherCensor",0f,0.1f);
	}

	void LateUpdate()
	{
		// For some reason, the static Camera.main is really wonky, so I'm going to get it on late update
		if(mainCamTransform == null)
			mainCamTransform = GameHud.GetInstance.GameCamera.transform;

		myParentTransform.LookAt(mainCamTransform.position);
	}

	void DitherCensor()
	{
		// The post-increments give the cycle (0,0), (.5,0), (0,.5), (.5,.5), since y reads 0, 1,
		// 2, 3 before being reset at 4.
		renderer.material.mainTextureOffset = new Vector2(((xCounter++ % 2) * .5f), (yCounter++ <= 1 ? 0f : 0.5f));
		if(yCounter >= 4) yCounter = 0;
	}

	public void ActivateBox()
	{
		_enabled = true;
		renderer.enabled = true;
	}

	public void DeactivateBox()
	{
		_enabled = false;
		renderer.enabled = false;
	}
}// END Class
