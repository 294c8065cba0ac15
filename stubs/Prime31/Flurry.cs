// Stand-in for Prime31's Flurry plugin for Android: FlurryAndroid (analytics session, timed events, AppCircle
// offers, user cookies) and FlurryOffer. Everything given is recorded for the host. Once AppCircle is enabled,
// an offer request is filled with the next offer the host queued, else with a blank placeholder offer.
using System.Collections.Generic;

public class FlurryOffer
{
	public long id;
	public string name = "";
	public string description = "";
	public string imagePath = "";
}

public static class FlurryAndroid
{
	public static string SessionKey;
	public static bool InSession;
	public static string AppCircleIntent;
	public static readonly List<string> EndedTimedEvents = new List<string>();
	public static readonly Dictionary<string, string> UserCookies = new Dictionary<string, string>();
	public static readonly Queue<FlurryOffer> QueuedOffers = new Queue<FlurryOffer>();
	public static readonly List<FlurryOffer> OffersGiven = new List<FlurryOffer>();
	public static readonly List<long> AcceptedOffers = new List<long>();

	public static void onStartSession(string apiKey) { SessionKey = apiKey; InSession = true; }

	public static void onEndSession() { InSession = false; }

	public static void endTimedEvent(string eventName) { EndedTimedEvents.Add(eventName); }

	public static void enableAppCircle(string intent) { AppCircleIntent = intent; }

	public static FlurryOffer getOffer(string hookName)
	{
		if (AppCircleIntent == null) return null;
		FlurryOffer offer = QueuedOffers.Count > 0 ? QueuedOffers.Dequeue() : new FlurryOffer();
		if (offer.id == 0) offer.id = OffersGiven.Count + 1;
		OffersGiven.Add(offer);
		return offer;
	}

	public static void clearUserCookies() { UserCookies.Clear(); }

	public static void addUserCookie(string key, string value) { UserCookies[key] = value; }

	public static void acceptOffer(long offerId) { AcceptedOffers.Add(offerId); }

	internal static void ResetState()
	{
		SessionKey = null; InSession = false; AppCircleIntent = null;
		EndedTimedEvents.Clear(); UserCookies.Clear(); QueuedOffers.Clear(); OffersGiven.Clear(); AcceptedOffers.Clear();
	}
}
