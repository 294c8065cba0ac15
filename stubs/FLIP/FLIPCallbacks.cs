// Stand-in for the publisher's FLIP SDK callbacks: the static events the native side raises, and the hardware
// back button handler that each panel sets. Outside the messages that FLIPUnityBinding answers itself, the
// native side is the host: it raises the events with the Raise... methods and presses the back button with
// PressBackButton.
using System;

public static class FLIPCallbacks
{
	public enum MessageShowFailureReason { NoMessage, AlreadyShowing, Error }
	public delegate void HwBackButtonPressedDelegate();

	public static HwBackButtonPressedDelegate HwBackButtonPressed;
	public static event Action<string> MessageAction;
	public static event Action<string> MessageShown;
	public static event Action<MessageShowFailureReason> MessageShowFailure;
	public static event Action<bool> MessageClosed;
	public static event Action<bool, bool, string> MessagingServiceFinished;
	public static event Action ResumeLaunchDetected;
	public static event Action<bool, string> ABTagUpdated;
	public static event Action<bool> LaunchServiceFinished;
	public static event Action<bool> TokenAvailableChange;
	public static event Action<bool, FLIPCurrencyValues> RestorePurchases;

	// Android's back key: runs the handler set now; false when none is set.
	public static bool PressBackButton()
	{
		HwBackButtonPressedDelegate handler = HwBackButtonPressed;
		if (handler == null) return false;
		handler();
		return true;
	}

	public static void RaiseMessageAction(string action) { if (MessageAction != null) MessageAction(action); }
	public static void RaiseMessageShown(string placement) { if (MessageShown != null) MessageShown(placement); }
	public static void RaiseMessageShowFailure(MessageShowFailureReason reason) { if (MessageShowFailure != null) MessageShowFailure(reason); }
	public static void RaiseMessageClosed(bool confirmed) { if (MessageClosed != null) MessageClosed(confirmed); }
	public static void RaiseMessagingServiceFinished(bool hasMessage, bool error, string placement) { if (MessagingServiceFinished != null) MessagingServiceFinished(hasMessage, error, placement); }
	public static void RaiseResumeLaunchDetected() { if (ResumeLaunchDetected != null) ResumeLaunchDetected(); }
	public static void RaiseABTagUpdated(bool isNew, string tag) { if (ABTagUpdated != null) ABTagUpdated(isNew, tag); }
	public static void RaiseLaunchServiceFinished(bool success) { if (LaunchServiceFinished != null) LaunchServiceFinished(success); }
	public static void RaiseTokenAvailableChange(bool available) { if (TokenAvailableChange != null) TokenAvailableChange(available); }
	public static void RaiseRestorePurchases(bool success, FLIPCurrencyValues values) { if (RestorePurchases != null) RestorePurchases(success, values); }

	internal static void ResetState()
	{
		HwBackButtonPressed = null; MessageAction = null; MessageShown = null; MessageShowFailure = null; MessageClosed = null;
		MessagingServiceFinished = null; ResumeLaunchDetected = null; ABTagUpdated = null; LaunchServiceFinished = null;
		TokenAvailableChange = null; RestorePurchases = null;
	}
}
