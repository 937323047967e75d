// Stand-in for UnityEngine's Social API and UnityEngine.SocialPlatforms (Unity cannot run here): a plain
// sign-in service on this machine. Authenticate succeeds at once (unless a test set SignInRefused); scores
// and achievement progress are accepted while the user is signed in (answering false otherwise); the
// leaderboard UI counts the times it was shown.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
		IUserProfile[] friends { get; }
	}

	public interface IAchievement
	{
		void ReportProgress(Action<bool> callback);
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
	}

	public interface IAchievementDescription
	{
	}
}

namespace UnityEngine
{
	public static class Social
	{
		private sealed class LocalUser : ILocalUser
		{
			private bool m_authenticated = false;

			public string userName { get { return "Player"; } }
			public bool authenticated { get { return m_authenticated; } }
			public IUserProfile[] friends { get { return new IUserProfile[0]; } }

			public void Authenticate(Action<bool> callback)
			{
				m_authenticated = !SignInRefused;
				if (null != callback)
				{
					callback(m_authenticated);
				}
			}

			public override string ToString()
			{
				return userName;
			}
		}

		private sealed class Achievement : IAchievement
		{
			public string id { get; set; } = string.Empty;
			public double percentCompleted { get; set; } = 0.0;
			public bool completed { get { return 100.0 <= percentCompleted; } }

			public void ReportProgress(Action<bool> callback)
			{
				bool ok = ms_local_user.authenticated && !string.IsNullOrEmpty(id);
				if (null != callback)
				{
					callback(ok);
				}
			}

			public override string ToString()
			{
				return id + " - " + percentCompleted;
			}
		}

		private static LocalUser ms_local_user = new LocalUser();

		public static ILocalUser localUser { get { return ms_local_user; } }

		public static IAchievement CreateAchievement()
		{
			return new Achievement();
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			if (null != callback)
			{
				callback(ms_local_user.authenticated);
			}
		}

		// No UI here.
		public static void ShowAchievementsUI()
		{
		}

		// Stand-in only: a test's own call makes the service refuse sign-in (a device without it).
		public static bool SignInRefused { get; set; }

		// No UI here: it counts the times it was shown (stand-in only).
		public static int LeaderboardShown { get; private set; }
		public static void ShowLeaderboardUI()
		{
			LeaderboardShown++;
		}

		// Stand-in only: a fresh, signed-out service (for EngineLoop.Reset).
		internal static void Reset()
		{
			ms_local_user = new LocalUser();
			LeaderboardShown = 0;
			SignInRefused = false;
		}
	}
}
