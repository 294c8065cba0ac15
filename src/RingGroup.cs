/*
 * Manages a group of collectible rings on a tile: showing or hiding them, resetting their
 * positions, optionally raising them into a jump arc, and giving each a random value and mesh
 * based on upgrade level and distance run.
 */
using UnityEngine;
using System.Collections.Generic;

public class RingGroup : CommonBehaviour{
	public enum RingLayout {
		NoRings = 0,
		OnlyFlat = 1,
		OnlyJump = 2,
		FlatAndJump = 3
	}
	/// <summary>
	/// Local y of jump rings, in the tile's space.
	/// </summary>
	private const float FLAT_Y = 0.5f;
	private const float JUMP_BASE_Y = 1.5f;
	private const float JUMP_INCR_Y = 0.8f; // results in a jump arc of 1.5,2.3,3.1,2.3,1.5 for 5 rings

	private Collider[] colliders;
	private MeshRenderer[] renderers;
	[HideInInspector]
	public List<Ring> rings;
	[HideInInspector]
	public List<Mesh> meshes;
	[HideInInspector]
	public List<Vector3> startPositions;
	[HideInInspector]
	public bool on;
	
	public Mesh bronzeCoin;
	public Mesh silverCoin;
	public Mesh goldCoin;
	public Mesh bronzeGnome;
	public Mesh silverGnome;
	public Mesh goldGnome;
	
	private Mesh bronze;
	private Mesh silver;
	private Mesh gold;
	public string ringType = "default";
	
	public static bool RingLayoutIncludesJump(RingLayout layout)
	{
		return layout == RingLayout.FlatAndJump || layout == RingLayout.OnlyJump;
	}

	/// <summary>
	/// Children without a Ring script are logged and skipped, so rings, meshes and startPositions
	/// share the same indices.
	/// </summary>
	private void Awake() {
		renderers = GetComponentsInChildren<MeshRenderer>();
		colliders = GetComponentsInChildren<Collider>();
		foreach(Transform t in transform) {
			Ring ring = t.GetComponent<Ring>();
			if(ring != null) {
				rings.Add(ring);
			} else {
				UtilScript.LogError("Ring is missing Ring script on group: " + t.parent.name + " and tile: " + t.parent.parent);
				continue;
			}
			meshes.Add((t.GetComponentInChildren(typeof(MeshFilter)) as MeshFilter).mesh);
			startPositions.Add(t.localPosition);
		}
	}
	
	/// <summary>
	/// Hides and disables every renderer and collider in the group and stops its sparkle.
	/// </summary>
	public void Off() {
		foreach(MeshRenderer r in renderers) {
			r.enabled = false;
		}
		
		foreach(Collider c in colliders) {
			c.enabled = false;
		}
		on = false;
		
		GemParticleManager particleInstance = GemParticleManager.instance;
		if ( particleInstance )
		{
			foreach( Transform t in transform )
			{
				particleInstance.gemsToSparkle.Remove( t );
			}
		}
		
		UtilScript.SetLayerRecursively( gameObject, 11 );
	}
	
