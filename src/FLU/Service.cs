/*
 * Base for one-shot web requests. Execute starts a WWW request and a timeout watcher as
 * coroutines, and whichever finishes first decides the outcome. Results go to the overridable
 * OnData or OnFailed, which raise the Data and Failed events. By default the host GameObject is
 * then destroyed.
 */
using UnityEngine;
using System.Collections;

namespace FLU
{
	public abstract class Service : MonoBehaviour
	{
		public delegate void DataHandler (byte[] data);

		public event DataHandler Data;

		public delegate void FailedHandler (string error);

		public event FailedHandler Failed;
		
		public float timeout = 30;
		public bool destroyWhenFinished = true;
		
		private bool running;
		private bool didTimeOut;
		private WWW www;

		protected Service ()
		{
		}

		public void Awake() {
		  DontDestroyOnLoad (this);
		}

		public void Execute (string requestURL)
		{
			// An instance runs one request at a time; a second Execute while running is logged and
			// dropped.
			if (running)
			{
				Debug.LogError ("Service is already running.");
				return;
			}
			
			running = true;
			didTimeOut = false;
			www = new WWW (requestURL);
			StartCoroutine (WaitForRequest(www));
			StartCoroutine (WaitForTimeout());
		}

		public void Execute (string requestURL, WWWForm form)
		{
			if (running)
			{
				Debug.LogError ("Service is already running.");
				return;
			}
			
			running = true;
			didTimeOut = false;
			www = new WWW (requestURL, form);
			StartCoroutine (WaitForRequest(www));
			StartCoroutine (WaitForTimeout());
		}

		public void Cancel()
		{
			if (running)
			{
				running = false;
				
				www.Dispose();
				www = null;
				
				if (destroyWhenFinished) Object.Destroy (gameObject);
			}
		}
		
		public bool IsRunning()
		{
			return running;
		}
		
		public float progress {
			get {
				return www.progress;
			}
		}
		
		IEnumerator WaitForTimeout()
		{
			// Uses real time, so the timeout still runs out when Time.timeScale is 0.
			float timeoutTime = Time.realtimeSinceStartup + timeout;
			while (running && !didTimeOut && !www.isDone)
			{
				didTimeOut = Time.realtimeSinceStartup >= timeoutTime;
				if (!didTimeOut)
					yield return 0;
			}
			
			if (didTimeOut)
			{
				Cancel ();
				OnFailed("Request timed out");
			}
		}
		
		IEnumerator WaitForRequest (WWW www)
		{
			yield return www;
			
			// on success
			if (!didTimeOut)
			{
				// A timed-out request has already been cancelled and reported, so only requests
				// that finish in time get here.
				running = false;
				
				// check for errors
				if (www.error != null)
				{
					OnFailed(www.error);
				}
				else
				{
					OnData(www.bytes);
				}
				
				if (destroyWhenFinished) Object.Destroy (gameObject);
			}
		}
		
		protected virtual void OnData (byte[] data)
		{
			if (Data != null)
			{
				Data (data);
			}
		}
		
		protected virtual void OnFailed (string error)
		{
			if (Failed != null)
			{
				Failed (error);
			}
		}
	}
}
