/*
 * Turns a quick touch stroke into a queued move command for InputHandler. The start time and
 * position are saved when a touch begins. When it ends, a stroke counts only if it took under
 * maxSwipeTime (0.5 s) and covered more than minSwipeDist (50 pixels). Its larger axis picks one
 * of "right", "left", "up" or "down". Cancelling a touch voids it.
 */
using UnityEngine;

public class SwipeScript : MonoBehaviour {

    private float fingerStartTime = 0.0f;
    private Vector2 fingerStartPos = Vector2.zero;

    private bool isSwipe = false;
    private float minSwipeDist = 50.0f;
    private float maxSwipeTime = 0.5f;

	void Update () {
    
		// Track a single touch as a direction control.
    if(Input.touchCount > 0){
      
      // Every touch writes the same start fields, so the last touch to end sets the queued
      // command.
      foreach (Touch touch in Input.touches) {
        switch (touch.phase) {
        case TouchPhase.Began:
              isSwipe = true;
              fingerStartTime = Time.time;
              fingerStartPos = touch.position;
              /* this is a new touch */
            break;


          case TouchPhase.Canceled:
          isSwipe = false;
            /* The touch is being canceled */
            break;

        case TouchPhase.Ended:
          float gestureTime = Time.time - fingerStartTime;
          float gestureDist = (touch.position - fingerStartPos).magnitude;

          if (isSwipe && gestureTime < maxSwipeTime && gestureDist > minSwipeDist){
            Vector2 direction = touch.position - fingerStartPos;
            
            Vector2 swipeType = Vector2.zero;
            
            // Example: a start at (100,200) and an end at (180,230) within 0.3 s cover about 85
            // pixels; |80| > |30|, so the swipe is horizontal and positive, giving "right".
            if(Mathf.Abs(direction.x) > Mathf.Abs(direction.y)){
                // the swipe is horizontal:
                swipeType = Vector2.right * Mathf.Sign(direction.x);
            }else{
                // the swipe is vertical:
                swipeType = Vector2.up * Mathf.Sign(direction.y);
            }
            
            // Only one axis of swipeType is ever non-zero, so exactly one command is queued.
            if(swipeType.x != 0.0f){
              if(swipeType.x > 0.0f){
                // MOVE RIGHT
                Debug.Log("right");
                InputHandler.queued_swipe = "right";
              }else{
                // MOVE LEFT
                Debug.Log ("left");
                InputHandler.queued_swipe = "left";
              }
            }
            
            if(swipeType.y != 0.0f){
              
              if(swipeType.y > 0.0f){
                // MOVE UP
                Debug.Log ("up");
                InputHandler.queued_swipe = "up";
              }else{
                // MOVE DOWN
                Debug.Log ("down");
                InputHandler.queued_swipe = "down";
              }
            }
          }
          
          break;
        default:
          break;
        }
      }
    }
	}
}
