/*
 * Base class for equipable items; each subclass reports the equip type it fills.
 */
using UnityEngine;

public abstract class EquipableItem : StoreItem {
	public float coinMultiplier;
	public float chanceForDollar;
	public float chanceForTrophy;

	public abstract StoreManager.EquipType equipType ();
}
