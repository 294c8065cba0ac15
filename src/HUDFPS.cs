/*
 * Shows the frame rate in an NGUI label, averaged over each updateInterval, and sums the interval
 * readings that StopAndGetAverage turns into a mean and then resets. Only the first instance
 * survives.
 */
using UnityEngine;

public class HUDFPS : MonoBehaviour
{
	public float updateInterval = 0.5f;
	
	private float accum = 0;
	private int frames = 0;
	private float timeleft; 
	
	private UILabel myText;
	
	public static HUDFPS instance;

    private float accumFramesForAvg = 0.0f;
    private float totalFramesToAvg = 0.0f;
	
	// Use this for initialization
	void Start()
	{
		if(instance)
        {
		    Destroy(this.gameObject);
            return;
        }
	    instance = this;
	
		timeleft = updateInterval;  
		myText = GetComponent<UILabel>();
	}

    public float StopAndGetAverage()
    {
        float average = accumFramesForAvg / totalFramesToAvg;
        accumFramesForAvg = 0.0f;
        totalFramesToAvg = 0.0f;
        return average;
    }
	
	void Update()
	{
		timeleft -= Time.deltaTime;
		// Adds timeScale/deltaTime each frame: 30 frames at 1/60 s with timeScale 1 give an accum
		// of 1800 and display 60.00. At timeScale 0, frames add 0.
		accum += Time.timeScale/Time.deltaTime;
		frames++;
		
		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0.0 ) {
			// display two fractional digits (f2 format)
			float fps = accum/frames;
			string fpsText = System.String.Format("{0:F2}",fps);
			myText.text = fpsText;
			
            // Truncated before summing, so 59.87 counts as 59.
            accumFramesForAvg += (int) fps;
            totalFramesToAvg++;
			
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}
