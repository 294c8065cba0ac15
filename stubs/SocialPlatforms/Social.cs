// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (ILocalUser, IUserProfile, ILeaderboard, IScore,
// UserScope, TimeScope), answered as by the editor's local platform (SocialPlatforms.Local): Authenticate signs
// in the local user the host names (default id and name "local-user") unless the host refuses; friends and
// leaderboard scores come from what the host registered in Local, filtered by the board's user and time scope
// and ranked highest first; achievement progress reported is kept. Callbacks are called at once, as the
// local platform does.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		public static ILocalUser localUser { get { return Local.User; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool ok = Local.User.authenticated && !string.IsNullOrEmpty(achievementID);
			if (ok) { Local.Progress[achievementID] = progress; Debug.Log("Game Center: achievement " + achievementID + " at " + progress + "% reported"); }
			if (callback != null) callback(ok);
		}

		public static ILeaderboard CreateLeaderboard() { return new Local.Board(); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public enum UserScope { Global, FriendsOnly }
	public enum TimeScope { Today, Week, AllTime }

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
		IUserProfile[] friends { get; }
		bool authenticated { get; }
	}

	public interface IScore
	{
		string leaderboardID { get; set; }
		long value { get; set; }
		DateTime date { get; }
		string formattedValue { get; }
		string userID { get; }
		int rank { get; }
	}

	public interface ILeaderboard
	{
		void LoadScores(Action<bool> callback);
		string id { get; set; }
		UserScope userScope { get; set; }
		TimeScope timeScope { get; set; }
		IScore[] scores { get; }
	}

	public class Local
	{
		// Host: the local user, friends (id, name), scores by board, whether sign-in is refused. Kept: progress.
		public static string UserId = "local-user";
		public static string UserName = "local-user";
		public static bool RefuseSignIn;
		public static readonly Dictionary<string, string> Friends = new Dictionary<string, string>();
		public static readonly List<IScore> Scores = new List<IScore>();
		public static readonly Dictionary<string, double> Progress = new Dictionary<string, double>();

		internal static readonly LocalUser User = new LocalUser();

		public static void AddScore(string leaderboardID, string userID, long value, DateTime date)
		{
			Scores.Add(new Score { leaderboardID = leaderboardID, userID = userID, value = value, date = date });
		}

		internal static void ResetState()
		{
			UserId = UserName = "local-user"; RefuseSignIn = false;
			Friends.Clear(); Scores.Clear(); Progress.Clear();
			User.signedIn = false; User.friendList = new IUserProfile[0];
		}

		internal class Profile : IUserProfile
		{
			public string userName { get; set; }
			public string id { get; set; }
		}

		internal class LocalUser : ILocalUser
		{
			internal bool signedIn;
			internal IUserProfile[] friendList = new IUserProfile[0];

			public string userName { get { return signedIn ? UserName : ""; } }
			public string id { get { return signedIn ? UserId : "0"; } }
			public bool authenticated { get { return signedIn; } }
			public IUserProfile[] friends { get { return friendList; } }

			public void Authenticate(Action<bool> callback)
			{
				// Sign-in fails only when the host sets RefuseSignIn, and a refused call also
				// signs out a user who was signed in; the editor's local platform always signs in.
				signedIn = !RefuseSignIn;
				if (callback != null) callback(signedIn);
			}

			public void LoadFriends(Action<bool> callback)
			{
				if (signedIn)
				{
					List<IUserProfile> list = new List<IUserProfile>();
					foreach (KeyValuePair<string, string> f in Friends) list.Add(new Profile { id = f.Key, userName = f.Value });
					friendList = list.ToArray();
				}
				if (callback != null) callback(signedIn);
			}
		}

		internal class Score : IScore
		{
			public string leaderboardID { get; set; }
			public long value { get; set; }
			public DateTime date { get; set; }
			public string formattedValue { get { return value.ToString(); } }
			public string userID { get; set; }
			public int rank { get; set; }
		}

		internal class Board : ILeaderboard
		{
			public string id { get; set; }
			public UserScope userScope { get; set; }
			public TimeScope timeScope { get; set; }
			public IScore[] scores { get; private set; }

			public Board() { scores = new IScore[0]; timeScope = TimeScope.AllTime; }

			public void LoadScores(Action<bool> callback)
			{
				if (!User.signedIn) { if (callback != null) callback(false); return; }
				DateTime now = DateTime.Now;
				DateTime since = timeScope == TimeScope.Today ? now.Date : timeScope == TimeScope.Week ? now.AddDays(-7) : DateTime.MinValue;
				List<IScore> found = Scores.FindAll(s => s.leaderboardID == id && s.date >= since
					&& (userScope == UserScope.Global || s.userID == UserId || Friends.ContainsKey(s.userID)));
				found.Sort((a, b) => b.value.CompareTo(a.value));
				List<IScore> ranked = new List<IScore>();
				foreach (IScore s in found) ranked.Add(new Score { leaderboardID = s.leaderboardID, userID = s.userID, value = s.value, date = s.date, rank = ranked.Count + 1 });
				scores = ranked.ToArray();
				if (callback != null) callback(true);
			}
		}
	}
}
