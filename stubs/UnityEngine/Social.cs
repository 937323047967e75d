// Stand-in for UnityEngine's Social API and UnityEngine.SocialPlatforms (Unity cannot run here): a plain
// sign-in service on this machine. Authenticate succeeds at once; scores and achievement progress are
// accepted while the user is signed in (answering false otherwise).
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
				m_authenticated = true;
				if (null != callback)
				{
					callback(true);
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

		// Stand-in only: a fresh, signed-out service (for EngineLoop.Reset).
		internal static void Reset()
		{
			ms_local_user = new LocalUser();
		}
	}
}
