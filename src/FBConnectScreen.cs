/*
 * Facebook connect popup. Awake wires each of the four buttons to a handler on this object.
 * Activate shows the screen with a title and a message and picks the buttons for the login state.
 * Every handler plays the button sound and hides the screen; connect, share and invite also call
 * SocialManager first.
 */
using UnityEngine;

public class FBConnectScreen : MonoBehaviour {
    public UIButton closeButton;
    public UIButton connectButton;
    public UIButton shareButton;
	public UIButton inviteButton;
    public UILabel titleText;
    public UILabel rewardsText;
	
	void Awake () {

		// UIButtonMessage calls the method named in functionName on target, so each string must
		// match a public method below exactly; renaming a handler would leave its button calling
		// nothing.
		UIButtonMessage comp = closeButton.gameObject.AddComponent<UIButtonMessage>();
		comp.target = gameObject;
		comp.functionName = "CloseButtonOnClick";
		comp.trigger = UIButtonMessage.Trigger.OnClick;		

		comp = connectButton.gameObject.AddComponent<UIButtonMessage>();
		comp.target = gameObject;
		comp.functionName = "ConnectButtonOnClick";
		comp.trigger = UIButtonMessage.Trigger.OnClick;		

		comp = shareButton.gameObject.AddComponent<UIButtonMessage>();
		comp.target = gameObject;
		comp.functionName = "ShareButtonOnClick";
		comp.trigger = UIButtonMessage.Trigger.OnClick;

		comp = inviteButton.gameObject.AddComponent<UIButtonMessage>();
		comp.target = gameObject;
		comp.functionName = "InviteButtonOnClick";
		comp.trigger = UIButtonMessage.Trigger.OnClick;

    }

    public void Activate(string msg, bool isLoggedIn)
    {
        titleText.text = isLoggedIn ? "CONNECTED TO" : "CONNECT TO";
        rewardsText.text = msg;
        
        // The root is activated recursively first and the buttons are set after it, because the
        // recursive call would otherwise re-show the buttons meant to be hidden. Logged out shows
        // only connect; logged in shows share and invite.
        gameObject.SetActiveRecursively(true);
        connectButton.gameObject.SetActiveRecursively(!isLoggedIn);
        shareButton.gameObject.SetActiveRecursively(isLoggedIn);
		inviteButton.gameObject.SetActiveRecursively(isLoggedIn);
    }

    public void ConnectButtonOnClick(){
    	GameHud.GetInstance.PlayButtonSound();
		SocialManager.instance.DoFacebookLoginOrPost();
    	gameObject.SetActiveRecursively(false);
    }

    public void ShareButtonOnClick(){
    	GameHud.GetInstance.PlayButtonSound();
		SocialManager.instance.DoFacebookLoginOrPost();
    	gameObject.SetActiveRecursively(false);
    }
	
	public void InviteButtonOnClick(){
    	GameHud.GetInstance.PlayButtonSound();
		SocialManager.instance.DoFacebookInvite();
    	gameObject.SetActiveRecursively(false);
	}

    public void CloseButtonOnClick(){
   		GameHud.GetInstance.PlayButtonSound();
    	gameObject.SetActiveRecursively(false);
    }
}
