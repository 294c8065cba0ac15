// Stand-in for Prime31's Facebook plugin for Android: FacebookAndroid, FacebookManager, Facebook.instance.graphRequest
// and Prime31.HTTPVerb. A login signs in the local user the host describes (default id "1", name "local-user");
// dialogs (feed posts, app requests) are kept in Posts; graph requests answer, as the plugin's JSON does
// (Hashtable, ArrayList, long, string), from that user, the friends and scores the host registered and the
// scores posted: "me", "me/friends", "me/scores" (GET and POST) and "fql" (the user, friend and score tables).
// Answers and events come on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prime31;

namespace Prime31
{
	public enum HTTPVerb { GET, POST, PUT, DELETE }
}

public class Facebook
{
	public class Friend { public string id; public string name; public string picture; public bool appUser = true; }

	public static readonly Facebook instance = new Facebook();

	// Host: the local user, extra fields of "me" (gender, birthday...), friends, best scores by user id (the
	// local user's own is set by a posted score), whether logins are refused. Kept: dialogs shown, by kind.
	public static string UserId = "1";
	public static string UserName = "local-user";
	public static readonly Hashtable Profile = new Hashtable();
	public static readonly List<Friend> Friends = new List<Friend>();
	public static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
	public static bool RefuseLogin;
	public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Posts = new List<KeyValuePair<string, Dictionary<string, string>>>();

	public static void AddFriend(string id, string name, long? score = null, bool appUser = true, string picture = null)
	{
		Friends.Add(new Friend { id = id, name = name, appUser = appUser, picture = picture });
		if (score.HasValue) Scores[id] = score.Value;
	}

	public void graphRequest(string path, Action<string, object> completionHandler)
	{
		graphRequest(path, HTTPVerb.GET, null, completionHandler);
	}

	public void graphRequest(string path, HTTPVerb verb, Dictionary<string, object> parameters, Action<string, object> completionHandler)
	{
		Dictionary<string, object> p = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
		SdkHost.Later(() => {
			string error = "no open session";
			object result = FacebookAndroid.isSessionValid() ? Answer((path ?? "").Trim('/'), verb, p, out error) : null;
			if (completionHandler != null) completionHandler(error, error == null ? result : null);
		});
	}

	static object Answer(string path, HTTPVerb verb, Dictionary<string, object> p, out string error)
	{
		error = null;
		if (path == "me" && verb == HTTPVerb.GET)
		{
			Hashtable me = new Hashtable(Profile);
			me["id"] = UserId;
			me["name"] = UserName;
			return me;
		}
		if (path == "me/friends" && verb == HTTPVerb.GET)
		{
			ArrayList list = new ArrayList();
			foreach (Friend f in Friends) list.Add(new Hashtable { { "id", f.id }, { "name", f.name } });
			return Data(list);
		}
		if (path == "me/scores" && verb == HTTPVerb.GET)
		{
			ArrayList list = new ArrayList();
			if (Scores.ContainsKey(UserId))
				list.Add(new Hashtable { { "score", Scores[UserId] }, { "user", new Hashtable { { "id", UserId }, { "name", UserName } } } });
			return Data(list);
		}
		long score;
		if (path == "me/scores" && verb == HTTPVerb.POST)
		{
			if (p.ContainsKey("score") && p["score"] != null && long.TryParse(p["score"].ToString(), out score))
			{
				Scores[UserId] = score;
				UnityEngine.Debug.Log("Facebook: score " + score + " reported");
				return true;
			}
			error = "(#100) score must be an integer";
			return null;
		}
		if (path == "fql" && verb == HTTPVerb.GET && p.ContainsKey("q"))
		{
			string q = p["q"] as string ?? "";
			IDictionary multi = MiniJSON.Json.Deserialize(q) as IDictionary;
			if (multi == null) return Data(Rows(q));
			ArrayList sets = new ArrayList();
			foreach (DictionaryEntry e in multi) sets.Add(new Hashtable { { "name", e.Key }, { "fql_result_set", Rows(e.Value as string ?? "") } });
			return Data(sets);
		}
		error = "unsupported graph request: " + verb + " " + path;
		return null;
	}

