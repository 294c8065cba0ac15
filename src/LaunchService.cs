using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using FLU;

/// <summary>
/// Reports one app launch to the stats server as a GET query. The query carries device, locale and
/// time details, plus a SHA-1 key over the counts and device id. When the server answers, the push
/// token is stored in PlayerPrefs.
/// </summary>
public class LaunchService : Service
{
	private RequestFactory requestFactory;

    /// <summary>
    /// Kept from reportLaunch so OnData can store the same token once the request succeeds.
    /// </summary>
    private string token;
	
	public LaunchService()
	{
		requestFactory = new RequestFactory ("services.example");
		requestFactory.useSSL = true;
	}
	
	public void reportLaunch(string guid, string token, int launchCount, int exitCount)
	{
        this.token = token;


		Dictionary<string, string> query = new Dictionary<string, string>();
		query["appid"] = GameConstants.appId;
		query["app_version"] = Platform.getAppVersion ();
		query["udid"] = SystemInfo.deviceUniqueIdentifier;
		query["os"] = SystemInfo.operatingSystem;
		query["type"] = SystemInfo.deviceModel;
		query["language"] = Platform.getLanguage();
		query["country"] = Platform.getCountry();
		query["guid"] = guid;
        if (token != null) {
		  query["token"] = token;
        }
		// Report has already left the running launch out: 5 launches and 3 exits give 2 crashes,
		// and negative results become 0.
		int crashCount = launchCount - exitCount;
		if (crashCount < 0) crashCount = 0;
		query["crashes"] = crashCount.ToString();
		query["launches"] = launchCount.ToString ();
		query["timestamp"] = string.Format( "{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now );
		TimeSpan utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
		// Seconds divided by 36 give hours times 100: an offset of +2 hours is 7200 / 36 = 200,
		// printed "0200", and -5 hours prints "-0500".
		query["timezone"] = string.Format("{0:0000}", utcOffset.TotalSeconds / 36.0);
		query["key"] = createHash(launchCount, crashCount, SystemInfo.deviceUniqueIdentifier);

		string requestURL = requestFactory.BuildRequest ("/stats/launch.php", query);
		Execute (requestURL);
	}

	private string createHash(int launchCount, int crashCount, string udid) {
		string hashString = createHashString(launchCount, crashCount, udid);

		SHA1 sha1 = new SHA1CryptoServiceProvider();
		byte[] hash = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(hashString));
		System.Text.StringBuilder hexString = new System.Text.StringBuilder(hash.Length * 2);
		// Two lower-case hex digits per byte make the 20-byte SHA-1 key 40 characters long.
		foreach (byte b in hash) {
			hexString.AppendFormat("{0:x2}", b);
		}
		return hexString.ToString();
	}

	private string createHashString(int launchCount, int crashCount, string udid) {
		const string iv = "HASH_IV_PLACEHOLDER";
		const string salt = "HASH_SALT_PLACEHOLDER";
		string lcString = launchCount.ToString();
		string ccString = crashCount.ToString();
		// Fixed order with no separators: the two constants, device id, crash count, then launch
		// count.
		return iv + salt + udid + ccString + lcString;
	}

	
	protected override void OnData(byte[] data)
	{
		base.OnData (data);
        if (token != null) {
		  PlayerPrefs.SetString("iOSPushTokenReported", token);
		  KeychainPrefs.Save();
        }
		Debug.Log ("Reported token!");
	}
	
	protected override void OnFailed(string error)
	{
		base.OnFailed (error);
		
		Debug.LogWarning("Launch service failed: " + error);
	}
}
