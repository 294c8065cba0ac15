/*
 * Store item that grants a number of one consumable type; Awake marks it as consumable.
 */
using UnityEngine;

public class ConsumableItem : StoreItem {
	public InventoryManager.ComsumableType consumableType;
	public int numberOfConsumables;
	
	void Awake()
	{
		isConsumable = true;
	}
}
