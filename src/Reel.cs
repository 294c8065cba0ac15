using UnityEngine;
using System.Collections.Generic;

public class Reel : MonoBehaviour
{
	int knownFrames = 0;						// Number of frames that have passed
	float earliestTime = 0.0f;					// The start of this set of spins

	public float symbolHeight = .4f;			// How high each symbol is

	public float symbolWidth = .4f;				// How wide each symbol is

	public float spinDuration = 5.6f;			// How long each spin will last

	public float startDuration = 1.6f;			// How long until the spin reaches full speed
    public float maxSpinSpeed = 220f;           // Maximum velocity for the spin wheel

	public float idleSpinSpeed = .04f;			// What speed we'll spin at when idle

	public float minSpinSpeed = .015f;			// What speed we'll settle down at once stopped

	public float startSpinTime = 0.0f;			// When the spin started
	float peakSpinTime = 0.0f;					// When the spin will be at peak spin
	float stopSpinTime = 0.0f;					// When the spin will begin to slow down
	public ReelState state = ReelState.IDLE;	// Our current state
	ReelSymbol stopSymbol;						// The symbol we'll land on after the spin
	bool bStopNext = false;						// Should we stop after the next frame?
	bool lastSpin = true;						// Is this our slow last spin?
	float idleStopTime = 0.0f;					// When the reel is spinning at idle/last spin speed, when it will have fully slowed down
	public float lastSpinSlowDownDuration = 1.75f;// How long it takes to slow down from IDLE speed to LAST SPIN Speed
	public bool bCanFinish = false;				// Can we stop our next spin when we are close?
	public List<ReelSymbol> symbols 			// The list of symbols
			= new List<ReelSymbol>();
	spinStateEnum spinPhase = spinStateEnum.SPEEDUP;// Our current spin phase
	float bottomOffset;							// The lowest position of a symbol
	float topOffset;
	float velocity = 0.0f;
	public AudioClip stopSpinSound;
	float travelled;
	
	void Start()
	{
		knownFrames = 0;
		earliestTime = Time.fixedTime;
		
		bottomOffset = symbolHeight * -2;
		Vector3 lowestPos = new Vector3(0.0f, bottomOffset, 0.0f);
		Vector3 deltaPos = new Vector3(0, symbolHeight, 0);

        foreach (Transform child in transform)
		{
			ReelSymbol symbol = child.GetComponent<ReelSymbol>();
			symbols.Add(symbol);
		}
		symbols.Sort();			//Supposed to sort in order based on names, which I gave them sorted names in Unity.
		foreach (ReelSymbol symbol in symbols)
		{
			symbol.gameObject.active = true;
			symbol.transform.localPosition = lowestPos;
			lowestPos += deltaPos;
		}
		topOffset = (symbols.Count - 2) * symbolHeight;
	}
	
