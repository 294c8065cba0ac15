/*
 * Data for one collection entry: caption, death type, streaker name and active and inactive
 * textures.
 */
using UnityEngine;											

public class Collectable : MonoBehaviour {	
										
	public string caption;
	public GameOverScript.DeathType myDeathType;
	public string validStreaker;
	public Texture2D collectionTexture;
	public Texture2D inactiveCollectionTexture;
}
