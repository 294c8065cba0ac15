/*
 * Animates a loading label through one, two and three dots, advancing every 0.2 s of real time so
 * it keeps moving when timeScale is 0.
 */
using UnityEngine;

public class LoadText : MonoBehaviour 
{
    private static readonly string[] TextStates = new string[]{
        "Loading.",
        "Loading..",
        "Loading...",
    };

    private const float TextUpdateInterval = 0.2f;

	public UILabel loadingText;

    private int textState = 0;
    private float lastTextUpdate = 0.0f;
	
	// Update is called once per frame
	void Update () 
    {
        if (Mathf.Abs(Time.realtimeSinceStartup - lastTextUpdate) > TextUpdateInterval)
        {
            // Incremented before use, so the first change shows "Loading.." and index 2 wraps back
            // to 0.
            ++textState;

            if (textState >= TextStates.Length)
            {
                textState = 0;
            }

            loadingText.text = TextStates[textState];

            lastTextUpdate = Time.realtimeSinceStartup;
        }
	}
}
