/*
 * Polls once per frame until the post-effects camera has a target texture, then shows that texture
 * as this object's main material texture. A myTex assigned in the inspector skips the polling.
 */
using UnityEngine;
using System.Collections;

public class TvRenderTexture : MonoBehaviour 
{
	public RenderTexture myTex;
	
	public static TvRenderTexture instance;
	
	void Awake () 
	{
		instance = this;
	}
	// Use this for initialization
	IEnumerator Start () 
	{
		while(myTex == null)
		{
			yield return null; 

			if(IOSPostEffects.instace.camera.targetTexture != null)
			{
				myTex = IOSPostEffects.instace.camera.targetTexture;
			}
		}
		
		SetTex(myTex);
	}
	
	public void SetTex(RenderTexture tex)
	{
		gameObject.renderer.material.mainTexture = tex;
	}
}
