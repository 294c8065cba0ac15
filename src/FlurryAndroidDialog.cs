/*
 * Shows an offer's name, description, icon and optional reward line. It reports through the given
 * callback whether yes or no was pressed, and hides itself either way. Awake wires both buttons to
 * their handlers by name and hides the dialog until ShowOffer is called.
 */
using System;
using UnityEngine;

public class FlurryAndroidDialog : MonoBehaviour
{
    private DismissDelegate dismissEvent;
    /// <summary>
    /// The @ is replaced with the reward amount.
    /// </summary>
    private const string IncentivizedString = "Download and launch this app for @ [";
    public FBProfilePicSprite appIcon;
    public UILabel appName;
    public BoundsTransformCorners descriptionBounds;
    public UILabel appDescription;
    public UILabel incentivizedText;
    public UIButton yesButton;
    public UIButton noButton;

    private void Awake()
    {
        // Message components call YesButtonOnClick and NoButtonOnClick on this object by name, so
        // renaming those methods disconnects the buttons.
        UIButtonMessage message = this.yesButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = base.gameObject;
        message.functionName = "YesButtonOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;
        message = this.noButton.gameObject.AddComponent<UIButtonMessage>();
        message.target = base.gameObject;
        message.functionName = "NoButtonOnClick";
        message.trigger = UIButtonMessage.Trigger.OnClick;
        this.Hide();
    }

    public void ShowOffer(FlurryOffer offer, int incentivizedAmount, DismissDelegate callback)
    {
        this.appName.text = offer.name;
        this.appDescription.text = offer.description;
        // An amount of zero or less clears the reward line, so no text from an earlier offer
        // remains.
        if (incentivizedAmount <= 0)
        {
            this.incentivizedText.text = string.Empty;
        }
        else
        {
            this.incentivizedText.text = IncentivizedString.Replace("@", incentivizedAmount.ToString());
        }
        // The latest ShowOffer's callback replaces any earlier one.
        this.dismissEvent = callback;
        base.gameObject.SetActiveRecursively(true);
        base.gameObject.SetActiveRecursively(true);
        // The icon is loaded from the offer's local image path as a file URL.
        this.appIcon.LoadImage("file://" + offer.imagePath);
    }

    private void Start()
    {
    }

    private void YesButtonOnClick()
    {
        GameHud.GetInstance.PlayButtonSound();
        if (this.dismissEvent != null)
        {
            this.dismissEvent(true);
        }
        this.Hide();
    }

    private void NoButtonOnClick()
    {
        GameHud.GetInstance.PlayButtonSound();
        if (this.dismissEvent != null)
        {
            this.dismissEvent(false);
        }
        this.Hide();
    }

    public void Hide()
    {
        base.gameObject.SetActiveRecursively(false);
    }

    [Serializable]
    public class BoundsTransformCorners
    {
        public Transform topLeft;
        public Transform topRight;
        public Transform bottomLeft;
    }

    /// <summary>
    /// clickedYes is true for the yes button and false for the no button.
    /// </summary>
    public delegate void DismissDelegate(bool clickedYes);
}
