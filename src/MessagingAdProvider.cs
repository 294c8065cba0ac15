/*
 * Ad provider that shows a FLIPUnityBinding message at its placement. RunAd sets the status to
 * Running and starts RunMessaging. For the launch placement, RunMessaging first waits up to the
 * timeout for a message or a service reply, then validates and shows the message. The
 * FLIPCallbacks handlers end the run: a show failure sets Failed and a close sets Success, and
 * both are ignored unless a run is in progress. The timeout comes from the MessagingTimeout
 * setting, with three seconds as the fallback.
 */
using UnityEngine;
using System.Collections;

public class MessagingAdProvider : GameOverAdProvider
{
    private const float DEFAULT_TIMEOUT = 3f;
    public const string LAUNCH_PLACEMENT = "launch";
    public const string GAME_OVER_PLACEMENT = "game_over";

    AdStatus currentStatus;
    /// <summary>
    /// Set by the service-finished callback and never cleared, so once the service has replied,
    /// later launch runs stop waiting at once.
    /// </summary>
    bool serviceResponded = false;
    float timeout = DEFAULT_TIMEOUT;
    string placement = LAUNCH_PLACEMENT;

    public string Placement
    {
        get { return placement; }
        set { placement = value; }
    }

    void Start()
    {
        FetchSettings.SettingsChangedEvent += SettingsChanged;
        timeout = FetchSettings.GetInstance.GetSetting<float>(DEFAULT_TIMEOUT, "MessagingTimeout");

		FLIPCallbacks.MessageShown += MessageShown;
		FLIPCallbacks.MessageShowFailure += MessageShowFailure;
		FLIPCallbacks.MessageClosed += MessageClosed;
        FLIPCallbacks.MessagingServiceFinished += MessagingServiceFinished;
    }

    void OnDestroy()
    {
        FetchSettings.SettingsChangedEvent -= SettingsChanged;
        FLIPCallbacks.MessageShown -= MessageShown;
		FLIPCallbacks.MessageShowFailure -= MessageShowFailure;
		FLIPCallbacks.MessageClosed -= MessageClosed;
        FLIPCallbacks.MessagingServiceFinished -= MessagingServiceFinished;
    }

    public override string GetAdTag()
    {
        return "Messaging";
    }

    public override AdStatus GetAdStatus()
    {
        return currentStatus;
    }

    public override bool RunAd()
    {
        currentStatus = AdStatus.Running;
        StartCoroutine("RunMessaging");
        return true;
    }

    private void SettingsChanged()
    {
        timeout = FetchSettings.GetInstance.GetSetting<float>(DEFAULT_TIMEOUT, "MessagingTimeout");
    }

    private void MessagingServiceFinished(bool hasMessage, bool error, string receivedPlacement)
    {
        serviceResponded = true;
    }

    private void MessageShown(string placement)
    {
        if (currentStatus != AdStatus.Running)
        {
            return;
        }
    }

    private void MessageShowFailure(FLIPCallbacks.MessageShowFailureReason reason)
    {
        if (currentStatus != AdStatus.Running)
        {
            return;
        }
        currentStatus = AdStatus.Failed;
    }

    private void MessageClosed(bool confirmed)
    {
        if (currentStatus != AdStatus.Running)
        {
            return;
        }

        currentStatus = AdStatus.Success;
    }

    IEnumerator RunMessaging()
    {
        // Example: with a timeout of 3, no message and no reply, the loop checks each frame and
        // gives up after 3 real seconds; ValidateMessage then decides.
        if (Placement == LAUNCH_PLACEMENT)
        {
            //we need to delay
            float startTime = Time.realtimeSinceStartup;
            while (Mathf.Abs(Time.realtimeSinceStartup - startTime) < timeout)
            {
                if (FLIPUnityBinding.HasMessage(Placement))
                {
                    break;
                }
                if (serviceResponded)
                {
                    break;
                }
                yield return null;
            }
        }
        else
        {
            //wait a frame
            yield return null;
        }

        // When the message is absent or rejected the run fails at once, and the runner moves on to
        // its next provider.
        if (ValidateMessage(Placement))
        {
            FLIPUnityBinding.ShowMessage(Placement);
        }
        else
        {
            currentStatus = AdStatus.Failed;
            yield break;
        }

        // Keeps the coroutine alive until a callback changes the status; the runner reads the
        // status itself through GetAdStatus.
        while (currentStatus == AdStatus.Running)
        {
            yield return null;
        }
    }

    bool ValidateMessage(string placement)
    {
        // A message with the facebook action is cancelled for users who ever connected, and one
        // with the female action when gameCount is 0; a missing gameCount counts as 1.
        if(!FLIPUnityBinding.HasMessage(placement))
        {
            return false;
        }
        var action = FLIPUnityBinding.GetMessageAppAction();
        if(!string.IsNullOrEmpty(action) && action == "facebook" && SocialManager.instance != null && SocialManager.instance.EverConnectedToFB())
        {
            FLIPUnityBinding.CancelMessage(true, false);
            return false;
        }
        if(!string.IsNullOrEmpty(action) && action == "female" && KeychainPrefs.GetInt("gameCount", 1) == 0)
        {
            FLIPUnityBinding.CancelMessage(true, false);
            return false;
        }
        return true;
    }
}
