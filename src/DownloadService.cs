/*
 * Downloads one URL through Service, writes the bytes to a file and raises Downloaded with the
 * file path.
 */
using UnityEngine;
using FLU;
using System.IO;

public class DownloadService : Service
{
	string path;

	public delegate void DownloadedHandler (string path);

	public event DownloadedHandler Downloaded;

	public void download (string url, string p)
	{
		path = p;
		if (path == null)
		  path = Application.persistentDataPath + "/" + url.Substring(url.LastIndexOf("/") + 1);
		Debug.Log ("Downloading " + url + " into " + path);
		Execute (url);
	}

	protected override void OnData (byte[] data)
	{
		base.OnData (data);
		try {
			// FileMode.Create overwrites an existing file; a write that throws is reported as a
			// failure, not as Downloaded.
			FileStream stream = new FileStream(path, FileMode.Create);
			stream.Write(data, 0, data.Length);
			stream.Close();
		} catch (System.Exception e) {
			Debug.Log("Failed to download: " + e.ToString());
			OnFailed(e.Message);
			return;
		}
		if (Downloaded != null) {
			Downloaded(path);
		}
	}

	protected override void OnFailed (string error)
	{
		base.OnFailed (error);

	}
}
