// Stand-in for the game service's saved-game slot (the cloud save of the sign-in service behind
// CylaNo.SocialIntergration, "SNS(GPGS)"), written from SocialIntergration's calls. It keeps the last bytes
// saved for the signed-in user (the one user of the UnityEngine.Social stand-in) in a file under
// Application.persistentDataPath, so they survive a restart, and answers them, or null, on load; signed out
// it refuses (false, null).
using System;
using System.IO;
using UnityEngine;

namespace SavedGames
{
	public static class SavedGameSlot
	{
		private static string SlotPath()
		{
			return Path.Combine(Application.persistentDataPath, "savedgame.bin");
		}

		public static void Save(byte[] data, Action<bool> callback)
		{
			bool ok = Social.localUser.authenticated;
			if (ok)
			{
				File.WriteAllBytes(SlotPath(), data);
			}
			callback(ok);
		}

		public static void Load(Action<byte[]> callback)
		{
			bool ok = Social.localUser.authenticated && File.Exists(SlotPath());
			callback(ok ? File.ReadAllBytes(SlotPath()) : null);
		}
	}
}
