/*
 * Picks tile types from distance-based or tile-set weight tables. SetDictionaryForDistance (Road
 * and StartingScene) and SetDictionaryForTileSet (Yard and Roof) select a WeightLookup.
 * LoadDictionary copies its named variables into the public tuning fields.
 * InitializeTileProbabilities turns its weights into categoryBox, which GetTileType samples. The
 * tables are built lazily from FetchTileWeights, and lastTileSet stops Yard and Roof tables from
 * being reloaded while the player stays in that set.
 */
using UnityEngine;
using System.Collections.Generic;

public class TileWeightManager : Singleton<TileWeightManager>
{
	
	#region Public Weight Variables
	//Controllable variables
	public int minStraight = 8;
	public int turnMax = 8;
	
	/// <summary>
	/// These defaults hold only until LoadDictionary finds the matching key; for example, a table
	/// with "PowerUps" overwrites powerupsPer1000m.
	/// </summary>
	public int powerupsPer1000m = 1;
	public int wadsOfCashPerMillion = 100;
	public int bucketsOfCashPerMillion = 1;
	public int minDistBeforePwrUp = 12; //count checked regardless of Random value (250% of max track length)
	public int maxDistBeforePwrUp = 750; //Random.value * 1500, so average is maxDistBeforePwrUp. 
	
	public int mountsPer1000m = 1;
	public int minDistBeforeMount = 12; //only use min. Just want to not allow mounts until player has a bit of distance on them.
	
	public int ringBalance = 50;
	public int noRings = 7;

	#endregion
	
	#region Private Fields
	//non controllable variables
	private TileType[] categoryBox;
	/// <summary>
	/// Holds the threshold at which the loaded road table should next change, not the threshold of
	/// the table in use.
	/// </summary>
	public int currentDictionary;
	private TileGenerator tileGenerator;
	
	/// <summary>
	/// Road tables are ordered by ascending distance threshold, and their last entry is
	/// int.MaxValue, so every distance falls into a band.
	/// </summary>
	private WeightLookup[] lookups;
	private WeightLookup yardLookup;
	private WeightLookup roofLookup;
	
	/// <summary>
	/// Remembers the set whose table was loaded last, so a Yard or Roof table loads only on entry
	/// to that set.
	/// </summary>
	private TileSet lastTileSet = TileSet.StartingScene;
	
	private bool haveLookups = false;
	#endregion
	
	/// <summary>
	/// Bundles a distance threshold with named tuning variables and per-TileType weights.
	/// </summary>
	private class WeightLookup
	{
		public int threshold;
		public Dictionary<string, int> variables;
		public Dictionary<TileType, int> weights;
		
		public WeightLookup(int threshold, Dictionary<string, int> variables, Dictionary<TileType, int> weights)
		{
			this.threshold = threshold;
			this.variables = variables;
			this.weights = weights;
		}
	}
	
	private void Awake()
	{
		if (SingletonFailure())
			return;
	}
	
	// Use this for initialization
	void Start()
	{
		// The generator is cached here, so SetDictionaryForDistance and SetDictionaryForTileSet
		// need Start to have run.
		tileGenerator = TileGenerator.GetInstance;
	}
	
	/// <summary>
	/// Builds the tables once; LoadDictionary clears haveLookups when it meets a null table, which
	/// forces a rebuild on the next call.
	/// </summary>
	private void PrepWeightLookups()
	{
		if (haveLookups)
			return;
		FetchTileWeights fetchTileWeights = FetchTileWeights.GetInstance;
		lookups = new WeightLookup[]
		{
			new WeightLookup (0, fetchTileWeights.variables0, fetchTileWeights.weights0),
			new WeightLookup (250, fetchTileWeights.variables250, fetchTileWeights.weights250),
			new WeightLookup (500, fetchTileWeights.variables500, fetchTileWeights.weights500),
			new WeightLookup (750, fetchTileWeights.variables750, fetchTileWeights.weights750),
			new WeightLookup (1000, fetchTileWeights.variables1000, fetchTileWeights.weights1000),
			new WeightLookup (1500, fetchTileWeights.variables1500, fetchTileWeights.weights1500),
			new WeightLookup (2000, fetchTileWeights.variables2000, fetchTileWeights.weights2000),
			new WeightLookup (2500, fetchTileWeights.variables2500, fetchTileWeights.weights2500),
			new WeightLookup (3000, fetchTileWeights.variables3000, fetchTileWeights.weights3000),
			new WeightLookup (4000, fetchTileWeights.variables4000, fetchTileWeights.weights4000),
			new WeightLookup (5000, fetchTileWeights.variables5000, fetchTileWeights.weights5000),
			new WeightLookup (int.MaxValue, fetchTileWeights.variables0, fetchTileWeights.weights0),
		};
		
		yardLookup = new WeightLookup(0, fetchTileWeights.variablesYard, fetchTileWeights.weightsYard);
		roofLookup = new WeightLookup(0, fetchTileWeights.variablesRoof, fetchTileWeights.weightsRoof);
		
		haveLookups = true;
	}
	
