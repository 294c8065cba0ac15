/*
 * A debug texture report. With P held, it logs each distinct main texture on active, visible
 * renderers; with O held, it covers all renderers. It then logs the count, the pixel area and the
 * number of visible renderers through UtilScript.Log. Keys are checked only every 30th frame.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;


public class MemoryProfiler : MonoBehaviour {

 
	int framesSinceLastInput = 0;
	int framesSinceLastPrint = 0;
	int minFramesBetweenInput = 30;
    bool printingRepeat = false;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		framesSinceLastInput++;
		framesSinceLastPrint++;

        if (framesSinceLastPrint > 20 && printingRepeat)
        {
            PrintTextures(false);
			framesSinceLastPrint = 0;
        }

		// The counter resets on every check whether or not a key is down, so a key must be held on
		// a checking frame to register.
		if(minFramesBetweenInput > framesSinceLastInput)
        {
            return;
        }

		framesSinceLastInput = 0;

        // down
	    if(Input.GetKey(KeyCode.P))
        {
            PrintTextures(true);
        }
        // up
        if(Input.GetKey(KeyCode.O))
        {
            PrintTextures(false);
        }
        
	}

    private void PrintTextures(bool activeOnly)
    {
		SortedList list = new SortedList();
		List<MemoryItem> memorySizes = new List<MemoryItem>();

		float totalMemory = 0.0f;
		int count = 0;
		  
		int visible = 0;
		int shitterSize = 0;
		foreach(GameObject go in FindObjectsOfType (typeof(GameObject)))
		{
            // In active-only mode, inactive objects are skipped before their renderers are looked
            // at.
            if (activeOnly && go.active == false)
            {
                continue;
            }

			// The SortedList keyed by texture name both filters duplicates and stops Add from
			// throwing on a repeated key; two different textures that share a name are reported
			// once.
			if(go.renderer != null && go.renderer.material != null &&  go.renderer.material.GetTexture("_MainTex") != null
                // prevents duplicates
                         && list.IndexOfKey(go.renderer.material.GetTexture("_MainTex").name) < 0)
			{
                // Counted before the visibility filter, so with O the visible total can be below
                // count, while with P it equals count.
                if (go.renderer.isVisible)
                {
                    visible++;
                }

                if (activeOnly && go.renderer.isVisible == false)
                {
                    continue;
                }
                
				float memoryS = 0.0f;
				
				count++;
				
				string desc = memoryS + "kb, " + go.renderer.material.mainTexture.width + "x" + go.renderer.material.mainTexture.height + " - " + go.renderer.material.GetTexture("_MainTex").name + ", mat = " + go.renderer.material.name + " (visible=" + (go.renderer.isVisible) + "), shader: " + go.renderer.material.shader.name;
				list.Add(go.renderer.material.GetTexture("_MainTex").name, go.renderer.material.GetTexture("_MainTex").name);
				
				memorySizes.Add(new MemoryItem(memoryS, desc));
				
				// Sums width times height; for example, one 512x512 and one 256x256 texture give
				// 327,680 pixels.
				totalMemory += go.renderer.material.mainTexture.width * go.renderer.material.mainTexture.height;
			}
		}

		memorySizes.Sort();
		foreach (MemoryItem mi in memorySizes)
		{
			UtilScript.Log(mi.desc);
		}
		UtilScript.Log("count = " + count + ", total kb:" + shitterSize + ", total pixels = " + string.Format("{0:#,#}", totalMemory) + "   (" + totalMemory + ")");
		UtilScript.Log("count visible = " + visible);
    }
	
	private class MemoryItem : System.IComparable
	{
		public float size;
		public string desc;
		
		public MemoryItem(float s, string d)
		{
			size = s;
			desc = d;	
		}
		
		public int CompareTo(object otherObj)
		{
			MemoryItem other = (MemoryItem) otherObj;
			if(size > other.size)
			{
				return 1;	
			}
			else if(size < other.size)
			{
				return -1;	
			}
			else
			{
				return 0;	
			}
		}
	}
}
