/*
 * Slide-up panel for the payout table: Activate places the back button and opens the panel, and
 * closing plays a button sound and unloads the list items half a second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PayoutPopupManager : SlideUpPanelScript
{
	public PayoutItemList payoutItemList;
	
	public Transform parentBackButton;
	
	public SpinToWinLights prizeLights;
	
	public override void Start () 
	{
		base.Start();
	}
	
	public void Activate()
	{
		// The back button takes parentBackButton's x and y and sits 0.5 lower in z than the list.
		backButton.transform.position = new Vector3(parentBackButton.position.x,parentBackButton.position.y, payoutItemList.transform.position.z - .5f);
		StartCoroutine(DelayLoadList());
		SetPanelActive(2.2f);
	}
	
	IEnumerator DelayLoadList()
	{
		yield return new WaitForSeconds(.5f);
	}
	protected override void PostActivateHook()
	{
	}
	
	protected override void CleanupOnClose()
	{
		GameHud.GetInstance.PlayButtonSound(); 
		StartCoroutine(DelayUnloadList());
	}
	
	IEnumerator DelayUnloadList()
	{
		yield return new WaitForSeconds(.5f);
		payoutItemList.UnloadListItems();
	}
	
	protected override void CheckButtonsForAvailability()
	{
	}
}
