/*
 * Shows a modal message with a title, a body and up to three buttons; Awake hides it until one of
 * the Show methods activates it. Start first runs on that activation and routes clicks through
 * UIButtonMessage: yes and ok both reach YesButtonOnClick, and no reaches NoButtonOnClick. Each
 * handler plays the button sound, calls its stored delegate if there is one, then hides the
 * dialog.
 */
using UnityEngine;

public class GenericDialog : MonoBehaviour {
    public UIButton yesButton;
    public UIButton noButton;
    public UIButton okButton;

    public UILabel titleText;
    public UILabel bodyText;
    public UILabel yesLabel;
    public UILabel noLabel;

    public delegate void OnNoClicked();
    public delegate void OnYesClicked();

    private OnYesClicked yesClickDelegate;
    private OnNoClicked noClickDelegate;

    void Awake()
    {
        Hide();
    }

    void Start()
    {
        // tie button clicks to functions
        UIButtonMessage msg;
        if (yesButton)
        {
            msg = yesButton.gameObject.AddComponent<UIButtonMessage>();
            msg.target = this.gameObject;
            msg.functionName = "YesButtonOnClick";
            msg.trigger = UIButtonMessage.Trigger.OnClick;
        }
        if (noButton)
        {
            msg = noButton.gameObject.AddComponent<UIButtonMessage>();
            msg.target = this.gameObject;
            msg.functionName = "NoButtonOnClick";
            msg.trigger = UIButtonMessage.Trigger.OnClick;
        }
        if (okButton)
        {
            msg = okButton.gameObject.AddComponent<UIButtonMessage>();
            msg.target = this.gameObject;
            msg.functionName = "YesButtonOnClick";
            msg.trigger = UIButtonMessage.Trigger.OnClick;
        }
    }

    public void ShowYesNo(string title, string body, string yes, string no, OnYesClicked yesDelegate, OnNoClicked noDelegate)
    {
        yesLabel.text = yes;
        noLabel.text = no;
        titleText.text = title;
        bodyText.text = body;
        yesClickDelegate = yesDelegate;
        noClickDelegate = noDelegate;
        // The whole tree is activated before the ok button is turned off, because the recursive
        // activation would otherwise switch it back on.
        gameObject.SetActiveRecursively(true);
        
        gameObject.SetActiveRecursively(true);
        okButton.gameObject.SetActiveRecursively(false);
    }
    
    /// <summary>
    /// A null yesDelegate, the default, makes the button only close the dialog.
    /// </summary>
    public void ShowOk(string title, string body, string yes, OnYesClicked yesDelegate = null)
    {
        yesLabel.text = yes;
        titleText.text = title;
        bodyText.text = body;
        yesClickDelegate = yesDelegate;
    
        gameObject.SetActiveRecursively(true);
        
        gameObject.SetActiveRecursively(true);
        noButton.gameObject.SetActiveRecursively(false);
        yesButton.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// No button is left to close this dialog, so the caller must call Hide; delegates from an
    /// earlier Show call stay stored.
    /// </summary>
    public void ShowNoButtons(string title, string body)
    {
        titleText.text = title;
        bodyText.text = body;
        
        gameObject.SetActiveRecursively(true);
        yesButton.gameObject.SetActiveRecursively(false);
        noButton.gameObject.SetActiveRecursively(false);
        okButton.gameObject.SetActiveRecursively(false);
    }

    private void YesButtonOnClick()
    {
        GameHud.GetInstance.PlayButtonSound();

        if (yesClickDelegate != null)
        {
            yesClickDelegate();
        }

        Hide();

    }

    private void NoButtonOnClick()
    {
        GameHud.GetInstance.PlayButtonSound();

        if (noClickDelegate != null)
        {
            noClickDelegate();
        }

        Hide();
    }

    /// <summary>
    /// Clears the button labels and deactivates the whole dialog; the title and body keep their
    /// text.
    /// </summary>
    public void Hide()
    {
        yesLabel.text = "";
        noLabel.text = "";
        gameObject.SetActiveRecursively(false);

    }
}
