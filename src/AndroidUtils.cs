// Device helpers of the Android build.
using UnityEngine;

public static class AndroidUtils
{
	public static string GetUDID()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}
}
