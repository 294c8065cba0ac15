/*
 * Hides the objectives panel at start. On every physics step it refreshes the multiplier text and
 * colours each objective label white when the PlayerPrefs key named after it holds 1, else black.
 */
using UnityEngine;
using System.Collections.Generic;


public class ObjectivesScript : MonoBehaviour {
	
	public UIPanel objectivesPanel;
	public List<UILabel> objectiveList;
	public UILabel multiplierText;
	// Use this for initialization
	void Start () {
		objectivesPanel.gameObject.SetActiveRecursively(false);
	}
	
	void FixedUpdate () {
	
		multiplierText.text = "Multiplier: " + PlayerPrefs.GetInt("multiplier");
		
		foreach(UILabel l in objectiveList)
		{
			l.color = Color.black;
			
			if(PlayerPrefs.GetInt(l.name) == 1)
			{
				l.color = Color.white;	
			}
		}
	}
}
