// Stand-in for the game's native Android swipe-gesture plugin. Recognizers register a GameObject name and a
// method; the host's swipe (Swipe("left"|"right"|"up"|"down")) sends the method, with the direction, to each
// registered object that is active, as the plugin's UnitySendMessage does.
using System.Collections.Generic;

public static class AndroidSwipeBinding
{
	static readonly List<KeyValuePair<string, string>> recognizers = new List<KeyValuePair<string, string>>();

	public static void addGestureRecognizer(string gameObjectName, string methodName)
	{
		KeyValuePair<string, string> r = new KeyValuePair<string, string>(gameObjectName, methodName);
		if (!recognizers.Contains(r)) recognizers.Add(r);
	}

	// Returns how many recognizers' objects got the swipe.
	public static int Swipe(string direction)
	{
		int sent = 0;
		foreach (KeyValuePair<string, string> r in recognizers.ToArray()) if (SdkHost.Send(r.Key, r.Value, direction)) sent++;
		return sent;
	}

	internal static void ResetState() { recognizers.Clear(); }
}
