/*
 * Equipable store item that always reports the Fun equip type.
 */
using UnityEngine;

public class FunItem : EquipableItem {
	public override StoreManager.EquipType equipType ()
	{
		return StoreManager.EquipType.Fun;
	}
}
