// Stand-in for the publisher's FLIP SDK binding. The host plays the FLIP server: it sets the A/B tag and queues
// in-app messages by placement (AddMessage). FetchMessage answers MessagingServiceFinished; ShowMessage shows a
// queued message (MessageShown) and the host closes it as the player would (CloseMessage: MessageAction with the
// message's app action when confirmed, then MessageClosed). Events come on the next frame. The user type is a
// payer once a real-money purchase was reported through FLIPAnalyticsBinding. Outcomes and cross-app events
// reported by the game are recorded.
using System.Collections.Generic;

public enum FLIPUserType { NonPayer, Payer }

public static class FLIPUnityBinding
{
	public static string ABTag = "";
	public static bool Started;
	public static int MessageFetches;
	public static readonly List<bool> ActionOutcomes = new List<bool>();
	public static readonly List<string> CrossAppEvents = new List<string>();
	public static readonly List<string> ShownMessages = new List<string>();
	static readonly List<KeyValuePair<string, string>> messages = new List<KeyValuePair<string, string>>();
	static string current, showing;

	public static void AddMessage(string placement, string appAction) { messages.Add(new KeyValuePair<string, string>(placement, appAction)); }

	public static void Start() { Started = true; }

	public static string GetABTag() { return ABTag; }

	public static bool InABTest() { return !string.IsNullOrEmpty(ABTag); }

	public static FLIPUserType GetUserType() { return FLIPAnalyticsBinding.RealPurchases > 0 ? FLIPUserType.Payer : FLIPUserType.NonPayer; }

	public static void FetchMessage()
	{
		MessageFetches++;
		SdkHost.Later(() => FLIPCallbacks.RaiseMessagingServiceFinished(messages.Count > 0, false, messages.Count > 0 ? messages[0].Key : null));
	}

	public static bool HasMessage(string placement)
	{
		if (!messages.Exists(m => m.Key == placement)) return false;
		current = placement;
		return true;
	}

	public static string GetMessageAppAction()
	{
		int i = messages.FindIndex(m => m.Key == current);
		return i < 0 ? null : messages[i].Value;
	}

	public static void ShowMessage(string placement)
	{
		FLIPCallbacks.MessageShowFailureReason reason = showing != null ? FLIPCallbacks.MessageShowFailureReason.AlreadyShowing : FLIPCallbacks.MessageShowFailureReason.NoMessage;
		bool ok = showing == null && HasMessage(placement);
		if (ok) { showing = placement; ShownMessages.Add(placement); UnityEngine.Debug.Log("FLIP: message shown for " + placement + " (" + GetMessageAppAction() + ")"); }
		SdkHost.Later(() => {
			if (ok) FLIPCallbacks.RaiseMessageShown(placement);
			else FLIPCallbacks.RaiseMessageShowFailure(reason);
		});
	}

	// Drops the current message unshown (the callers do not tell what the two flags mean; they are ignored).
	public static void CancelMessage(bool flagA, bool flagB)
	{
		int i = messages.FindIndex(m => m.Key == current);
		if (i >= 0) messages.RemoveAt(i);
		current = null;
	}

	// Host: the player closes the message on screen. Returns false when none is showing.
	public static bool CloseMessage(bool confirmed)
	{
		if (showing == null) return false;
		int i = messages.FindIndex(m => m.Key == showing);
		string action = i < 0 ? null : messages[i].Value;
		if (i >= 0) messages.RemoveAt(i);
		showing = current = null;
		SdkHost.Later(() => {
			if (confirmed && !string.IsNullOrEmpty(action)) FLIPCallbacks.RaiseMessageAction(action);
			FLIPCallbacks.RaiseMessageClosed(confirmed);
		});
		return true;
	}

	public static void ReportMessageActionOutcome(bool success)
	{
		ActionOutcomes.Add(success);
		UnityEngine.Debug.Log("FLIP: app action " + (success ? "done" : "failed"));
	}

	public static void TriggerCrossAppEvent(string eventName) { CrossAppEvents.Add(eventName); }

	internal static void ResetState()
	{
		ABTag = ""; Started = false; MessageFetches = 0; current = showing = null;
		ActionOutcomes.Clear(); CrossAppEvents.Clear(); ShownMessages.Clear(); messages.Clear();
	}
}
