/*
 * Shows an animated bridge mesh while the player's shadowing state is active. While out of the
 * pool, it refreshes every 0.2 s and steps the texture through four quadrants.
 */
using UnityEngine;

public class ShadowBridge : CommonBehaviour, TileStateController
{
	private int currShadowMat;
	
	private void Start() {
		renderer.material = Resources.Load("ShadowBridge/rainbowRoad") as Material;
	}

	private void UpdateShadowBridge()
	{
		PlayerController player = Singleton<PlayerController>.GetInstance;
		// With shadowing off the bridge is hidden; otherwise showShadowBridge decides.
		if( !player.shadowing )
		{
			renderer.enabled = false;
			return;
		}
		
		renderer.enabled = player.showShadowBridge;
		
		// The counter is incremented before the test, so the first tick shows (0, 0.5). Each
		// quadrant lasts 0.2 s, so a full cycle takes 0.8 s.
		currShadowMat++;
		if(currShadowMat%4==0)
		{
			renderer.material.mainTextureOffset = new Vector2(0,0);
		}
		if(currShadowMat%4==1)
		{
			renderer.material.mainTextureOffset = new Vector2(0,0.5f);
		}
		if(currShadowMat%4==2)
		{
			renderer.material.mainTextureOffset = new Vector2(0.5f,0);
		}
		if(currShadowMat%4==3)
		{
			renderer.material.mainTextureOffset = new Vector2(0.5f,0.5f);
		}
	}
	
	public void OnPoolRemoval()
	{
		InvokeRepeating( "UpdateShadowBridge", 0, 0.2f );
	}
	
	public void OnPoolReturn()
	{
		renderer.enabled = false;
		CancelInvoke("UpdateShadowBridge");
	}
}
