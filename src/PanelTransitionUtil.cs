/*
 * Places a menu panel at its off-screen start position with its children hidden, and offers
 * immediate snaps to either off-screen position. It plays GUI sounds through SoundManager, scaled
 * by fixed volume factors, and the arrival sound routine also fires the onBroughtIn callback.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class PanelTransitionUtil : MonoBehaviour
{
	public bool startOffScreen = true;

    public delegate void AfterBringInDelegate();

    public AfterBringInDelegate onBroughtIn;

	public Vector3 offScreenPositionLeftUp; //launch from top left

	public Vector3 offScreenPositionRightDown; //launch from bottom right
	
	public Vector3 onScreenPosition; //launch in panel location
	
	public float transitionTime; //how long it takes to get in/out
	
	public float transitionDelayTime; //delayed start on bring in
	
	public AudioClip moveInSound; //moves on in

    public AudioClip arrivedInSound; // moves into position
    
    public AudioClip moveOutSound; //moves off screen
	
	private SoundManager soundManager;
	
	/// <summary>
	/// These multiply the GUI volume: at a GUI volume of 0.5, move sounds play at 0.495 and the
	/// arrival sound at 0.4.
	/// </summary>
	private float moveVol = 0.99f;
	private float arriveVol = 0.8f;
	
	// Use this for initialization
	void Start ()
	{
	
		//set to correct if somehow missdone
		soundManager = SoundManager.GetInstance;
		
		if (startOffScreen)
		{
			// A zero offScreenPositionLeftUp counts as unset, so the panel starts at
			// offScreenPositionRightDown instead; a left-up position that is truly at the origin
			// can't be chosen here.
			if (offScreenPositionLeftUp != Vector3.zero)
			{
				gameObject.transform.localPosition = offScreenPositionLeftUp;
			}
			else
			{
				gameObject.transform.localPosition = offScreenPositionRightDown;
			}

			//hide it
			gameObject.SetActiveRecursively(false);
			//show our root again
			gameObject.active = true;
		}
	}
	
	public void DismissLeftUpImmediate(){
		//snap to offscreen
		gameObject.transform.localPosition = offScreenPositionLeftUp;
	}
	
	public void DismissLeftUp(){
	}
	
	public void DismissRightDownImmediate(){
		//snap to offscreen
		gameObject.transform.localPosition = offScreenPositionRightDown;
	}
	
	public void DismissRightDown(){
	}
	
	public void BringIn(){
	}
	
	private void PlayArrivedSound(){
		if (soundManager != null && arrivedInSound != null)
		{
			soundManager.PlaySoundNoSource(arrivedInSound, soundManager.GetGuiSoundVol() * arriveVol, SoundManager.SoundType.GUISounds);
		}

        // Invoked even when no arrival sound plays, so listeners run whenever this routine runs.
        if (onBroughtIn != null) {
            onBroughtIn();
        }
	}
	
	private void PlayMoveInSound(){
		if (soundManager != null && moveInSound != null)
		{
			soundManager.PlaySoundNoSource(moveInSound, soundManager.GetGuiSoundVol() * moveVol, SoundManager.SoundType.GUISounds);
		}
	}
	
	private void PlayMoveOutSound(){
		if (soundManager != null && moveOutSound != null)
		{
			soundManager.PlaySoundNoSource(moveOutSound, soundManager.GetGuiSoundVol() * moveVol, SoundManager.SoundType.GUISounds);
		}
	}
	
}
