/*
 * Post effects of the main camera (depth of field on capable devices): while enabled with
 * UseIOSPostEffects, the camera renders into cameraRenderTexture (which the TV screens and the final
 * blit show); disabled, it renders to the screen again.
 */
using UnityEngine;

public class IOSPostEffects : MonoBehaviour
{
	public static IOSPostEffects instace;

	public bool UseIOSPostEffects = true;
	public RenderTexture cameraRenderTexture;
	public Material cameraBlitMat;

	void Awake()
	{
		instace = this;
	}

	void OnEnable()
	{
		if (UseIOSPostEffects && camera)
		{
			camera.targetTexture = cameraRenderTexture;
		}
	}

	void OnDisable()
	{
		if (camera)
		{
			camera.targetTexture = null;
		}
	}
}
