using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace CylaNo.Tests
{
	/// Play a stage from PanelGamePlay's triggers and buttons (the shipped first stage: spawn, a jump block,
	/// a trap two grids on with the star above it, the goal), and finish it through the goal, death and time-over events into PanelResult.
	public class PlayTests : IDisposable
	{
		public PlayTests() { TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		static PanelGamePlay GamePlay { get { return Host.Scenes.Get<PanelGamePlay>(); } }
		static PanelResult Result { get { return Host.Scenes.Get<PanelResult>(); } }
		static Player Player { get { return GameSystem.Get().Actor.Player; } }
		static string Behaviour { get { return Player.BehaviourController.ActivedBehaviour.Name; } }
		static readonly PointerEventData ms_finger = new PointerEventData(null);

		/// A finger on the left or right half of the screen: the event system presses its UITrigger and the scene's
		/// EventTrigger on it calls the panel's key handlers.
		static void Touch(int dir, bool down)
		{
			// A negative dir is the left trigger; anything else is the right.
			UITrigger trigger = 0 > dir ? GamePlay.m_trigger_left : GamePlay.m_trigger_right;
			if (down) ExecuteEvents.Execute(trigger.gameObject, ms_finger, ExecuteEvents.pointerDownHandler);
			else ExecuteEvents.Execute(trigger.gameObject, ms_finger, ExecuteEvents.pointerUpHandler);
		}

		static Vector3 Spawn()
		{
			GameSystem.Get().Stage.GetSpawn(out Type.EDirection look_at, out Vector3 position);
			return position;
		}

		static Block Find(Type.EBlock type) { return GameSystem.Get().Stage.ActivedBlocks.Find(b => b.m_block_type == type); }

		/// Boots, starts the selected stage from the title and waits for the count-down to start the play.
		static void Play()
		{
			TestWorld.Boot();
			Assert.True(Host.Scenes.StartStage(60 * 60));
			WaitPlaying();
		}

		/// The count-down's end starts the play and the player's run.
		static void WaitPlaying()
		{
			// The count-down's end shows as IsPlaying together with the "normal" behaviour. The
			// wait gives up after 600 frames.
			Assert.True(EngineLoop.RunUntil(() => GameProperty.Get().IsPlaying && "normal" == Behaviour, 60 * 10));
		}

		/// The game camera stands at its target, and the target is still where the first start put it.
		static void AssertCameraAt(Vector3 target)
		{
			// Checking both the target and the position means the camera has snapped there and is
			// not still moving.
			Assert.Equal(target, GameCamera.Get().TargetCameraPos);
			Assert.Equal(target, GameCamera.Get().transform.position);
		}

		static void WaitUnlocked(MonoBehaviour panel)
		{
			Assert.True(EngineLoop.RunUntil(() => panel.isActiveAndEnabled && !PanelUILock.IsActived(), 60 * 30), panel.name + " did not come up");
		}

		/// The star and goal blocks' triggers raise these events as the player passes them; the goal's clear
		/// animation hands on to PanelResult.
		static void ClearStage(bool with_star)
		{
			if (with_star) GameSystem.OnGameEvent("TriggerStar", Find(Type.EBlock.Block_Star));
			GameSystem.OnGameEvent("TriggerGoal", Find(Type.EBlock.Block_Goal));
			WaitUnlocked(Result);
		}

		[Fact]
		public void TheTriggersRunThePlayerOntoTheJumpBlockAndItLandsBackOnTheFloor()
		{
			Play();
			Block spawn = Find(Type.EBlock.Block_Spawn);
			Assert.Equal("normal", Behaviour);

			Touch(1, true);
			Assert.True(EngineLoop.RunUntil(() => "jump_1" == Behaviour, 120));
			Assert.Equal(Type.EDirection.Right, Player.LookAt);
			EngineLoop.Run(3);
			// Three frames into the jump the player has not dropped more than 0.9 below the spawn
			// height.
			Assert.True(Player.Transform.position.y > spawn.Transform.position.y - 0.9f);

			// in the air the left trigger turns it back; it lands on the floor left of the jump block.
			Touch(1, false);
			Touch(-1, true);
			Assert.True(EngineLoop.RunUntil(() => "normal" == Behaviour, 120));
			Touch(-1, false);

			Assert.Equal(Type.EDirection.Left, Player.LookAt);
			Block floor = Player.Transform.parent.GetComponent<Block>();
			Assert.Equal(Type.EBlock.Block_Normal_1, floor.m_block_type);
			Assert.True(floor.Transform.position.z < Find(Type.EBlock.Block_Jump_1).Transform.position.z);
			// The player stands one unit above its floor block, checked to one decimal place.
			Assert.Equal(floor.Transform.position.y + 1f, Player.Transform.position.y, 1);
			// the finger was lifted as it landed: from the next frame on it stands.
			EngineLoop.Run(1);
			float z = Player.Transform.position.z;
			EngineLoop.Run(10);
			Assert.Equal(z, Player.Transform.position.z);
		}

		[Fact]
		public void TheStageSkipPausesThePlayAndWithoutTheCoinsOnlyResumesIt()
		{
			Play();
			Touch(1, true);
			EngineLoop.Run(3);

			GamePlay.OnClick_Skip();
			WaitUnlocked(PanelMessageBox.Get());
			float z = Player.Transform.position.z;
			EngineLoop.Run(30);
			// The skip box pauses time: timeScale is 0 and the player does not move over 30
			// frames.
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal(z, Player.Transform.position.z);

			// not enough coins for the skip: its ok only resumes the play.
			PanelMessageBox.Get().OnClick_Ok();
			Assert.True(EngineLoop.RunUntil(() => !PanelMessageBox.Get().IsActived(), 120));
			Assert.Equal(1f, Time.timeScale);
			EngineLoop.Run(3);
			Assert.True(Player.Transform.position.z > z);
			Assert.True(GamePlay.isActiveAndEnabled);
			// Boot leaves 0 coins, short of the skip's price.
			Assert.Equal(0, GameData.Get().m_coin.Get());
		}

		[Fact]
		public void ABoughtSkipClearsTheStageWithThreeStars()
		{
			Play();
			// This is the skip's price plus 5. After the skip's three stars pay every star reward,
			// the balance is 5 plus their sum.
			GameData.Get().m_coin.Set(Setting.m_stage_skip_coin.Get() + 5);

			GamePlay.OnClick_Skip();
			WaitUnlocked(PanelMessageBox.Get());
			PanelMessageBox.Get().OnClick_Ok();
			WaitUnlocked(Result);

			int stars = 0;
			foreach (CryptInt c in Setting.m_star_reward_coins) stars += c.Get();
			Assert.Equal(5 + stars, GameData.Get().m_coin.Get());
			Assert.Equal(3, GameData.Get().NumOfStageRating(0));
			Assert.Equal(1f, Time.timeScale);
			Assert.Null(GameSystem.Get().Actor.Player);
		}

		[Fact]
		public void RetryRestartsTheStageWithAShorterCountDown()
		{
			Play();
			int game = GameProperty.Get().GameID;
			Vector3 target = GameCamera.Get().TargetCameraPos;
			GameSystem.OnGameEvent("TriggerStar", Find(Type.EBlock.Block_Star));
			Touch(1, true);
			EngineLoop.Run(6);

			GamePlay.OnClick_Retry();
			// The restart gives the play a new GameID.
			Assert.True(EngineLoop.RunUntil(() => game != GameProperty.Get().GameID, 120));
			// The count-down is timed in unscaled time, and it has to take between 1.3 and 1.7
			// seconds.
			float restarted = Time.unscaledTime;

			Assert.Equal(Spawn(), Player.Transform.position);
			AssertCameraAt(target);
			Assert.Equal("ready", Behaviour);
			Assert.Equal(0, GameProperty.Get().m_rating.Get());
			Assert.True(Find(Type.EBlock.Block_Star).gameObject.activeSelf);
			// The retry releases the right trigger even though the finger was never lifted.
			Assert.False(GamePlay.m_trigger_right.IsPressing);
			// the message panel is up while "Ready" and "Start!" show; a second into the play it and its text are gone.
			foreach (int key in new[] { LocalTextKey.Ready, LocalTextKey.GameStart }) {
				string text = GameSystem.Get().L10n.GetText(Setting.m_language, key);
				Assert.True(EngineLoop.RunUntil(() => text == GamePlay.m_text_message.text && GamePlay.m_text_message.gameObject.activeSelf, 120));
				Assert.True(GamePlay.m_ui_anim_panel_message.gameObject.activeSelf);
			}
			Assert.True(EngineLoop.RunUntil(() => GameProperty.Get().IsPlaying, 600));
			Assert.InRange(Time.unscaledTime - restarted, 1.3f, 1.7f);
			EngineLoop.Run(60);
			Assert.False(GamePlay.m_text_message.gameObject.activeSelf);
			Assert.False(GamePlay.m_ui_anim_panel_message.gameObject.activeSelf);
		}

		[Fact]
		public void TheTrapKillsThePlayerAndTheStageStartsAgain()
		{
			Play();
			int game = GameProperty.Get().GameID;
			Vector3 target = GameCamera.Get().TargetCameraPos;
			// the stage's block events play the trap's clip.
			Animation clip = Find(Type.EBlock.Block_Trap_1).GetComponentInChildren<Animation>();
			// The trap's "event" clip must play within 90 frames.
			Assert.True(EngineLoop.RunUntil(() => clip.IsPlaying("event"), 90));
			// let go on the jump block: the player bounces straight up; run right as it falls, short of the trap.
			Touch(1, true);
			Assert.True(EngineLoop.RunUntil(() => "jump_1" == Behaviour, 120));
			Touch(1, false);
			Assert.True(EngineLoop.RunUntil(() => "fall" == Behaviour, 120));
			Touch(1, true);

			Assert.True(EngineLoop.RunUntil(() => GameProperty.Get().IsDead, 120));
			Assert.Equal("dead", Behaviour);
			// the dead player takes no more input.
			GamePlay.OnKeyDown(-1);
			EngineLoop.Run(1);
			Assert.Equal(Type.EDirection.Right, Player.LookAt);

			// After death the stage restarts by itself within 3 seconds.
			Assert.True(EngineLoop.RunUntil(() => game != GameProperty.Get().GameID, 60 * 3));
			Assert.False(GameProperty.Get().IsDead);
			Assert.Equal(Spawn(), Player.Transform.position);
			AssertCameraAt(target);
			Assert.True(EngineLoop.RunUntil(() => GameProperty.Get().IsPlaying, 600));
			Assert.False(Result.gameObject.activeSelf);
			Assert.Equal(0, GameData.Get().NumOfStageRating(0));
		}

		[Fact]
		public void TheTimeAttacksTimeLimitEndsThePlayWithTimeOver()
		{
			TestWorld.Boot();
			// the time attack opens with enough stars in the normal mode.
			for (int i = 0; i < 10; ++i) GameData.Get().StageRatings(Type.EGameMode.Normal)[i] = 4;
			WaitUnlocked(Host.Scenes.Get<PanelTitle>());
			Host.Scenes.Get<PanelTitle>().OnClick_Start();
			WaitUnlocked(Host.Scenes.Get<PanelGameMode>());
			Host.Scenes.Get<PanelGameMode>().OnClick_TimeAttack();
			WaitUnlocked(GamePlay);
			int limit = GameSystem.Get().Stage.ActivedStage.m_time_limit;
			Assert.Equal(string.Format("{0:D2}", limit), GamePlay.m_text_time_left_u.text);
			Assert.True(EngineLoop.RunUntil(() => GameProperty.Get().IsPlaying, 600));
			float start = Time.time;

			Assert.True(EngineLoop.RunUntil(() => GameProperty.Get().IsDead, 60 * (limit + 2)));
			// Death comes within 0.1 s of the limit. The frame cap allows the limit plus 2
			// seconds.
			Assert.InRange(Time.time - start, limit, limit + 0.1f);
			Assert.Equal("dead", Behaviour);
			Assert.Equal("00", GamePlay.m_text_time_left_u.text);
			Assert.Equal(0f, GamePlay.m_image_time_left.fillAmount);
			string time_over = GameSystem.Get().L10n.GetText(Setting.m_language, LocalTextKey.TimeOver);
			Assert.True(EngineLoop.RunUntil(() => time_over == GamePlay.m_text_message.text && GamePlay.m_text_message.isActiveAndEnabled, 120));
			// A time over records no rating for the stage.
			Assert.Equal(0, GameData.Get().NumOfStageRating(Type.EGameMode.TimeAttack, 0));
		}

		[Fact]
		public void HoldingTheRightSideFinishesTheStageWithItsStarAndTheNextStageStartsInTheFireBlock()
		{
			Play();
			Vector3 target = GameCamera.Get().TargetCameraPos;
			// the jump block bounces the player over the trap through the star, which flies to the bar and shows its
			// effect as it lands; the player falls into the goal.
			Touch(1, true);
			Assert.True(EngineLoop.RunUntil(() => GamePlay.m_stars_move[0].gameObject.activeSelf && GamePlay.m_stars_move[0].IsDone, 60 * 10));
			Assert.True(GamePlay.m_star_vfxs[0].activeSelf);
			Assert.False(GamePlay.m_star_vfxs[1].activeSelf);
			WaitUnlocked(Result);
			Touch(1, false);

			// Rating 2 is one star, which pays the first star reward.
			Assert.Equal(2, GameData.Get().StageRatings()[0]);
			Assert.Equal(Setting.m_star_reward_coins[0].Get(), GameData.Get().m_coin.Get());
			// Both the unlocked and the selected stage move on to index 1.
			Assert.Equal(1, GameData.Get().UnlockedStage().Get());
			Assert.Equal(1, GameData.Get().SelectedStage().Get());
			Assert.Equal(1, GameData.Get().m_stage_clear_count.Get());
			Assert.False(GamePlay.gameObject.activeSelf);
			Assert.True(Result.m_anim_stars[0].gameObject.activeSelf);
			Assert.False(Result.m_anim_stars[1].gameObject.activeSelf);
			Assert.True(Result.m_image_next_stage.activeSelf);
			// it is saved: a new GameData reads it back.
			GameData saved = new GameData();
			saved.LoadFromFile();
			Assert.Equal(2, saved.StageRatings()[0]);

			// the next stage button starts stage 2; held right, the player runs into its fire block.
			Result.OnClick_NextStage();
			WaitPlaying();
			Assert.Equal(1, GameProperty.Get().m_stage.Get());
			AssertCameraAt(target);
			Touch(1, true);
			Assert.True(EngineLoop.RunUntil(() => "fire_ready" == Behaviour, 60));
			Assert.Same(Find(Type.EBlock.Block_Fire).FireTrigger, TriggerBlockFire.FireTrigger());
			// No errors were logged over the whole play.
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void AReplayPaysOnlyTheNewStarsAndKeepsTheBestRating()
		{
			Play();
			ClearStage(true);
			int coin = Setting.m_star_reward_coins[0].Get();
			Assert.Equal(coin, GameData.Get().m_coin.Get());

			// the result's retry plays the same stage again: the same star pays nothing more, fewer keep the rating.
			Result.OnClick_RetryStage();
			WaitPlaying();
			Assert.Equal(0, GameProperty.Get().m_stage.Get());
			ClearStage(true);
			Assert.Equal(coin, GameData.Get().m_coin.Get());

			Result.OnClick_RetryStage();
			WaitPlaying();
			ClearStage(false);
			// The starless clear keeps the best rating of 2 and pays nothing. Each of the three
			// clears counts.
			Assert.Equal(2, GameData.Get().StageRatings()[0]);
			Assert.Equal(coin, GameData.Get().m_coin.Get());
			Assert.Equal(1, GameData.Get().UnlockedStage().Get());
			Assert.Equal(3, GameData.Get().m_stage_clear_count.Get());
		}
	}
}
