using UnityEngine;

public class Tree : CommonBehaviour, TileStateController
{

	#region Interface Methods
	
	//Called when this tile is removed from the pool and used by the player.
	public void OnPoolRemoval () {
		if(Random.value < 0.5f)
			renderer.enabled = true;
	}
	
	//Called when this tile is returned to the pool after being used.
	public void OnPoolReturn () { 
		renderer.enabled = false;
	}
	
	#endregion
}
