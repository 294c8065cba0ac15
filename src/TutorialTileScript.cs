/*
 * When any collider enters, either sets the scene's TileGenerator's currentTile to currTile or
 * turns its tutorial off, chosen by triggerType. The generator is looked up once in Start.
 */
using UnityEngine;

public class TutorialTileScript : MonoBehaviour {

	public enum TriggerType {
		function, tutorialOff
	}

	TileGenerator tileGenerator;

	public Collider tutorialObstacle;
	public Tile currTile;
	public Tile nextTile;
	public TriggerType triggerType;

	public void Start(){
		tileGenerator = FindObjectOfType (typeof(TileGenerator)) as TileGenerator;
	}
	
	void OnTriggerEnter(Collider tutorialTrigger)
	{
		if(triggerType == TriggerType.function){
			tileGenerator.currentTile = currTile;
		}

		if(triggerType == TriggerType.tutorialOff){
			tileGenerator.tutorialActive = false;		
		}
	}
}
