// The start: plays the Unity player's part. It boots the game from the booting scene through the loading
// scene to the game scene, starts the selected stage the way the title's start button does, plays a few
// seconds, then the back key goes home to the title and, there, quits through GameSystem.Quit. The log is
// printed as the game writes it.
// `editor [data-folder]`: starts as Play in the "editor" scene, places a few blocks, plays a test run and stops it.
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
			bool editor = args.Length > 0 && args[0] == "editor";
			if (editor) args = args[1..];
			string data = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CylaNo");
			Directory.CreateDirectory(data);
			Console.WriteLine("Host: Resources " + resources + ", persistentDataPath " + data);

			if (editor) return RunEditor(resources, data);
			bool saved = Directory.GetFiles(data).Length > 0;
			Scenes.Start(resources, data);
			if (!EngineLoop.RunUntil(() => Scenes.IngameLoaded, MaxFrames)) return Fail("the game scene did not load");
			Console.WriteLine("Host: game scene loaded" + (saved ? " from the saved game" : " (new game)") + ", coins " + GameData.Get().m_coin.Get() + ", next stage " + GameData.Get().NextStage(Type.EGameMode.Normal));

			if (!Scenes.StartStage(MaxFrames)) return Fail("the stage did not start");
			Player player = GameSystem.Get().Actor.Player;
			Console.WriteLine("Host: playing stage " + (GameProperty.Get().m_stage.Get() + 1) + " as " + player.name + " at " + player.Transform.position);

			// a finger on the right half of the screen through the count-down and a few seconds of play.
			GameObject right = Scenes.Get<PanelGamePlay>().m_trigger_right.gameObject;
			UnityEngine.EventSystems.PointerEventData finger = new UnityEngine.EventSystems.PointerEventData(null);
			UnityEngine.EventSystems.ExecuteEvents.Execute(right, finger, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
			EngineLoop.RunSeconds(2.3f);
			UnityEngine.EventSystems.ExecuteEvents.Execute(right, finger, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
			EngineLoop.RunSeconds(0.5f);
			Console.WriteLine("Host: after the count-down and a moment holding the right side the player is at " + player.Transform.position + " (" + player.BehaviourController.ActivedBehaviour.Name + ")");

			// the back key in play goes home to the title; on the title it quits.
			Scenes.PressKey(KeyCode.Escape);
			if (!Scenes.WaitUnlocked(Scenes.Get<PanelTitle>(), MaxFrames)) return Fail("the game did not go home");
			Scenes.PressKey(KeyCode.Escape);
			if (!EngineLoop.RunUntil(() => EngineLoop.QuitRequested, MaxFrames)) return Fail("the game did not quit");
			EngineLoop.Quit();
			Console.WriteLine("Host: quit, saved to " + data + (EngineLoop.Errors.Count > 0 ? ", errors logged: " + EngineLoop.Errors.Count : ""));
			return 0;
		}

		/// The developer's test in the editor scene: normal blocks, the spawn and a goal on them, Return to play
		/// (Return again to run), a few seconds holding the right arrow, Return to stop.
		private static int RunEditor(string resources, string data)
		{
			Scenes.StartEditor(resources, data);
			if (!EngineLoop.RunUntil(() => Scenes.IngameLoaded, MaxFrames)) return Fail("the editor scene did not load");
			StageEditor stage = Scenes.Get<StageEditor>();
			Input.SetKey(KeyCode.Space, true);
			foreach (var (block, row, column) in new[] { (Type.EBlock.Block_Normal_1, 3, 1), (Type.EBlock.Block_Normal_1, 4, 1), (Type.EBlock.Block_Normal_1, 5, 1), (Type.EBlock.Block_Spawn, 3, 2), (Type.EBlock.Block_Goal, 5, 2) }) {
				stage.m_selected_block = block;
				stage.OnMousePressing(row, column);
			}
			Input.SetKey(KeyCode.Space, false);
			// the inspector's apply builds the rest of the grid (the walls filled around it).
			stage.ApplyModifiedProperties();
			Console.WriteLine("Host: editor grid " + stage.m_row_cnt + "x" + stage.m_column_cnt + ", placed a floor of normal blocks, the spawn and the goal on it");

			for (int press = 0; press < 2; ++press) Scenes.PressKey(KeyCode.Return);
			Player player = GameSystem.Get().Actor.Player;
			if (!stage.m_playing || null == player) return Fail("the test run did not start");
			Console.WriteLine("Host: test run, player at " + player.Transform.position);
			Input.SetKey(KeyCode.RightArrow, true);
			EngineLoop.RunSeconds(3f);
			Input.SetKey(KeyCode.RightArrow, false);
			Console.WriteLine("Host: after 3 s running right the player is at " + player.Transform.position);

			Scenes.PressKey(KeyCode.Return);
			Console.WriteLine("Host: test run stopped" + (stage.m_playing ? " (still playing!)" : "") + (EngineLoop.Errors.Count > 0 ? ", errors logged: " + EngineLoop.Errors.Count : ""));
			return stage.m_playing ? 1 : 0;
		}

		private static int Fail(string why)
		{
			Console.WriteLine("Host: " + why);
			return 1;
		}
	}
}
