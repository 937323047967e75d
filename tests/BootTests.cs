/*
 * Every test here starts and ends with TestWorld.Reset, so the static state that GameSystem,
 * GameData, Host.Scenes and EngineLoop share begins empty. The test then boots, drives frames
 * through EngineLoop and checks that state through the singletons' Get accessors.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace CylaNo.Tests
{
	/// Boot and load, save and restore, start a stage, quit.
	public class BootTests : IDisposable
	{
		/// <summary>
		/// The reset runs in the constructor and again in Dispose, so each test both starts and
		/// leaves with a reset world.
		/// </summary>
		public BootTests() { TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		[Fact]
		public void BootLoadsTheSystemsAndReachesTheTitle()
		{
			TestWorld.Boot();

			Assert.Equal("ingame", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.True(GameSystem.Get().Stage.NumOfStage > 0);
			Assert.NotNull(GameSystem.Get().Actor.GetActor(GameData.Get().m_selected_actor));
			Assert.True(Host.Scenes.Get<PanelTitle>().isActiveAndEnabled);
			// the loading scene's objects are gone once the game scene is up.
			Assert.Null(GameObject.Find("LoadingCanvas"));
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void TheTitleStartsTheStageWithThePlayerAtTheSpawn()
		{
			TestWorld.Boot();

			Assert.True(Host.Scenes.StartStage(60 * 60));

			Player player = GameSystem.Get().Actor.Player;
			GameSystem.Get().Stage.GetSpawn(out Type.EDirection look_at, out Vector3 spawn);
			Assert.Equal(spawn, player.Transform.position);
			Assert.Equal(look_at, player.LookAt);
			Assert.True(Host.Scenes.Get<PanelGamePlay>().isActiveAndEnabled);
			// after the enter animation the game camera stands at its target: the stage is wide enough for its view.
			Assert.True(EngineLoop.RunUntil(() => GameProperty.Get().IsPlaying, 600));
			Assert.Equal(GameCamera.Get().TargetCameraPos, GameCamera.Get().transform.position);
		}

		[Fact]
		public void QuitSavesAndASecondStartFindsTheSavedData()
		{
			// The same data string goes to both boots, so the second boot reads what the quit in
			// the first one wrote.
			string data = TestWorld.Reset();
			TestWorld.Boot(data);
			GameData.Get().m_coin.Set(321);
			GameData.Get().StageRatings()[0] = 3;

			GameSystem.Get().Quit();
			// The save is checked only after QuitRequested turns true, because the quit completes
			// across frames.
			Assert.True(EngineLoop.RunUntil(() => EngineLoop.QuitRequested, 600));
			Assert.True(File.Exists(Setting.m_user_data_path));

			TestWorld.Boot(data);
			Assert.Equal(321, GameData.Get().m_coin.Get());
			Assert.Equal(3, GameData.Get().StageRatings()[0]);
		}

		[Fact]
		public void PauseSavesTheGame()
		{
			TestWorld.Boot();
			GameData.Get().m_coin.Set(55);

			EngineLoop.Pause(true);

			// A separate GameData read from the file shows that the pause wrote the coin count to
			// disk and did not only keep it in memory.
			GameData loaded = new GameData();
			loaded.LoadFromFile();
			Assert.Equal(55, loaded.m_coin.Get());
		}
	}
}