	/// <summary>
	/// The equipped Fun item picks gnome meshes or coin meshes before RandomizeRingValue assigns
	/// them.
	/// </summary>
	public void On() {
		//figure out what type of ring to show here
		if(InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Fun) != null) {
			string equippedFun = InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Fun).productKey;
			if(equippedFun == "gnomeRing") {
				ringType = equippedFun;
			} else {
				ringType = "default";
			}
		} else {
			ringType = "default";	
		}
		
		if(ringType == "gnomeRing") {
			bronze = bronzeGnome;
			silver = silverGnome;
			gold = goldGnome;
		} else {
			bronze = bronzeCoin;
			silver = silverCoin;
			gold = goldCoin;
		}
		
		// Clears any collection still in progress for this group before its rings are reset.
		RingCollect.GetInstance.EarlyAbortRingGroupCollect(this);
		foreach(MeshRenderer mr in renderers) {
			mr.enabled = true;
		}
		
		foreach(Collider c in colliders) {
			c.enabled = true;
		}
		
		int index = 0;
		// Restores positions that a collection or layout may have moved.
		foreach(Ring r in rings) {
			r.collected = false;
			r.movedToHud = false;
			r.transform.localPosition = startPositions[index++];
		}
		
		on = true;
		
		GemParticleManager particleInstance = GemParticleManager.instance;
		if ( particleInstance )
		{
			foreach( Transform t in transform )
			{
				particleInstance.gemsToSparkle.Add( t );
			}
		}
		
		RandomizeRingValue();
		UtilScript.SetLayerRecursively( gameObject, 12 );
	}
	
	/// <summary>
	/// Rings past the fifth keep going down: index 5 gets 1.5 − 0.8 = 0.7.
	/// </summary>
	public void ApplyLayout(RingLayout layout) {
		// For now it is ONLY jump , no flat at all!
		if(layout == RingLayout.OnlyJump) {
			for(int index = 0; index < rings.Count; index++) {
				float y = JUMP_BASE_Y;
				if(index <= 1) {
					y += index * JUMP_INCR_Y;
				} else if(index >= 2) {
					y +=(4-index) * JUMP_INCR_Y;
				}
				Ring r = rings[index];
				Vector3 pos = r.transform.localPosition;
				pos.y = y;
				r.transform.localPosition = pos;
			}
		}
	}

	/// <summary>
	/// Sets each ring's value and mesh from the triple-value-coin upgrade level and the player's
	/// distance.
	/// </summary>
	private void RandomizeRingValue() {
		PlayerController player = Singleton<PlayerController>.GetInstance;

		int dist_2x = FetchSettings.GetInstance.GetSetting<int>(GameValues.INITIAL_DIST_TO_DOUBLE, "powerupSettings","initialDistanceToDouble");
		int dist_3x = FetchSettings.GetInstance.GetSetting<int>(GameValues.INITIAL_DIST_TO_TRIPLE, "powerupSettings","initialDistanceToTriple");
		int upgradeLevel = InventoryManager.instance.GetItemCount(InventoryManager.UpgradeableType.TripleValueCoins);
		if(upgradeLevel != 0) {
			float upgradeValue = InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.TripleValueCoins);
			// At levels 1–2, the upgrade value becomes the distance after which silver can appear.
			if(upgradeLevel < 3) { //all coins count as 2x when triple value coins is level 1 or 2
				dist_2x = (int)upgradeValue;
			} else { //when triple value coins is upgraded to level 3
				dist_2x = FetchSettings.GetInstance.GetSetting<int>(GameValues.MIN_DIST_TO_DOUBLE, "powerupSettings","minDistanceToDouble");
				dist_3x = (int)upgradeValue;
			}
		}
		
		int prizeWheelMultiplier = KeychainPrefs.GetInt("SpinPrizeGemMultiplier.multiplier", 1);
		foreach(Ring r in rings) {
			Mesh meshToSet = null;
			float val = UnityEngine.Random.value;
			if(upgradeLevel == 0) {
				r._value = GameValues.BRONZE_VALUE;
				meshToSet = bronze;
			} else if(upgradeLevel <= 2) {
				if(val < .5f && player.Distance > dist_2x) {
					r._value = GameValues.SILVER_VALUE;
					meshToSet = silver;
				} else {
					r._value = GameValues.BRONZE_VALUE;
					meshToSet = bronze;
				}
			} else {
				// Past the gold distance, the roll splits at 0.33 and 0.66, giving bronze, silver
				// or gold at close to a third each.
				if(player.Distance > dist_3x) {
					if(val < .33f) {
						r._value = GameValues.BRONZE_VALUE;
						meshToSet = bronze;
					} else if(val < .66f) {
						r._value = GameValues.SILVER_VALUE;
						meshToSet = silver;
					} else {
						r._value = GameValues.GOLD_VALUE;
						meshToSet = gold;
					}
				} else if(player.Distance > dist_2x) {
					if(val < .5f) {
						r._value = GameValues.SILVER_VALUE;
						meshToSet = silver;
					} else {
						r._value = GameValues.BRONZE_VALUE;
						meshToSet = bronze;
					}
				} else {
					r._value = GameValues.BRONZE_VALUE;
					meshToSet = bronze;
				}
			}
			// The prize-wheel multiplier defaults to 1; for example, a silver value with a
			// multiplier of 2 doubles.
			r._value *= prizeWheelMultiplier;
			(r.transform.GetComponentInChildren(typeof(MeshFilter)) as MeshFilter).mesh = meshToSet;
		}
	}
}
