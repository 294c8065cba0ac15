/*
 * Ties a game object's active state to a visibility flag, reapplies the flag whenever the object
 * is enabled, and lets one helper push the same flag to every helper beneath it.
 */
using UnityEngine;

public class UIWidgetHelper : MonoBehaviour {

	public UIPanelHelper panelHelper;
	
	public  bool ControlVisible
    {
		get
		{
			return controlVisible;
		}
		
		set
		{
			controlVisible = value;
			if ( !controlVisible )
			{
				NGUITools.SetActive( gameObject, false );
			}
			else
			{
				NGUITools.SetActive( gameObject, true );
			}
		}
	}
	
	public bool controlVisible = true;

	void OnEnable () {
		if (!controlVisible)
		{
			NGUITools.SetActive( gameObject, false );
		}
		else
		{
			NGUITools.SetActive( gameObject, true );
		}
	}
	
	/// <summary>
    /// Activate/De-activate all the children widgets as well.
    /// </summary>
    /// <param name="bActivate"></param>
	public void ActivateChildren(bool bActivate)
	{
		// Passing true includes inactive children, so hidden helpers can be shown again.
		foreach(UIWidgetHelper subWidget in gameObject.GetComponentsInChildren<UIWidgetHelper>(true))
		{
			subWidget.ControlVisible = bActivate;	
		}
	}
}
