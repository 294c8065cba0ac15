/*
 * Shows the count of one consumable type by registering its label with InventoryManager, and makes
 * a click on this object open the in-app currency popup for that same type.
 */
using UnityEngine;

public class ConsumablesWidgetNGUI : MonoBehaviour {
	
	public UILabel countText;	
	
	public InventoryManager.ComsumableType consumableType;
	
	public string origin;
	
	void Awake () {
	}
	
	// Use this for initialization
	void Start () {
		InventoryManager.instance.RegisterConsumableText(consumableType, countText);	
		UIButtonMessage message = this.gameObject.AddComponent<UIButtonMessage>();
		message.target = gameObject;
		message.functionName = "OpenInAppPanel";
		message.trigger = UIButtonMessage.Trigger.OnClick;
	}
	
	public void OpenInAppPanel()
	{
	    GameHud.GetInstance.inAppStorePopup.ActivateForCurrency("Spinner", this.consumableType);
	}
}
