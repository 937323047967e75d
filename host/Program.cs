// The start: plays the Unity player's part. It boots the game from the booting scene through the loading
// scene to the game scene, starts the selected stage the way the title's start button does, plays a few
// seconds and quits through GameSystem.Quit. The log is printed as the game writes it.
using System;
using System.IO;
using UnityEngine;

namespace CylaNo.Host
{
	public static class Program
	{
		private const int MaxFrames = 60 * 60;

		public static int Main(string[] args)
		{
			string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
			string data = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CylaNo");
			Directory.CreateDirectory(data);
			Console.WriteLine("Host: Resources " + resources + ", persistentDataPath " + data);

			Scenes.Start(resources, data);
			if (!EngineLoop.RunUntil(() => Scenes.IngameLoaded, MaxFrames)) return Fail("the game scene did not load");
			Console.WriteLine("Host: game scene loaded, coins " + GameData.Get().m_coin.Get() + ", next stage " + GameData.Get().NextStage(Type.EGameMode.Normal));

			if (!Scenes.StartStage(MaxFrames)) return Fail("the stage did not start");
			Player player = GameSystem.Get().Actor.Player;
			Console.WriteLine("Host: playing stage " + (GameProperty.Get().m_stage.Get() + 1) + " as " + player.name + " at " + player.Transform.position);

			EngineLoop.RunSeconds(3f);
			Console.WriteLine("Host: after 3 s the player is at " + player.Transform.position);

			GameSystem.Get().Quit();
			if (!EngineLoop.RunUntil(() => EngineLoop.QuitRequested, MaxFrames)) return Fail("the game did not quit");
			EngineLoop.Quit();
			Console.WriteLine("Host: quit, saved to " + data + (EngineLoop.Errors.Count > 0 ? ", errors logged: " + EngineLoop.Errors.Count : ""));
			return 0;
		}

		private static int Fail(string why)
		{
			Console.WriteLine("Host: " + why);
			return 1;
		}
	}
}