	/// <summary>
	/// Fills categoryBox with each type repeated by its weight, so a uniform draw picks types
	/// proportionally: {Straight:3, Turn:1} yields four slots, and Turn is drawn one time in four.
	/// </summary>
	public void InitializeTileProbabilities (Dictionary<TileType, int> categoryProbabilities, TileSet tileSet) {
		if(null == categoryProbabilities)
		{
			PrintDebug("categoryProbabilities is null");
			return;	
		}

		int probabilityLength = 0;
		foreach (KeyValuePair<TileType, int> values in categoryProbabilities) {
			probabilityLength += values.Value;
		}

		int boxIndex = 0;

		categoryBox = new TileType [probabilityLength];
		foreach (KeyValuePair<TileType, int> values in categoryProbabilities) {
			for (int i = 0; i < values.Value; i++)
			{
				categoryBox [boxIndex++] = values.Key;
			}
		}
	}
		
	/// <summary>
	/// GetTileType must run after InitializeTileProbabilities has filled categoryBox. With format
	/// any, it draws from categoryBox until a type passes every filter.
	/// </summary>
	public TileType GetTileType (TileSet tileSet, TileFormat tileFormat = TileFormat.any, bool allowTurns = true, bool prevTileObstacle = false) {
		TileType tileType;
		if (tileFormat == TileFormat.any) {
			int giveUpCount = 0;
			while (true) {
				// After 51 rejected draws, the method gives up, returns Straight and clears
				// preventTruck.
				if (giveUpCount++ > 50)
				{
					TileGenerator.GetInstance.preventTruck = false;//to prevent accidents
					return TileType.Straight;
				}
				int index = UnityEngine.Random.Range(0, categoryBox.Length);
				tileType = categoryBox [index];
				// Set transitions can only be drawn while on the Road.
				if (tileSet != TileSet.Road) 
				{
					if (tileType == TileType.ToRoof || tileType == TileType.ToYard) 
					{
						continue;
					}
				}
				if (tileType == TileType.Turn || tileType == TileType.ToRoof || tileType == TileType.ToYard) 
				{
					if (!allowTurns) {
						continue;
					}
				}
				if (tileType == TileType.Exclude) {
					continue;
				}
				// Transitions are also refused unless the generator's roadCounter is negative.
				if (tileType == TileType.ToRoof || tileType == TileType.ToYard) {
					if (TileGenerator.GetInstance.roadCounter >= 0) {
						continue;
					}
				}
				// Slide obstacles are refused on the Road while preventTruck is set.
				if ((tileType == TileType.JumpSlideAvoidDeath || tileType == TileType.SlideAvoidDeath) && (TileGenerator.GetInstance.currentTileSet == TileSet.Road
					&& TileGenerator.GetInstance.preventTruck == true)) {
					continue;
				}
				// Any accepted draw clears preventTruck, so the block lasts for one pick.
				TileGenerator.GetInstance.preventTruck = false;
				break;
			}
		} else if (tileFormat == TileFormat.trench) {
			tileType = TileType.PitRow;
		} else if (tileFormat == TileFormat.straight) {
			// Random.value is in [0,1], so a straight request on the Road becomes StumbleSide
			// about 30% of the time, and only when no straights are forced, no tutorial or main
			// menu is active and the previous tile was no obstacle.
			if (UnityEngine.Random.value > 0.7 && (tileSet == TileSet.Road) && TileGenerator.GetInstance.forceStraights<= 0 && !TileGenerator.GetInstance.tutorialActive
					&& !GameHud.GetInstance.inMainMenu && !prevTileObstacle) {//make the first tile of a flat sidestumble
				tileType = TileType.StumbleSide;
			} else {
				tileType = TileType.Straight;
			}
		} else if (tileFormat == TileFormat.turn) {
			tileType = TileType.Turn;
		} else {
			tileType = TileType.CarRow;
		}
		return tileType;
	}
	
