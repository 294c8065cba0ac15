/*
 * Bucks counter with a button that opens the store on the currency categories. The label is filled
 * at start, refreshed on enable and registered with the inventory for updates.
 */
using UnityEngine;

public class BucksWidget : MonoBehaviour {
	public UIButton moreBucksButton;
	public UILabel bucksCountText;
	public StorePopupManager inAppStore;
	
	public string origin;

	void Start() {
		UIButtonMessage buttonMessage = moreBucksButton.gameObject.AddComponent<UIButtonMessage>();
		buttonMessage.target = gameObject;
		buttonMessage.functionName = "BucksButtonOnClick";
		buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
		
		bucksCountText.text = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Bucks).ToString();
		
		// Start assumes the inventory already exists, unlike OnEnable, which checks for it.
		InventoryManager.instance.RegisterConsumableText(InventoryManager.ComsumableType.Bucks, bucksCountText);
	}

  void OnEnable() {
    if (InventoryManager.instance != null) {
			bucksCountText.text = InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Bucks).ToString();
    }
  }
  
	void BucksButtonOnClick() {
		// A tap while the store already shows Bucks does nothing: no sound and no reopen.
		if (inAppStore.ShowingCategory("Bucks")) {
			return;
		}
		GameHud.GetInstance.PlayButtonSound();
		inAppStore.ActivateWithSubCategory(origin, 
			new string[]{"Bucks", "No Ads", "Special Offers", "Starter Bundles"}, 
			-1.5f, false);
	}
}
