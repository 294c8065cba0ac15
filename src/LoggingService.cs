/*
 * Keeps the outcome of its last request in public fields so other code can poll it; each outcome
 * clears the other's fields.
 */
using UnityEngine;

public class LoggingService : FLU.Service
{
	public bool didSucceed;
	public byte[] data;
	public string error;

	protected override void OnData(byte[] data)
	{
		base.OnData (data);

		didSucceed = true;
		this.data = data;
		error = null;
		Debug.Log ("Service finished loading: " + System.Text.Encoding.UTF8.GetString(data));
	}
	
	protected override void OnFailed(string error)
	{
		base.OnFailed (error);
		
		didSucceed = false;
		data = null;
		this.error = error;
		Debug.Log ("Service failed: " + error);
	}
}
