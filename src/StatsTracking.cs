/*
 * Collects analytics events into a static batch and sends them as JSON through an Android Java
 * class, and tracks session time and per-session counters across app pauses. initSession, called
 * from Start, starts the analytics session once and creates the batch list, so logging and
 * committing depend on it having run. The logEvent overloads only append to the batch;
 * CommitLogTransaction sends it and empties it. Numbers are reported as buckets from ToRange and
 * the static range tables, not as raw values, and timed events are tracked so that a pause can end
 * every one of them.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatsTracking : MonoBehaviour {
	
	private float sessionStart = 0f;
	
	private static StatsTracking myInstance;
	
	// session details for a single game session
	public static int sessionCount = 0, gemCount = 0, buckCount = 0, spinCount = 0;
	
	private bool startedFlurry = false;

	public static float totalSessionTime = 0f;
	
	/// <summary>
	/// Names of timed events that were started and not yet ended; OnApplicationPause ends each one
	/// and then clears the list.
	/// </summary>
	private List<string> runningEvents = new List<string>();
	
	/// <summary>
	/// Each table must be ascending, because ToRange returns at the first delimiter greater than
	/// the value.
	/// </summary>
	public static int[] rangesInOnesToTens = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 14, 16, 18, 20, 25, 30, 40, 50, 60, 70, 80, 90, 100 };
	
	public static int[] rangesInTens = new int[] { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 110, 120, 130, 140, 150, 160, 170, 180, 190, 200, 210, 220, 230, 240, 250, 260, 270, 280, 290, 300, 500, 1000 };
	
	public static int[] rangesInFiveHun = new int[] { 250, 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 5000, 6000, 7000, 8000, 9000, 10000, 12500, 15000, 17500, 20000, 25000, 30000 };
	
	public static int[] rangesInHundreds = new int[] { 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000, 1100, 1200, 1300, 1400, 1500, 1600, 1700, 1800, 1900, 2000, 2250, 2500, 2750, 3000, 3250, 3500, 3750, 4000 };
	
	public static int[] rangesInThousands = new int[] { 100, 250, 500, 750, 1000, 2000, 3000, 4000, 5000, 6000, 7000, 8000, 9000, 10000, 12500, 15000, 17500, 20000, 25000, 30000, 35000, 40000, 50000, 60000, 80000, 100000, 150000, 200000, 300000 };
	
	public static int[] rangesExponentialish = new int[] { 50, 100, 200, 400, 800, 1600, 3200, 6400, 12800, 25600, 51200, 102400, 204800, 409600, 819200, 1000000 };

	public static StatsTracking GetInstance {
		get {
			return myInstance;
		}
	}
	
	/// <summary>
	/// Keeps one instance alive across scene loads; any later copy destroys its own GameObject.
	/// </summary>
	void Awake () {
		if (myInstance != null) {
			Destroy(gameObject);
			return;
		}
		myInstance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	// Use this for initialization
	void Start () {
		myInstance = this;
		initSession();
	}
	
	/// <summary>
	/// On pause, the time since sessionStart is added to the stored "totalSessionTime", session
	/// stats are committed and timed events are ended. On resume, the counters reset and
	/// sessionStart moves to now, so the next pause counts only the new stretch.
	/// </summary>
	void OnApplicationPause(bool isPaused) {
        if (isPaused) {
			float sessionLength = Time.time - sessionStart;
			float totalSessionTime = KeychainPrefs.GetFloat("totalSessionTime", 0f);
			KeychainPrefs.SetFloat("totalSessionTime", totalSessionTime + sessionLength);
			RecordSessionStats();
			
			foreach (string e in runningEvents) {
				endTimedEventConcurrent(e);
			}
			runningEvents.Clear();
			FlurryAndroid.onEndSession();
        } else {
			if (startedFlurry) {
				FlurryAndroid.onStartSession (GameConstants.FLURRY_ANDROID_KEY());
			}
			sessionCount = 0;
			gemCount = 0;
			buckCount = 0;
			spinCount = 0;
			sessionStart = Time.time;
		}
    }
	
	/// <summary>
	/// Adds the stored total to the current stretch and buckets the seconds, so 1,200 seconds gives
	/// "1000-1500".
	/// </summary>
	public string GetTotalSessionToDate() {
		float currentSession = Time.time - sessionStart;
		float totalSeshTime = KeychainPrefs.GetFloat("totalSessionTime", 0f) + currentSession;
		return ToRange((int)totalSeshTime, rangesInFiveHun);
	}
	
	public void RecordSessionStats () {
		logEvent("Session Ended", new string[] { "Games Played", "Gems Collected", "Bucks Collected", "Spins Collected" },
			new string[] { ToRange(sessionCount, rangesInOnesToTens),
				ToRange(gemCount, rangesInThousands),
				ToRange(buckCount, rangesInOnesToTens),
				ToRange(spinCount, rangesInOnesToTens) }
		);
		CommitLogTransaction();
	}
	
	static List<object> androidEventBatch;
	
	public void initSession () {
		if (!startedFlurry) {
			if (GameConstants.app_platform == "Google") {
				FlurryAndroidAdProvider.SetupAppCircle();
			}
			
			FlurryAndroid.onStartSession (GameConstants.FLURRY_ANDROID_KEY());
			
			startedFlurry = true;
			
			androidEventBatch = new List<object>();
		}
	}
	
	public static void logEvent(string eventName) {
		Dictionary<string, object> eventDetails = new Dictionary<string, object>();
		eventDetails.Add("eventName", eventName);
		eventDetails.Add("isTimed", false);
		androidEventBatch.Add(eventDetails);
	}
	
	public static void logEvent(string eventName, Dictionary<string, string> parameters) {
		if (GameValues.isHackedDevice) {
			return;
		}
		
		Dictionary<string, object> eventDetails = new Dictionary<string, object>();
		eventDetails.Add("eventName", eventName);
		eventDetails.Add("isTimed", false);
		if (parameters.Count > 0) {
			eventDetails.Add("parameters", parameters);
		}
		androidEventBatch.Add(eventDetails);
	}
	
	/// <summary>
	/// Sends the whole batch as one JSON array of event dictionaries in a single static Java call,
	/// then starts a new list; an empty batch sends nothing.
	/// </summary>
	public static void CommitLogTransaction() {
		if (androidEventBatch.Count == 0) {
			return;
		}
		string jsonEvent = MiniJSON.Json.Serialize(androidEventBatch);
		using (AndroidJavaClass jc = new AndroidJavaClass("com.brinerex.proxyprime31.FlurryEventProxy")) {
			jc.CallStatic("batchFlurryEvents", jsonEvent);
		}
		androidEventBatch = new List<object>();
	}
	
	public static void logEvent(string eventName, string parameterName, string parameterValue) {
		if (GameValues.isHackedDevice) {
			return;
		}
		
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		if (parameterName != null) {
			parameters.Add(parameterName, parameterValue);
		}
		logEvent(eventName, parameters);
	}
	
	/// <summary>
	/// Pairs names and values by index. A duplicate name throws from Dictionary.Add, and a values
	/// array shorter than the names throws an index error.
	/// </summary>
	public static void logEvent(string eventName, string[] parameterNames, string[] parameterValues) {
		if (GameValues.isHackedDevice) {
			return;
		}
		
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		if (parameterNames != null) {
			int i = 0;
			foreach (string name in parameterNames) {
				parameters.Add(name, parameterValues[i++]);
			}
		}
		logEvent(eventName, parameters);
	}
	
	/// <summary>
	/// The start is queued and reaches the native side only on the next commit, while endTimedEvent
	/// sends its end directly.
	/// </summary>
	public static void startTimedEvent(string eventName) {
		if (GameValues.isHackedDevice) {
			return;
		}
		myInstance.runningEvents.Add(eventName);
		Dictionary<string, object> eventDetails = new Dictionary<string, object>();
		eventDetails.Add("eventName", eventName);
		eventDetails.Add("isTimed", true);
		androidEventBatch.Add(eventDetails);
	}
	
	public static void endTimedEvent(string eventName) {
		if (GameValues.isHackedDevice) {
			return;
		}
		myInstance.runningEvents.Remove(eventName);
		FlurryAndroid.endTimedEvent(eventName);
	}

	/// <summary>
	/// Leaves runningEvents untouched, which lets OnApplicationPause call it inside its foreach
	/// over that list without changing the list during enumeration.
	/// </summary>
	public static void endTimedEventConcurrent(string eventName) {
		if (GameValues.isHackedDevice) {
			return;
		}
		FlurryAndroid.endTimedEvent(eventName);
	}

	/// <summary>
	/// Logs four events under the same "GameStats-" name, one parameter each, and sends them in one
	/// commit.
	/// </summary>
	public static void GameOverStats(int distance, int gems, int bucks, int spins, string gameMode) {
		string eventName = "GameStats-" + gameMode;
		logEvent(eventName, "distanceRun", ToRange(distance, rangesInFiveHun));
		logEvent(eventName, "gemsCollected", ToRange(gems, rangesInHundreds));
		logEvent(eventName, "bucksCollected", ToRange(bucks, rangesInOnesToTens));
		logEvent(eventName, "spinsCollected", ToRange(spins, rangesInOnesToTens));
		CommitLogTransaction();
	}
	
	/// <summary>
	/// The lower bound is inclusive. With rangesInOnesToTens, 15 gives "14-16", 10 gives "10-12"
	/// and 0 gives "0-1", while 150 passes every delimiter and gives "&gt;100". An empty table
	/// returns an empty string.
	/// </summary>
	public static string ToRange(int i, int[] rangeDelimits) {
		for (int t = 0; t < rangeDelimits.Length; t++) {
			if (i < rangeDelimits[t] && t == 0) {
				return "0-" + rangeDelimits[t];
			}
			if (i < rangeDelimits[t]) {
				return rangeDelimits[t - 1] + "-" + rangeDelimits[t];
			}
			if (t == rangeDelimits.Length - 1) {
				return ">" + rangeDelimits[rangeDelimits.Length - 1];
			}
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Walks the table the same way as ToRange but returns the lower bound as a number: 15 gives
	/// 14, a value below the first delimiter gives 0, and a value past the last gives the last
	/// delimiter.
	/// </summary>
	public static int ToNumericRangeBottom(int i, int[] rangeDelimits) {
		for (int t = 0; t < rangeDelimits.Length; t++) {
			if (i < rangeDelimits[t] && t == 0) {
				return 0;
			}
			if (i < rangeDelimits[t]) {
				return rangeDelimits[t - 1];
			}
			if (t == rangeDelimits.Length - 1) {
				return rangeDelimits[rangeDelimits.Length - 1];
			}
		}
		return 0;
	}
	
	/// <summary>
	/// Double version of the same bucketing, with the same inclusive lower bounds.
	/// </summary>
	static string ToRange(double i, double[] rangeDelimits) {
		for (int t = 0; t < rangeDelimits.Length; t++) {
			if (i < rangeDelimits[t] && t == 0) {
				return "0-" + rangeDelimits[t];
			}
			if (i < rangeDelimits[t]) {
				return rangeDelimits[t - 1] + "-" + rangeDelimits[t];
			}
			if (t == rangeDelimits.Length - 1) {
				return ">" + rangeDelimits[rangeDelimits.Length - 1];
			}
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Joins the values with commas, so {1, 2, 3} becomes "1,2,3" and an empty array becomes an
	/// empty string.
	/// </summary>
	static string IntArrayToString(int[] ints) {
		string[] strings = new string[ints.Length];
		for (int i = 0; i < ints.Length; i++) {
			strings[i] = ints[i].ToString();
		}
		return string.Join(",", strings);
	}
}
