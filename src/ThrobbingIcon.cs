/*
 * Keeps every tappable icon in a shared static list so a throb can be started on one icon or
 * stopped on all of them. A throb records the icon's current scale as its rest scale and sets an
 * oscillation budget. Stopping restores that scale and sets the tag back to myTag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ThrobbingIcon : MonoBehaviour {
	
	public bool isThrobbing;
	
	public string myTag;
	
	public Vector3 startScale = new Vector3(1f,1f,1f);
	private int oscillations;
	private int currOscillation;

	/// <summary>
	/// Icons join in Start and leave in OnDestroy, so StopAllThrobs only reaches icons that are
	/// still alive.
	/// </summary>
	static private List<ThrobbingIcon> allThrobbables = new List<ThrobbingIcon>();

	void Start()
	{
		transform.gameObject.tag = "THROB";//this is so that we know what to raycast against when we tap something
		startScale = transform.localScale;
		allThrobbables.Add(this);
	}

	void OnDestroy()
	{
		StopThrob();
		allThrobbables.Remove(this);
	}



	static public void StopAllThrobs()
	{
		foreach (ThrobbingIcon throb in allThrobbables)
		{
			throb.StopThrob();
		}
	}


	void Update() {
		
	}
	
	//throb the icon
	public void Throb(float duration, float speed, float throbSize){
		StopThrob();
		startScale = transform.localScale;
		// Fractions are truncated: speed 3 and duration 2.5 give 7 oscillations.
		oscillations = (int)(speed * duration);
		currOscillation = 0;
		if (!isThrobbing)
		{
			isThrobbing = true;
			DoThrob();
		}
		else
		{
			UtilScript.LogError("Already throbbing?!");
		}
		
	}
	
	//stop throbbing
	public void StopThrob()
	{
		if (!isThrobbing) return;
		// A counter past any budget makes the oscillation check in DoThrob fail.
		currOscillation = 9999;
		transform.localScale = startScale;
		gameObject.tag = myTag;
		DoThrob();
	}
	
	void DoThrob()
	{
		try
		{
			if (gameObject != null && transform != null && (currOscillation < oscillations || transform.localScale.x != startScale.x))
			{	
			}
			else
			{
				transform.localScale = startScale;
				isThrobbing = false;
			}
		}
		catch(Exception ex)
		{
			UtilScript.Log(ex.Message);
		}
	}
	
	void ResetScale()
	{
		isThrobbing = false;
		transform.localScale = startScale;
	}
}
