/*
 * Overrides the back button to deactivate the whole popup panel hierarchy.
 */
using UnityEngine;

public class InAppPopupManager : StorePopupManager
{
	public override void BackButtonOnClick()
	{
		panelParentRoot.SetActiveRecursively(false);
	}
}