	//returns the current dictionary for this distance. 
	public int SetDictionaryForDistance(int currDistance) {
		if (tileGenerator.currentTileSet == TileSet.Road || tileGenerator.currentTileSet == TileSet.StartingScene) {
			PrepWeightLookups();
			if(!haveLookups)
			{
				return currDistance;
			}
		
			for(int i = 1; i < lookups.Length; i++) {
				if(lookups[i].threshold < currDistance) continue;
				LoadDictionary(tileGenerator, lookups[i-1]);
				InitializeTileProbabilities(lookups[i-1].weights, TileSet.Road);
				currentDictionary = lookups[i].threshold;
				return currentDictionary;
			}
		
			currentDictionary = int.MaxValue;
			return currentDictionary;
		}
		return 0;
	}
	
	/// <summary>
	/// Decides from tileGenerator.currentTileSet, and reloads only on a change of set.
	/// </summary>
	public void SetDictionaryForTileSet(TileSet tileSet) {

		PrepWeightLookups();

		if (tileGenerator.currentTileSet == TileSet.Yard && lastTileSet != TileSet.Yard) {
			LoadDictionary(tileGenerator, yardLookup);
			InitializeTileProbabilities(yardLookup.weights, TileSet.Yard);
		} else if (tileGenerator.currentTileSet == TileSet.Roof && lastTileSet != TileSet.Roof) {
			LoadDictionary(tileGenerator, roofLookup);
			InitializeTileProbabilities(roofLookup.weights, TileSet.Roof);
		}
	}
	
	/// <summary>
	/// LoadDictionary copies only the keys present in the table, so missing ones keep the values
	/// from the previous table.
	/// </summary>
	private void LoadDictionary(TileGenerator gen, WeightLookup weightLookup) {
		if (weightLookup == null || weightLookup.variables == null)
		{
			haveLookups = false;
			return;
		}
		if (weightLookup.variables.ContainsKey("MinStraight")) {
			minStraight = weightLookup.variables["MinStraight"];
		}
		if (weightLookup.variables.ContainsKey("PowerUps")) {
			powerupsPer1000m = weightLookup.variables["PowerUps"];
		}
		if (weightLookup.variables.ContainsKey("PowerUpMinDist")) {
			minDistBeforePwrUp = weightLookup.variables["PowerUpMinDist"];
		}
		if (weightLookup.variables.ContainsKey("WadsOfCashPerMillion")) {
			wadsOfCashPerMillion = weightLookup.variables["WadsOfCashPerMillion"];
		}
		if (weightLookup.variables.ContainsKey("BucketsOfCashPerMillion")) {
			bucketsOfCashPerMillion = weightLookup.variables["BucketsOfCashPerMillion"];
		}
		if (weightLookup.variables.ContainsKey("PowerUpMaxDist")) {
			maxDistBeforePwrUp = weightLookup.variables["PowerUpMaxDist"];
		}
		if (weightLookup.variables.ContainsKey("Mounts")) {
			mountsPer1000m = weightLookup.variables["Mounts"];
		}
		if (weightLookup.variables.ContainsKey("MountMinDist")) {
			minDistBeforeMount = weightLookup.variables["MountMinDist"];
		}
		if (weightLookup.variables.ContainsKey("RingCenterRatio")) {
			ringBalance = weightLookup.variables["RingCenterRatio"];
		}
		if (weightLookup.variables.ContainsKey("NoRingRun")) {
			noRings = weightLookup.variables["NoRingRun"];
		}
		// Recording Road here too means that a later move to Yard or Roof reloads that set's
		// table.
		lastTileSet = tileGenerator.currentTileSet;
	}
}
