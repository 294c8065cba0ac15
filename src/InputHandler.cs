/*
 * Turns swipe directions into InputEvent values; they arrive as strings, from the Android swipe
 * plugin through onAndroidSwipe or from other code through static onSwipe. Only the latest swipe
 * is kept, and GetInputEvent returns and clears it.
 */
using UnityEngine;

public class InputHandler : MonoBehaviour {

	public static InputHandler instance;
	public PlayerController player;
	/// <summary>
	/// Static and single-slot: a newer swipe arriving before the next poll overwrites the older
	/// one.
	/// </summary>
	public static string queued_swipe = null;
	
	public float centerTapPercent = 0.2f;
	
	public enum InputEvent {
		SwipeLeft,
		SwipeRight,
		SwipeUp,
		SwipeDown,
		TapLeft,
		TapRight,
		TapCenter,
		TiltLeft,
		TiltRight,
		None
	}
	
	public static void onSwipe(string direction)
	{	
		queued_swipe = direction;

	}

	public void onAndroidSwipe(string direction)
	{
		Debug.Log("direction ========================== " + direction);
		queued_swipe = direction;
	}

	public void CancelInputFromIntro()
	{
		queued_swipe = null;
	}
	
	private Vector2 touchStartPosition;
	private Ray ray;
	private RaycastHit[] hits;

	
	private GameObject[] clickedGameObjects;
	// Use this for initialization
	void Awake () {
		instance = this;
        AndroidSwipeBinding.addGestureRecognizer(gameObject.name, "onAndroidSwipe");

        Debug.Log("21334567865432345675");
	}
	
	void Start () {
	}
	
	public InputEvent GetInputEvent() 
	{
		// so we can still grab swipes while playing tutorial
		if (Time.timeScale < 0.5f)
		{
			queued_swipe = null;
			return InputEvent.None;
		}

        if (queued_swipe != null)
        {
            InputEvent ie = InputEvent.None;
            // Only the exact lowercase words up, down, left and right map to swipes; any other
            // string is consumed and yields None.
            if (queued_swipe == "up")
            {
                ie = InputEvent.SwipeUp;
            }
            else if (queued_swipe == "down")
            {
                ie = InputEvent.SwipeDown;
            }
            else if (queued_swipe == "left")
            {
                ie = InputEvent.SwipeLeft;
            }
            else if (queued_swipe == "right")
            {
                ie = InputEvent.SwipeRight;
            }

            queued_swipe = null;

            return ie;
        }

		return InputEvent.None;
	}
}
