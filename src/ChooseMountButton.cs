/*
 * Button for one mount in the selection panel. It shows the mount's icon and an owned-count badge,
 * and asks the HUD to select the mount when tapped.
 */
using UnityEngine;
using System.Collections;

public class ChooseMountButton : MonoBehaviour {
	
	private MountItem mount;
	public UITexture buttonIconSprite;
	public BadgeScript badge;

	public void InitWithMount(MountItem aMount) {
		mount = aMount;
		
		if (aMount.buttonIcon != null && buttonIconSprite != null) {
			buttonIconSprite.mainTexture = aMount.buttonIcon;
		}
		// A maxed upgrade leaves the badge uninitialized.
		if(aMount.mountUpgrade != null && aMount.mountUpgrade.IsMaxed())
		{}
		else
		{
			badge.Initialize(InventoryManager.instance.GetItemCount(aMount.productKey));
		}
	
		UIButtonMessage buttonMessage = gameObject.AddComponent<UIButtonMessage>();
		buttonMessage.target = gameObject;
		buttonMessage.functionName = "SelectButtonOnClick";
		buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
	}

	private void SelectButtonOnClick() {
    // Taps are ignored once any mount is selected.
    if (!GameHud.GetInstance.mountSelected) {
			GameHud.GetInstance.MountClicked(mount);
    }
  }

	public IEnumerator ZoomIn(Vector3 endPosition)
	{
		yield return null;
	}
}