	static Hashtable Data(ArrayList list) { return new Hashtable { { "data", list } }; }

	// Plain reading of a FQL query: the score table gives friends' scores, the user table the local user
	// ("uid = me()") or the friends (only app users when "is_app_user" is asked).
	static ArrayList Rows(string query)
	{
		string q = query.ToLowerInvariant().Replace(" ", "");
		ArrayList rows = new ArrayList();
		if (q.Contains("fromscore"))
		{
			foreach (Friend f in Friends)
				if (Scores.ContainsKey(f.id)) rows.Add(new Hashtable { { "user_id", f.id }, { "value", Scores[f.id] } });
		}
		else if (q.Contains("fromuser") && q.Contains("uid=me()"))
		{
			rows.Add(new Hashtable { { "uid", Uid(UserId) }, { "name", UserName }, { "pic_square", Profile["pic_square"] } });
		}
		else if (q.Contains("fromuser"))
		{
			foreach (Friend f in Friends)
				if (f.appUser || !q.Contains("is_app_user")) rows.Add(new Hashtable { { "uid", Uid(f.id) }, { "name", f.name }, { "pic_square", f.picture } });
		}
		return rows;
	}

	static object Uid(string id) { long n; return long.TryParse(id, out n) ? (object)n : id; }

	internal static void ResetState()
	{
		UserId = "1"; UserName = "local-user"; RefuseLogin = false;
		Profile.Clear(); Friends.Clear(); Scores.Clear(); Posts.Clear();
		FacebookAndroid.ResetState();
		FacebookManager.ClearHandlers();
	}
}

public static class FacebookManager
{
	public static event Action sessionOpenedEvent;
	public static event Action<string> loginFailedEvent;
	public static event Action<string> dialogCompletedWithUrlEvent;
	public static event Action<string> dialogFailedEvent;

	internal static void Login(string failure)
	{
		if (failure == null) { if (sessionOpenedEvent != null) sessionOpenedEvent(); }
		else if (loginFailedEvent != null) loginFailedEvent(failure);
	}

	internal static void Dialog(string url, string failure)
	{
		if (failure == null) { if (dialogCompletedWithUrlEvent != null) dialogCompletedWithUrlEvent(url); }
		else if (dialogFailedEvent != null) dialogFailedEvent(failure);
	}

	internal static void ClearHandlers() { sessionOpenedEvent = null; loginFailedEvent = null; dialogCompletedWithUrlEvent = null; dialogFailedEvent = null; }
}

public static class FacebookAndroid
{
	static bool session;
	public static bool Initialized;
	public static string[] Permissions;

	public static void init() { Initialized = true; }

	public static bool isSessionValid() { return session; }

	public static string getAccessToken() { return session ? "local-token-" + Facebook.UserId : null; }

	public static void loginWithReadPermissions(string[] permissions)
	{
		SdkHost.Later(() => {
			if (Facebook.RefuseLogin) { FacebookManager.Login("login refused"); return; }
			session = true;
			Permissions = permissions;
			FacebookManager.Login(null);
		});
	}

	public static void logout() { session = false; Permissions = null; }

	public static void showDialog(string dialogType, Dictionary<string, string> parameters)
	{
		Dictionary<string, string> p = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters);
		SdkHost.Later(() => {
			if (!session) { FacebookManager.Dialog(null, "no open session"); return; }
			Facebook.Posts.Add(new KeyValuePair<string, Dictionary<string, string>>(dialogType, p));
			UnityEngine.Debug.Log("Facebook " + dialogType + ": " + string.Join(", ", p.Select(kv => kv.Key + "=" + kv.Value)));
			string id = Facebook.UserId + "_" + Facebook.Posts.Count;
			FacebookManager.Dialog((dialogType == "apprequests" ? "fbconnect://success?request=" : "fbconnect://success?post_id=") + id, null);
		});
	}

	internal static void ResetState() { session = false; Initialized = false; Permissions = null; }
}
