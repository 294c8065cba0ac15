/*
 * Equipable item with a streaker name; it reports the Streaker equip type.
 */
using UnityEngine;

public class StreakerItem : EquipableItem {
	public string streakerName;

	public override StoreManager.EquipType equipType ()
	{
		return StoreManager.EquipType.Streaker;
	}
}
