/*
 * Shows a store item's name and description in a simple list row.
 */
using UnityEngine;

public class StoreListItem : MonoBehaviour {
	public UILabel itemName;
	public UILabel itemDesc;
	
	void Awake() {
		
	}
	
	public void SetStoreItem(StoreItem details) {
		itemName.text = details.productName;
		itemDesc.text = details.productDesc;
	}
}
