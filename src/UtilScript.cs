/*
 * Small shared helpers: logging through Debug, layer changes down a hierarchy, Unix time, the
 * date form Facebook sends, number formatting and the low-end device test.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class UtilScript
{
	static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static void Log(object message)
	{
		Debug.Log(message);
	}

	public static void LogWarning(object message)
	{
		Debug.LogWarning(message);
	}

	public static void LogError(object message)
	{
		Debug.LogError(message);
	}

	public static void SetLayerRecursively(GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform)
		{
			SetLayerRecursively(child.gameObject, layer);
		}
	}

	// Seconds since 1970 (UTC) from the device clock.
	public static float CurrentUnixTime()
	{
		return (float)UnixTime(DateTime.UtcNow);
	}

	public static double UnixTime(DateTime time)
	{
		return (time.ToUniversalTime() - epoch).TotalSeconds;
	}

	// Facebook birthdays come as "MM/DD/YYYY", or "YYYY" or "MM/DD" when the user hides part;
	// without a year there is no date to return.
	public static DateTime? ParseFBDate(string date)
	{
		DateTime parsed;
		if (date != null && DateTime.TryParseExact(date.Trim(), new string[] { "MM/dd/yyyy", "yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
		{
			return parsed;
		}
		return null;
	}

	// 1234567 -> "1,234,567"
	public static string FormatNumber(long number)
	{
		return number.ToString("N0", CultureInfo.InvariantCulture);
	}

	// A device with less than 1 GB of memory gets the cheaper effects.
	public static bool isShittyDevice()
	{
		return SystemInfo.systemMemorySize < 1024;
	}
}
