/*
 * Equipable store item that always reports the Censor equip type.
 */
using UnityEngine;

public class CensorItem : EquipableItem {
	public override StoreManager.EquipType equipType ()
	{
		return StoreManager.EquipType.Censor;
	}
}
