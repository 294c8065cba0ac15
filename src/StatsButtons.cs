/*
 * Turns its own object into a button that either refreshes and opens the stats panel or closes it,
 * depending on buttonType.
 */
using UnityEngine;

public class StatsButtons : MonoBehaviour {
	public enum ButtonType{ stats, close};
	UIButton menuButton;
	public UIPanel statsPanel;
	public ButtonType buttonType;
	// Use this for initialization
	void Start () {

		UIButtonMessage buttonMessage = gameObject.AddComponent<UIButtonMessage>();
		buttonMessage.target = gameObject;
		buttonMessage.functionName = "MenuButtonOnClick";
		buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	/// <summary>
	/// Stats are refreshed before the panel is activated, so it opens with current values.
	/// </summary>
	void MenuButtonOnClick( ) {
		if( buttonType == ButtonType.stats)
		{
			statsPanel.GetComponent<StatsScript>().UpdateStats();
			statsPanel.gameObject.SetActiveRecursively(true);
		}
		if( buttonType == ButtonType.close){
			statsPanel.gameObject.SetActiveRecursively(false);
		}
	}
}
