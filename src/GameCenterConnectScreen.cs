/*
 * Game Center connect popup: Awake routes the two buttons to the handlers below by method name,
 * Activate shows the whole screen, and close plays the button sound and hides it again.
 */
using UnityEngine;

public class GameCenterConnectScreen : MonoBehaviour {
    public UIButton closeButton;
    public UIButton connectButton;
    
	void Awake () {
		// The functionName strings must match the handler names exactly, since UIButtonMessage
		// finds the method by name.
		UIButtonMessage comp = connectButton.gameObject.AddComponent<UIButtonMessage>();
		comp.target = gameObject;
		comp.functionName = "ConnectButtonOnClick";
		comp.trigger = UIButtonMessage.Trigger.OnClick;

		comp = closeButton.gameObject.AddComponent<UIButtonMessage>();
		comp.target = gameObject;
		comp.functionName = "CloseButtonOnClick";
		comp.trigger = UIButtonMessage.Trigger.OnClick;
    }

    public void Activate()
    {
        gameObject.SetActiveRecursively(true);
    }

    public void ConnectButtonOnClick(){
   		GameHud.GetInstance.PlayButtonSound();
    }

    public void CloseButtonOnClick(){
   		GameHud.GetInstance.PlayButtonSound();
    	gameObject.SetActiveRecursively(false);
    }
}
