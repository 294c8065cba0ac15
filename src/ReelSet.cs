using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class ReelOutcome
{
	public String symbolName;
	public bool winning;
	
	public ReelOutcome(String symbolName, Boolean winning)
	{
		this.symbolName = symbolName;
		this.winning = winning;
	}
}

public class ReelSet : MonoBehaviour
{
	public float spinLatency = 0.28f;	// the tiny amount of time to stagger the start of the reels
	float startSpinTime = 0.0f;			// When the spinning started

	public Reel leftReel;				// The left column
	public Reel midReel;				// The middle column
	public Reel rightReel;				// The right column

	public UISlicedSprite leftHighlight;		// The highlight on the left
	public UISlicedSprite midHighlight;		// The highlight on the middle
	public UISlicedSprite rightHighlight;		// The highlight on the right
	
	ReelState reelSetState = ReelState.IDLE;	// Our current state
	List<ReelOutcome> winningSymbols;		// The list of symbols we want to stop on

	// Use this for initialization
	void Start()
	{
		LoadReels();
	}
	
	// Update is called once per frame
	void Update()
	{
		if(null == leftReel)
			return;
		if (leftReel.state == ReelState.FINISHED)
			midReel.bCanFinish = true;
		if (midReel.state == ReelState.FINISHED)
			rightReel.bCanFinish = true;

		if (leftReel.state == ReelState.FINISHED && midReel.state == ReelState.FINISHED && rightReel.state == ReelState.FINISHED)
		{	// We're done!
			leftReel.state = ReelState.IDLE;
			midReel.state = ReelState.IDLE;
			rightReel.state = ReelState.IDLE;
			SpinnerManager spinner = SpinnerManager.GetInstance;
			spinner.FinishSpin();
		}
		if (reelSetState == ReelState.IDLE)
		{	// Nothing for us to do
			return;
		}
		float now = Time.fixedTime;
		if (leftReel.state == ReelState.IDLE)
		{
			leftReel.bCanFinish = true;	// We're the first one, so we can't be held up
			leftReel.startSpin(now, winningSymbols[0]);
		}
		else if (midReel.state == ReelState.IDLE)
		{
			if (spinLatency < (now - startSpinTime))
			{
				midReel.bCanFinish = false;
				startSpinTime = now;
				midReel.startSpin(now, winningSymbols[1]);
			}
		}
		else if (rightReel.state == ReelState.IDLE)
		{
			if (spinLatency < (now - startSpinTime))
			{
				rightReel.bCanFinish = false;
				rightReel.startSpin(now, winningSymbols[2]);
				reelSetState = ReelState.IDLE;
			}
		}
	}
	
	public void ActivateHighlights()
	{
		if(winningSymbols[0].winning)
		{
			leftHighlight.gameObject.active = true;
	        StartCoroutine(FlashHighlight(leftHighlight));
		}
		if(winningSymbols[1].winning)
		{
			midHighlight.gameObject.active = true;
	        StartCoroutine(FlashHighlight(midHighlight));
		}
		if(winningSymbols[2].winning)
		{
			rightHighlight.gameObject.active = true;
	        StartCoroutine(FlashHighlight(rightHighlight));
		}
	}
	
	IEnumerator FlashHighlight(UISprite highlightObject)
	{
		while(true)
		{	
			highlightObject.gameObject.active = true;
			yield return new WaitForSeconds(.3f);
			highlightObject.gameObject.active = false;
			yield return new WaitForSeconds(.3f);
		}
	}
	
	public void DeactivateHighlights()
	{
		leftHighlight.gameObject.active = false;
		midHighlight.gameObject.active = false;
		rightHighlight.gameObject.active = false;
		StopAllCoroutines();
	}

	public void LoadReels()
	{
		// Load our children
		GameObject reelPrefab = (GameObject)Resources.Load("Reel");
		if (leftReel != null)
		{	// Already loaded
			return;
		}
		leftReel = NGUITools.AddChild(gameObject, reelPrefab).GetComponent<Reel>();
		leftReel.name = "LeftReel";
		midReel = NGUITools.AddChild(gameObject, reelPrefab).GetComponent<Reel>();
		midReel.name = "MidReel";
		rightReel = NGUITools.AddChild(gameObject, reelPrefab).GetComponent<Reel>();
		rightReel.name = "RightReel";
		UtilScript.SetLayerRecursively(gameObject, gameObject.layer);	// force all the layers to the same depth
		
		// Set all our local positions
		leftReel.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
		leftReel.transform.localPosition = leftHighlight.transform.localPosition;
		midReel.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
		midReel.transform.localPosition = midHighlight.transform.localPosition;
		rightReel.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
		rightReel.transform.localPosition = rightHighlight.transform.localPosition;
	}
	
	public void UnLoadReels()
	{
		leftReel.gameObject.SetActiveRecursively(false);
		Destroy(leftReel.gameObject, 2);
		leftReel = null;
		
		midReel.gameObject.SetActiveRecursively(false);
		Destroy(midReel.gameObject, 2);
		midReel = null;
		
		rightReel.gameObject.SetActiveRecursively(false);
		Destroy(rightReel.gameObject, 2);
		rightReel = null;		
	}
	
	public void BeginSpin(List<ReelOutcome> reelSymbols)
	{
		startSpinTime = Time.fixedTime;
		reelSetState = ReelState.SPINNING;
		winningSymbols = reelSymbols;
	}
}
