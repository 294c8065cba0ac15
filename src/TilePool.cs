using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TilePool : Singleton<TilePool> {

	#region Private Fields

	// Constants
	const int NUMBER_OF_RING_GROUPS = 9;
	const int PREFABS_PER_BATCH = 2;

	public bool loadingStart = true;
	Dictionary<TileSet, string>	tileResourcePaths = new Dictionary<TileSet, string>{
		{TileSet.StartingScene, "Tiles/StartScene"},
		{TileSet.Road, "Tiles/AlleyTiles"},
		{TileSet.Yard, "Tiles/BackYard/path"},
		{TileSet.Roof, "Tiles/RoofTop/path"},
	};
	Dictionary<TileSet, string>	obstacleResourcePaths = new Dictionary<TileSet, string>{
		{TileSet.Road, "Tiles/AlleyObstacles"},
		{TileSet.Yard, "Tiles/BackyardObstacles"},
		{TileSet.Roof, "Tiles/RoofObstacles"},
	};

	//current RingGroup prefab
	public RingGroup ringGroupPrefab;

	//Other beings.
	private bool needsAccessoryAdded = false;
	
	//what types of tiles are in the pool and how many are left
	private Dictionary<TileSet, Dictionary<TileType, List<Tile>>> tilePool = new Dictionary<TileSet, Dictionary<TileType, List<Tile>>> ();
	
	//what types of obstacles are in the pool and how many are left
	private Dictionary<TileSet, Dictionary<TileType, List<TileAccessory>>> obstaclePool = new Dictionary<TileSet, Dictionary<TileType, List<TileAccessory>>> ();
	
	private List<RingGroup> ringGroupPool = new List<RingGroup>(NUMBER_OF_RING_GROUPS);

	private int tilesAdded = 0;
	private int obstaclesAdded = 0;

	#endregion

	#region MonneBehavior Methods

	void Awake () {
		if (SingletonFailure()) {
			return;
		}
		LoadStartingScene();
		LoadRingGroups();
		StartCoroutine("LoadAllTilesets");
	}

 	void OnEnable () {
		StartCoroutine("LoadAllTilesets");
	}

	#endregion

	#region Load On Awake

	private void LoadStartingScene() {
		tilePool[TileSet.StartingScene] = new Dictionary<TileType, List<Tile>>();
		//load each tile
		Object[] tiles = Resources.LoadAll(tileResourcePaths[TileSet.StartingScene], typeof(Tile));
		foreach(Tile tile in tiles) {
			//if we need to create the list first
			TileType tileType = tile.myType;
			if(!tilePool[TileSet.StartingScene].ContainsKey(tileType)) {
				tilePool[TileSet.StartingScene].Add(tileType, new List<Tile>());
			}
			//create the number of tiles we need
			for(int i = 0; i < tile.numberToAddToPool; i++) {
				PrintDebug("adding prefab " + tile.name + " in " + TileSet.StartingScene + " as " + tileType);
				Tile newTile = Instantiate(tile) as Tile;
				newTile.name = tile.name;
				tilesAdded++;
				ShowerBeforePool(newTile);//call for cleanup tasks
				tilePool[TileSet.StartingScene][tileType].Add(newTile);
			}
		}
		loadingStart = false;
	}

	private void LoadRingGroups() {
		for (int i = 0; i < NUMBER_OF_RING_GROUPS; i++) {
			RingGroup newRingGroup = Instantiate(ringGroupPrefab, Vector3.zero, Quaternion.identity) as RingGroup;
			ReturnRingGroup(newRingGroup);
			ringGroupPool.Add(newRingGroup);
		}
	}

	private IEnumerator LoadAllTilesets() {
		PrintDebug("LoadAllTilesets ()");
		foreach (TileSet tileSet in tileResourcePaths.Keys) {
			yield return StartCoroutine(LoadTileset(tileSet));
		}
	}

	private IEnumerator LoadTileset(TileSet tileSet) {
		if (tilePool.ContainsKey(tileSet)) {
			yield break;
		}

		if (tileResourcePaths.ContainsKey(tileSet)) {
			tilePool[tileSet] = new Dictionary<TileType, List<Tile>>();
			//load each tile
			Object[] tiles = Resources.LoadAll(tileResourcePaths[tileSet], typeof(Tile));
			foreach (Tile tile in tiles) {
				//if we need to create the list first
				TileType tileType = tile.myType;
				if (!tilePool[tileSet].ContainsKey(tileType)) {
					tilePool[tileSet].Add(tileType, new List<Tile>());
				}
				//create the number of tiles we need
				for (int i = 0; i < tile.numberToAddToPool; i++) {
					PrintDebug("adding prefab " + tile.name + " in " + tileSet +" as " + tileType);
					Tile newTile = Instantiate(tile) as Tile;
					newTile.name = tile.name;
					tilesAdded++;
					ShowerBeforePool(newTile);//call for cleanup tasks
					tilePool[tileSet][tileType].Add(newTile);
					if (tilesAdded % PREFABS_PER_BATCH == 0) {
						yield return null;
					}
				}
			}	
		}

		if (obstacleResourcePaths.ContainsKey(tileSet)) {
			obstaclePool[tileSet] = new Dictionary<TileType, List<TileAccessory>>();
			//load each obstacle
			Object[] obstacles = Resources.LoadAll(obstacleResourcePaths[tileSet], typeof(TileAccessory));
			foreach(TileAccessory obstacle in obstacles) {
				//if we need to create the list first
				TileType tileType = obstacle.goesOnTileType;
				if(!obstaclePool[tileSet].ContainsKey(tileType)) {
					obstaclePool[tileSet].Add(tileType, new List<TileAccessory>());
				}
				//create the number of obstacles we need
				for(int i = 0; i < obstacle.numberToPool; i++) {
					PrintDebug("adding prefab " + obstacle.name + " in " + tileSet +" for " + tileType);
					TileAccessory newObstacle = Instantiate(obstacle) as TileAccessory;
					newObstacle.name = obstacle.name;
					obstaclesAdded++;
					ReturnObstacle(newObstacle);//call for cleanup
					if (obstaclesAdded % PREFABS_PER_BATCH == 0) {
						yield return null;
					}
				}
			}
		}
	}

	#endregion
	
	#region Public Tile and Obstacle Methods

	//Get a tile that matches the tileSet and tileType and remove it from the pool.
    public Tile RemoveTileByType(TileSet tileSet, TileType tileType)
    {
        PrintDebug("RemoveTileByType( " + tileSet + " , " + tileType + " )");
        TileType expectedTileType = tileType;

        if (tileSet == TileSet.Road)
        {
            if (tileType == TileType.StumbleCenter
				|| tileType == TileType.CarRow
				|| tileType == TileType.FastTurn
				|| tileType == TileType.StumbleSide
				|| tileType == TileType.TutorialTrigger)
            {
                tileType = TileType.Straight;
            }
            else if (tileType == TileType.JumpLeanAvoidDeath && UnityEngine.Random.value > 0.66)
            {
                tileType = TileType.Straight;
            }
        }
        else if (tileSet == TileSet.Roof)
        {
            if (tileType == TileType.JumpSlideAvoidDeath || tileType == TileType.SlideAvoidDeath || tileType == TileType.StumbleCenter)
            {
                tileType = TileType.Straight;
            }
        }
        else if (tileSet == TileSet.Yard)
        {
            if (tileType == TileType.JumpSlideAvoidDeath
				|| tileType == TileType.JumpLeanAvoidDeath
				|| tileType == TileType.StumbleCenter
				|| tileType == TileType.Straight
				|| tileType == TileType.StumbleSide
				|| tileType == TileType.SlideAvoidDeath)
            {
                tileType = TileType.Straight;
            }
        }

		if (!tilePool.ContainsKey (tileSet)) {
			PrintDebug("Missing tileSet:" + tileSet);
			return null;
		}
		if (!tilePool[tileSet].ContainsKey (tileType)) {
			PrintDebug("Missing tileType:" + tileType + " for tileSet:" + tileSet);
			return null;
		}
		if (tilePool[tileSet][tileType].Count <= 0) {
			PrintDebug("Exhausted tileType:" + tileType + " for tileSet:" + tileSet);
			return null;
		}
		int tileIndex = UnityEngine.Random.Range(0, tilePool[tileSet][tileType].Count);
		Tile newTile = tilePool[tileSet][tileType][tileIndex];
		tilePool[tileSet][tileType].Remove(newTile);

        if (tileType != expectedTileType || (tileType != TileType.Exclude && tileSet == TileSet.Yard))
        {
            if (expectedTileType != TileType.FastTurn && expectedTileType != TileType.Turn)
            {
                needsAccessoryAdded = true;
            }
            if (expectedTileType == TileType.SlideAvoidDeath || expectedTileType == TileType.JumpSlideAvoidDeath)
            {
                newTile.slide = true;
            }
            newTile.currentType = expectedTileType;
        }

        return newTile;
    }

    //get a tile that matched a certain format and remove it from the pool.
    public Tile RemoveTileWithQualities(TileSet tileSet, TileFormat tileFormat = TileFormat.any, string tileName = "", bool allowTurns = true, bool prevTileWasObstacle = false, bool prevTileStumble = false)
	{
		int giveUpCount = 0;
		needsAccessoryAdded = false; // set anew by the tile drawn below
		Tile newTile = null;
		while (newTile == null) {
			//prevent endless loops
			if ((giveUpCount++) > 100) {
				break;
			}
			if (tileFormat == TileFormat.specific) {
				//By Name
				if (!tilePool.ContainsKey (tileSet)) {
					PrintDebug("Missing tileSet:" + tileSet);
					return null;
				}
				foreach (TileType key in tilePool[tileSet].Keys) {
					List<Tile> tileList = tilePool[tileSet][key];
					newTile = null;
					int i = 0;
					for (; i < tileList.Count; i++) {
						if (tileName == tileList[i].name) {
							break;
						}
					}
					if (i < tileList.Count) {
						newTile = tileList[i];
						tileList.RemoveAt(i);
						break;
					}
				}
				if (newTile == null) {
					PrintDebug("No tile by the name of " + tileName + " found for tileSet:" + tileSet);
				}
				break;
			}
			//By tileType
			TileType tileType = TileWeightManager.GetInstance.GetTileType(tileSet, tileFormat, allowTurns, prevTileWasObstacle);//send whether the prev tile was an obstacle. 
			newTile = RemoveTileByType(tileSet, tileType);
			if (newTile == null) {
				PrintDebug("Unable to Remove tile of type:" + tileType + " with format " + tileFormat + "...will re-attempt");
			}
		}
		if (newTile == null) {
			if (tileFormat != TileFormat.any) {
				PrintDebug("SERIOUS PROBLEM!! Unable to Remove tile with format " + tileFormat + "...exhaused attempts...trying again having ANY format...");
				return RemoveTileWithQualities(tileSet, TileFormat.any, tileName, allowTurns, prevTileWasObstacle, true);//try again asking for ANY format
			} else {
				PrintDebug("SERIOUS PROBLEM!! Unable to Remove tile having ANY format...we're screwed, dude");
				return null;//something is wrong
			}
		}

		if (!newTile.forbidAccessory && needsAccessoryAdded) {
			//if the last tile was NOT an obstacle OR
			//the last tile was an obstacle,
			//AND the current tile type is stumble side for Roads, AND the current tile was NOT a stumble tile
			//do the swap to something easier (since now the current tile is StumbleSide, AND we are in the ROAD
			if (!prevTileWasObstacle || newTile.currentType == TileType.StumbleSide && newTile.myTileSet == TileSet.Road && !prevTileStumble) {
				TileAccessory obstacle = RemoveObstacle(tileSet, newTile.currentType);
				if (obstacle != null) {
					AddAccessoryToTile(newTile, obstacle);
				} else {
					newTile.currentType = newTile.myType;
				}
			}
		}

		if (newTile.ringGroup) {
			newTile.ringGroup.On();
		}
		return newTile;
	}
	
	//Get a tile back after it is finished doing its thing in the world.
	public Tile ReturnTile(Tile returnTile) {
		Tile tileToRelease = ShowerBeforePool(returnTile);
		tilePool[returnTile.myTileSet][returnTile.myType].Add(returnTile);
		return tileToRelease;
	}
	
	//Get an obstacle back after it is finished doing its thing in the world.
	public void ReturnObstacle (TileAccessory returnObstacle) {
		returnObstacle.BroadcastMessage("OnPoolReturn", SendMessageOptions.DontRequireReceiver);
		obstaclePool[returnObstacle.tileSet][returnObstacle.goesOnTileType].Add(returnObstacle);
		returnObstacle.transform.parent = transform;
		returnObstacle.transform.localPosition = Vector3.zero;
	}
	
	#endregion
	
	#region Private Recycling Methods

	private Tile ShowerBeforePool (Tile dirtyTile) {
		//turn off the ring
		if (dirtyTile.ringGroup) { 
			ReturnRingGroup(dirtyTile.ringGroup);
			dirtyTile.ringGroup = null;
		}
		//reset current tile type
		dirtyTile.currentType = dirtyTile.myType;
		//if there is an obstacle, return it.
		if (null != dirtyTile.accessory)
		{
			dirtyTile.obstacle = false;
			ReturnObstacle(dirtyTile.accessory);
			dirtyTile.accessory = null;
		}
		//call object cleanup to remove wallets, etc
		dirtyTile.BroadcastMessage("OnPoolReturn", SendMessageOptions.DontRequireReceiver);

		//reset surroundings to be off, until the tile is used again.
		foreach (Renderer rend in dirtyTile.sceneryObjects)
		{
			if (null != rend)
			{
				rend.enabled = false;
			}
		}

		//Detach objects.
		dirtyTile.transform.parent = transform;
		dirtyTile.transform.localPosition = Vector3.zero;
		
		Tile returnNextTile = dirtyTile.nextTile;
		
		if (null != returnNextTile) {
			dirtyTile.nextTile = null;
		}
		return returnNextTile;
	}
	
	#endregion
	
	#region Private Obstacle Getter
	
	public TileAccessory RemoveObstacle (TileSet tileSet, TileType tileType, string accessoryName = "") {
		if (!obstaclePool.ContainsKey(tileSet)) {
			PrintDebug("Missing Obstacles for tileSet:" + tileSet);
			return null;
		}
		if (!obstaclePool[tileSet].ContainsKey(tileType)) {
			PrintDebug("Missing Obstacles for tileType:" + tileType + " for tileSet:" + tileSet);
			return null;
		}
		if (obstaclePool[tileSet][tileType].Count <= 0) {
			PrintDebug("Exhausted Obstacles for  tileType:" + tileType + " for tileSet:" + tileSet);
			return null;
		}
		TileAccessory newObstacle = null;
		if (!string.IsNullOrEmpty (accessoryName)) {
			foreach (TileAccessory accessory in obstaclePool[tileSet][tileType]) {
				if (accessory.name == accessoryName){
					newObstacle = accessory;
				}
			}
		} else {
			int obstacleIndex = UnityEngine.Random.Range(0, obstaclePool[tileSet][tileType].Count);
			newObstacle = obstaclePool[tileSet][tileType][obstacleIndex];
		}
		if (null == newObstacle) {
			PrintDebug("Obstacle not found for set " + tileSet + " having type " + tileType);
			return null;
		}
		if (!newObstacle.GetIsInPool ()) {
			PrintDebug("Obstacle:" + newObstacle.name + " was found for set " + tileSet + " having type " + tileType + "but it thinks its not in the pool");
			return null;
		}
		//special case for if the player has the beehivehead.
		if (newObstacle.name.Contains("Beehive") && Singleton<PlayerController>.GetInstance.beehiveHead)
		{
			PrintDebug("Skipping Beehive obstacle");
			return null;
		}
		obstaclePool[tileSet][tileType].Remove(newObstacle);
		
		return newObstacle;
	}
	
	#endregion
	
	#region Decorator Methods
	
	public void AddAccessoryToTile (Tile tile, TileAccessory obstacle) {
		obstacle.transform.parent = tile.transform;
		//if its a slider track it for slidecolliderremoval
		if (obstacle.slideCollider != null)
		{
            tile.blockingObject = obstacle.transform;
            tile.slideCollider = obstacle.slideCollider;
        }
		//get random position
		Vector3 goesHere = obstacle.possiblePlacements [UnityEngine.Random.Range(0, obstacle.possiblePlacements.Count)];
		obstacle.transform.localPosition = goesHere;
		obstacle.transform.localRotation = Quaternion.identity;
		tile.accessory = obstacle;
		tile.obstacle = true;
	}
	
	public void ReturnRingGroup (RingGroup ringGroup) {
		ringGroup.transform.parent = transform;
		ringGroup.transform.localPosition = Vector3.zero;
		ringGroup.transform.rotation = Quaternion.identity;
		ringGroup.Off();
	}
	
	public RingGroup RemoveRingGroup () {
		foreach (RingGroup ringGroup in ringGroupPool) {
			if (!ringGroup.on) {
				return ringGroup;
			}
		}
		return null;
	}
	
	#endregion
}
