/*
 * Builds the payout list by instantiating a PayoutButton prefab for each spin prize that is not
 * NOTHING, and tears it down by deactivating and detaching the children.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class PayoutItemList : MonoBehaviour
{
	bool isLoading;
	UIDraggablePanel list;
	public UIButton backButton;
	
	// Use this for initialization
	public void Start()
	{
		list = GetComponent<UIDraggablePanel>();
		
		// Stopping by name first halts a load still running from an earlier Start, before the flag
		// is cleared and a new load begins.
		StopCoroutine("LoadListItemsAsync");
		isLoading = false;
		gameObject.SetActiveRecursively( true );
		StartCoroutine("LoadListItemsAsync");
	}

	public void UnloadListItems() 
	{
		// free up all those payout buttons
		gameObject.SetActiveRecursively(false);
		gameObject.transform.DetachChildren();
	}

	IEnumerator LoadListItemsAsync() {
		list.ResetPosition();
		backButton.isEnabled = false;
		
		if (isLoading) {
			yield break;
		}
		isLoading = true;
		
		GameObject prizeButtonPrefab = (GameObject)Resources.Load("PayoutButton");
		
		
		foreach( SpinPrize spinPrize in SpinnerManager.GetInstance.spinPrizes)
		{
			if(spinPrize.prizeCharacteristic == SpinPrizeCharacteristic.NOTHING)
			{
				continue;
			}
			PayoutButton prizeButton = NGUITools.AddChild(gameObject, prizeButtonPrefab).GetComponent<PayoutButton>();
			prizeButton.transform.localScale *= 1.25f;
			prizeButton.name = spinPrize.name + "Button";
			prizeButton.InitWith(spinPrize);
		}
		
		// The panel refresh, flag reset and grid reposition run only after every button has been
		// added.
		GetComponent<UIPanel>().Refresh();
		backButton.isEnabled = true;
		isLoading = false;
		list.ResetPosition();
		GetComponent<UIGridOffset>().Reposition();
	}
	

}