	// Update is called once per frame
	void Update()
	{
		knownFrames++;
		if (state != ReelState.SPINNING)
		{	// We only care about spinning behavior
			return;
		}
		
		float now = Time.fixedTime;
		
		float bouncerwidth = topOffset-bottomOffset;
		float bouncetime = stopSpinTime-peakSpinTime;
		float secondsPerFrame = (now-earliestTime)/knownFrames;
		if(Time.fixedTime-startSpinTime > 6 && spinPhase < spinStateEnum.LASTSPIN)
		{		// we've waiting too long--force a stop
			spinPhase = spinStateEnum.LASTSPIN;
			idleStopTime = now+lastSpinSlowDownDuration;
		}
		
		switch (spinPhase)
		{
			case spinStateEnum.SPEEDUP:		// We're speeding away at the start
				if (now <= peakSpinTime)
				{
					velocity = (now-startSpinTime)/startDuration;
					velocity = velocity*velocity;
					velocity = velocity*maxSpinSpeed;
				}
				else
				{
					spinPhase = spinStateEnum.SLOWDOWN;
				}
				break;
			case spinStateEnum.SLOWDOWN:	// We slow down
				if (velocity > idleSpinSpeed)
				{
					velocity = (stopSpinTime-now)/bouncetime;
					velocity = velocity*velocity;
					velocity = velocity*maxSpinSpeed;
					if (velocity < idleSpinSpeed)
					{
						velocity = idleSpinSpeed;
					}
				}
				else 
				{
					spinPhase = spinStateEnum.IDLEING;
				}
				break;
			case spinStateEnum.IDLEING:		// We're now at idle speed (which is slow)
			
				if(stopSymbol.transform.localPosition.y < velocity*secondsPerFrame)
				{
					if(stopSymbol.transform.localPosition.y > -(velocity*secondsPerFrame))
					{
						if(bCanFinish)
						{    
							spinPhase = spinStateEnum.LASTSPIN;
							idleStopTime = now+lastSpinSlowDownDuration;
							lastSpin = false;
						}
					}
				}
				break;
			case spinStateEnum.LASTSPIN:	// We slow down to our final speed
				if (velocity > minSpinSpeed)
				{
					velocity = (idleStopTime-now)/lastSpinSlowDownDuration;
					velocity = velocity*velocity;
					velocity = velocity*idleSpinSpeed;
					if (velocity < minSpinSpeed)
					{
						velocity = minSpinSpeed;
					}
				}
				else
				{
					if(lastSpin)
					{
						if(stopSymbol.transform.localPosition.y < velocity*secondsPerFrame)
						{
							if(stopSymbol.transform.localPosition.y > -(velocity*secondsPerFrame))
							{	
								bStopNext = false;
								spinPhase = spinStateEnum.BOUNCE;
							}
						}
					}
				}
				break;
			case spinStateEnum.BOUNCE:			// Decelerate until we settle on the stop symbol
				velocity = velocity - (minSpinSpeed*secondsPerFrame*6);
				if (velocity <= 0)
					bStopNext = true;
				if (stopSymbol.transform.localPosition.y > 0 && bStopNext)
				{
					// Just to straighten it out
					velocity = stopSymbol.transform.localPosition.y/secondsPerFrame;
					state = ReelState.FINISHED;
					SoundManager soundMgr = SoundManager.GetInstance;
					soundMgr.PlaySoundNoSource(stopSpinSound, soundMgr.GetGuiSoundVol(), SoundManager.SoundType.GUISounds, 1.0f, 0.0f);
				}
				break;
		}
		
		foreach (ReelSymbol symbol in symbols)
		{
			float newY = symbol.transform.localPosition.y;	// Get the current row
			
			newY -= velocity*secondsPerFrame;			// Move down for the spin

			while (newY < bottomOffset)	// Make sure we bring back up anyone who made it through
			{
				newY = newY + bouncerwidth;		// Move us back to the top
			}
			if(symbol.name == stopSymbol.name && spinPhase == spinStateEnum.LASTSPIN && !lastSpin)
			{
				lastSpin = true;
			}
			symbol.transform.localPosition = new Vector3(0, newY, 0);
		}
		
		// Hard Stop, just to make sure we don't end up in a bad place
		if(Time.fixedTime-startSpinTime > 8 && state != ReelState.FINISHED)
		{
			float diffy = stopSymbol.transform.localPosition.y;	// Get the current row
			while(diffy < 0)
				diffy = diffy+bouncerwidth;
			
			foreach (ReelSymbol symbol in symbols)
			{
				// Get the current row
				float newY = symbol.transform.localPosition.y;
				
				// Undo our forward movements
				newY -= diffy;
				
				// Set boundaries
				while (newY < bottomOffset)
				{
					newY = newY + bouncerwidth;
				}
				symbol.transform.localPosition = new Vector3(0, newY, 0);
			}
			SoundManager soundMgr = SoundManager.GetInstance;
			soundMgr.PlaySoundNoSource(stopSpinSound, soundMgr.GetGuiSoundVol(), SoundManager.SoundType.GUISounds, 1.0f, 0.0f);
			
			state = ReelState.FINISHED;
		}
	}
	
	public void startSpin(float now, ReelOutcome outcomeSymbol)
	{
		startSpinTime = now;
		peakSpinTime = now+startDuration;
		stopSpinTime = now+spinDuration;
		spinPhase = spinStateEnum.SPEEDUP;
		
		// See if we need to stop at a particular symbol
		
		foreach (ReelSymbol symbol in symbols)
		{
			if (symbol.name == outcomeSymbol.symbolName)
			{
				stopSymbol = symbol;
				break;
			}
		}
		state = ReelState.SPINNING;
	}
	
	public string RandomFiller(string winningSymbol="")
	{
		ReelSymbol sym = null;
		while(true)
		{
			sym = symbols[Random.Range(0,symbols.Count)];
			if(sym.name != winningSymbol && sym.isFiller)
				return sym.name;
		}
	}
}
