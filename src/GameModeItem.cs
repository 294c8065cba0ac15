/*
 * Describes a game mode as an equipable store item, with its speed, stumble, multiplier and
 * obstacle min/max settings. Every getter first looks for an entry for myGameMode in
 * FetchPrices.gameModeDetails. If one exists, the value comes from that entry; if not, it comes
 * from the field set on the asset. A table entry therefore replaces all of a mode's values at
 * once, never just single fields.
 */
using UnityEngine;

public class GameModeItem : EquipableItem {
	/// <summary>
	/// Key into FetchPrices.gameModeDetails; every getter looks up its entry by this value.
	/// </summary>
	public enum GameMode {
		Normal,
		Hard,
		Insane,
		Experienced
	};
	
	public GameMode myGameMode;
	/// <summary>
	/// Fallback values, returned only when gameModeDetails has no entry for myGameMode.
	/// </summary>
	public int startDistance;
	public float multiplier;
	public float startSpeed;
	public float speedIncrease;
	public float speedMax;
	public float stumbleReduction;
	public float stumbleRecovery;
	/// <summary>
	/// Min and max pairs for each obstacle kind. Both getters of a pair check the same table entry,
	/// so unless the table changes between the two calls, a pair never mixes table values with
	/// field values.
	/// </summary>
	public int yardMin;
	public int yardMax;
	public int roofMin;
	public int roofMax;
	public int carMin;
	public int carMax;
	public int trenchMin;
	public int trenchMax;
	
	public override StoreManager.EquipType equipType() {
		return StoreManager.EquipType.GameMode;
	}
	
	/// <summary>
	/// For example, if the table holds an entry for Hard with startDistance 500, a Hard item
	/// returns 500 whatever its own field says. A mode with no entry returns the field.
	/// </summary>
	public int GetStartDistance() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].startDistance;
		}
		return startDistance;
	}
	
	public float GetMultiplier() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].multiplier;
		}
		return multiplier;
	}
	
	public float GetStartSpeed() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].startSpeed;
		}
		return startSpeed;
	}
	
	public float GetSpeedIncrease() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].speedIncrease;
		}
		return speedIncrease;
	}
	
	public float GetSpeedMax() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].speedMax;
		}
		return speedMax;
	}
	
	public float GetStumbleReduction() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].stumbleReduction;
		}
		return stumbleReduction;
	}
	
	public float GetStumbleRecovery() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].stumbleRecovery;
		}
		return stumbleRecovery;
	}
	
	public int GetYardMin() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].yardMin;
		}
		return yardMin;
	}
	
	public int GetYardMax() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].yardMax;
		}
		return yardMax;
	}
	
	public int GetRoofMin() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].roofMin;
		}
		return roofMin;
	}
	
	public int GetRoofMax() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].roofMax;
		}
		return roofMax;
	}
	
	public int GetCarMin() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].carMin;
		}
		return carMin;
	}
	
	public int GetCarMax() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].carMax;
		}
		return carMax;
	}
	
	public int GetTrenchMin() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].trenchMin;
		}
		return trenchMin;
	}
	
	public int GetTrenchMax() {
		if (FetchPrices.gameModeDetails.ContainsKey(myGameMode)) {
			return FetchPrices.gameModeDetails[myGameMode].trenchMax;
		}
		return trenchMax;
	}
}
