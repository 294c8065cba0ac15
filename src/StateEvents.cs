/*
 * Raises EnableEvent and DisableEvent, with itself as sender and null arguments, whenever Unity
 * enables or disables its object, so other code can subscribe to those changes.
 */
using UnityEngine;

public class StateEvents : MonoBehaviour 
{
    public delegate void GenericDelegate(object sender, System.EventArgs args);
    public event GenericDelegate EnableEvent;
    public event GenericDelegate DisableEvent;

    public void OnEnable() 
    {
        if (EnableEvent != null)
        {
            EnableEvent(this, null);
        }
    }

    public void OnDisable() 
    {
        if (DisableEvent != null)
        {
            DisableEvent(this, null);
        }
    }
}
