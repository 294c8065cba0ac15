// Stand-in for Prime31's ResultLogger: writes a readable form of a plugin result to the log and keeps it.
using System.Collections.Generic;
using UnityEngine;

public static class ResultLogger
{
	public static readonly List<string> Logged = new List<string>();

	public static void logObject(object result)
	{
		string text = result == null ? "null" : MiniJSON.Json.Serialize(result);
		Logged.Add(text);
		Debug.Log(text);
	}
}
