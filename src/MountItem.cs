/*
 * Consumable mount item; when its mountUpgrade is maxed, IsBuyable returns false.
 */
using UnityEngine;

public class MountItem : ConsumableItem {
	public UpgradeItem mountUpgrade;
	public PowerupManager.PowerupType mountType;
}
