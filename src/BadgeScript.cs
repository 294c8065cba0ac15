/*
 * Shows a count badge: Initialize turns every badge part on with the count text for counts above
 * zero and off otherwise. CheckActivity, run at end of frame on enable and on each frame while
 * inactive, re-applies isActive to the first two parts.
 */
using System.Collections;
using UnityEngine;

public class BadgeScript : MonoBehaviour {
    //Variables
    public UILabel numberLabel;
    public GameObject[] badgeComponents;
    public bool isActive;
    
    //Functions
    void Awake()
    {
        foreach(GameObject part in badgeComponents)
            part.active = false;
    }
    
    void OnEnable()
    {
        StartCoroutine("CheckActivity");
    }
    
    void Update()
    {
        if(!isActive)
            StartCoroutine("CheckActivity");       
    }
    
    public void Initialize(int count)
    {
        if(count > 0)
        {
            foreach(GameObject part in badgeComponents)
                part.active = true;
        
            numberLabel.text = count.ToString();
        
            isActive = true;
        }
        else
        {
            foreach(GameObject part in badgeComponents)
                part.active = false;
            
            isActive = false;
        }
    }
    
    /// <summary>
    /// Indexes badgeComponents[0] and [1], so the array needs at least two entries.
    /// </summary>
    public IEnumerator CheckActivity()
    {
        yield return new WaitForEndOfFrame();
        
        if(isActive)
        {
            badgeComponents[0].active = true;
            badgeComponents[1].active = true;
        }
        else
        {
            badgeComponents[0].active = false;
            badgeComponents[1].active = false;
        }
    }
}
