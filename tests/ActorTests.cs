using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CylaNo.Tests
{
	/// What an actor's operators (its behaviour table's and its time events) do when they fire, and the
	/// actor components (blink, hit flash, invincible, invincible item, pause, speed).
	public class ActorTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for every test, so resetting here and in Dispose gives each
		/// test a fresh world and leaves none behind.
		/// </summary>
		public ActorTests() { TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		// boots, starts the stage and lets the player go as PanelGamePlay's start does; the player is in "normal".
		private static Player Play()
		{
			TestWorld.Boot();
			Assert.True(Host.Scenes.StartStage(60 * 60));
			Host.Scenes.Get<PanelGamePlay>().OnStart();
			Player player = GameSystem.Get().Actor.Player;
			// RunUntil's second argument is a frame budget (the blink test passes seconds times
			// 60), and it answers whether the condition held within it.
			Assert.True(EngineLoop.RunUntil(() => "normal" == Now(player), 10));
			return player;
		}

		private static string Now(Actor actor) { return actor.BehaviourController.ActivedBehaviour.Name; }

		private static float Density(Actor actor) { return actor.Renderers[0].materials[0].GetFloat("_OverlayDensity"); }

		private static T Op<T>(string kind, float fire_time) where T : x2bBehaviour_op
		{
			T op = (T)x2bBehaviour_op.New(kind);
			op.m_fire_time = fire_time;
			return op;
		}

		// a table's operators given to a behaviour as BehaviourLoader gives them.
		private static void Give(ActorBehaviour behaviour, params x2bBehaviour_op[] ops)
		{
			x2bBehaviour_data data = new x2bBehaviour_data();
			data.m_op.AddRange(ops);
			BehaviourLoader.LoadOperators(behaviour, data);
		}

		[Fact]
		public void TheHigherPriorityEventOfAFrameWins()
		{
			Player player = Play();
			player.OnUserEvent(Type.EUserEvent.Jump_2, false);
			player.OnUserEvent(Type.EUserEvent.Jump_1, false);
			EngineLoop.Run(2);
			Assert.Equal("jump_2", Now(player));
		}

		[Fact]
		public void AnActionAnswersItsDelegatesEvent_FireOutsideAFireBlockHurts()
		{
			Player player = Play();
			Assert.True(null == TriggerBlockFire.FireTrigger());
			Assert.Equal(Type.EUserEvent.Damage, BehaviourActionCreator.OnFire(Type.EUserEvent.Fire, player).Fire(0f));
		}

		[Fact]
		public void BehaviourTable_SkipsWhatTheActorLacksAndLoadsTheRest()
		{
			Player player = Play();
			// Each run gets its own folder, named by a Guid without hyphens, so the table written
			// here never meets a file from another test.
			Resources.RootFolder = Path.Combine(Path.GetTempPath(), "cylano-tests", Guid.NewGuid().ToString("N"), "Resources");
			string file = Path.Combine(Resources.RootFolder, "Script/Behaviour/Test.bytes");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			using (BinaryWriter w = new BinaryWriter(File.Create(file))) {
				// Two behaviours, each written as its name and operator count, then per operator
				// its kind, fire time, an int and its own fields; "vibration" adds a duration.
				w.Write(2);
				w.Write("nope"); w.Write(1); w.Write("vibration"); w.Write(0f); w.Write(0); w.Write(0.3f);
				w.Write("normal"); w.Write(2); w.Write("wobble"); w.Write(0f); w.Write(0); w.Write("vibration"); w.Write(0f); w.Write(0); w.Write(0.1f);
			}
			Vibration.vibrator.Calls.Clear();

			BehaviourLoader.Load(new Dictionary<string, ActorBehaviour> { { "normal", player.BehaviourController.ActivedBehaviour } }, "Script/Behaviour", "Test");
			EngineLoop.Run(2);

			// The 0.1 s vibration of "normal" reaches the vibrator as vibrate(100). The 0.3 s one
			// of "nope", which the actor lacks, would have been vibrate(300).
			Assert.Equal(new[] { "vibrate(100)" }, Vibration.vibrator.Calls);
			Assert.Contains(EngineLoop.Errors, e => e.Contains("nope"));
		}

		[Fact]
		public void Death_ShakesTheCameraAndVibrates()
		{
			Player player = Play();
			Vibration.vibrator.Calls.Clear();

			player.OnUserEvent(Type.EUserEvent.Damage, true);

			Assert.Equal("dead", Now(player));
			// the table's camera_shake : "shake" over 0.3 s, once.
			AnimationState shake = GameCamera.Get().transform.Find("root_motion").GetComponent<Animation>()["shake"];
			Assert.Equal(1f / 0.3f, shake.speed, 3);
			Assert.Equal(WrapMode.Once, shake.wrapMode);
			Assert.Contains("vibrate(200)", Vibration.vibrator.Calls);
		}

		[Fact]
		public void Revival_GivesBackTheSlowMotionAndKeepsThePlayerSafeWhileItBlinks()
		{
			Player player = Play();
			Renderer body = player.Renderers[0];
			player.OnUserEvent(Type.EUserEvent.Damage, true);
			Assert.Equal(0.5f, Time.timeScale);

			player.OnRevival();
			Assert.Equal(1f, Time.timeScale);
			player.OnUserEvent(Type.EUserEvent.Fire, true);
			player.OnUserEvent(Type.EUserEvent.Damage, true);
			Assert.Equal("normal", Now(player));
			bool hidden = false;
			// The condition never holds, so all 60 frames run; hidden records whether the body was
			// off on any of them.
			EngineLoop.RunUntil(() => { hidden |= !body.enabled; return false; }, 60);
			Assert.True(hidden);

			EngineLoop.RunSeconds(Setting.m_player_revival_invincible_time);
			Assert.True(body.enabled);
			Assert.Null(player.FindActorComponent(typeof(ActorComponent_Blink)));
			player.OnUserEvent(Type.EUserEvent.Damage, true);
			Assert.Equal("dead", Now(player));
		}

		[Fact]
		public void Goal_PlaysItsSoundAndItsEffectAtTheHeadAndLightsTheMeshEffects()
		{
			Player player = Play();
			// String hash codes change from process to process on this runtime, so the pooled
			// players' names are worked out here rather than written down.
			string sfx = "sfx/goal".GetHashCode().ToString(), vfx = "vfx/goal".GetHashCode().ToString();

			player.OnUserEvent(Type.EUserEvent.Goal, true);
			SfxPlayer sound = UnityEngine.Object.FindObjectsOfType<SfxPlayer>().Single(s => s.name == sfx && s.IsPlaying());
			Assert.Equal(player.Transform.position, sound.Transform.position);
			Vector3 head = player.FindTransform("Head").position + Vector3.up;
			Func<bool> at_head = () => UnityEngine.Object.FindObjectsOfType<VfxPlayer>().Any(v => v.name == vfx && v.gameObject.activeSelf && Vector3.Distance(head, v.Transform.position) < 0.001f);

			Assert.False(at_head());	// its time is 0.1 s
			EngineLoop.RunSeconds(0.2f);
			Assert.True(at_head());
		}

		[Fact]
		public void ALoopingSoundAndEffectOfABehaviourEndWithIt()
		{
			Player player = Play();
			x2bBehaviour_sfx sfx = Op<x2bBehaviour_sfx>("sfx", 0f);
			sfx.m_path = "swing"; sfx.m_bone = "Head"; sfx.m_attach = true; sfx.m_mode = Type.EPlayMode.Loop;
			x2bBehaviour_vfx vfx = Op<x2bBehaviour_vfx>("vfx", 0f);
			vfx.m_path = "Fire_Loop"; vfx.m_offset = new Vector3(0f, 0.5f, 0f); vfx.m_attach = true;
			Give(player.BehaviourController.ActivedBehaviour, sfx, vfx);

			EngineLoop.RunSeconds(2f);
			SfxPlayer sound = player.FindTransform("Head").GetComponentInChildren<SfxPlayer>();
			// The name comes from the lowercased path with its "vfx/" prefix, so "Fire_Loop" is
			// found as "vfx/fire_loop".
			VfxPlayer fire = player.Transform.GetComponentsInChildren<VfxPlayer>().Single(v => v.name == "vfx/fire_loop".GetHashCode().ToString());
			Assert.True(sound.IsPlaying());
			Assert.True(Vector3.Distance(player.Transform.position + new Vector3(0f, 0.5f, 0f), fire.Transform.position) < 0.001f);

			player.OnUserEvent(Type.EUserEvent.Jump_1, true);
			Assert.True(EngineLoop.RunUntil(() => !sound.gameObject.activeSelf && !fire.gameObject.activeSelf, 60));
		}

		[Fact]
		public void ASummonedActorsTimeEventsAndReleaseRunFromEachSummon()
		{
			TestWorld.Boot();
			ActorSystem actors = GameSystem.Get().Actor;
			Actor summon = actors.GetActor(Type.EActor.Player_2);
			int fired = 0, asked = 0;
			summon.BehaviourController.DefaultBehaviour.OperatorController.Add(OperatorTimeEvent.New(summon, true, 0.3f, (op, time) => ++fired));
			// the sound, effect and vibration time events fire at their times too: each asks its condition then.
			TimeEventCreator.IF ask = a => { ++asked; return false; };
			foreach (OperatorTimeEvent op in new[] { TimeEventCreator.Sfx(summon, 0.3f, false, "Sfx/jump", ask),
				TimeEventCreator.Vfx(summon, 0.3f, "Vfx/jump_start", Vector3.zero, ask), TimeEventCreator.Vibrate(summon, 0.3f, 0.1f, ask) })
				summon.BehaviourController.DefaultBehaviour.OperatorController.Add(op);
			Give(summon.BehaviourController.DefaultBehaviour, Op<x2bBehaviour_op>("actor_release", 0.5f));

			summon.gameObject.SetActive(true);
			EngineLoop.RunSeconds(0.25f);
			// At 0.25 s nothing has reached its 0.3 s. By 0.45 s the counter has fired once and
			// each of the three conditions was asked once.
			Assert.Equal((0, 0), (fired, asked));
			EngineLoop.RunSeconds(0.2f);
			Assert.Equal((1, 3), (fired, asked));
			Assert.True(summon.gameObject.activeSelf);

			EngineLoop.RunSeconds(0.1f);
			Assert.False(summon.gameObject.activeSelf);
			Assert.Same(summon, actors.GetActor(Type.EActor.Player_2));	// back in the pool

			summon.gameObject.SetActive(true);
			EngineLoop.RunSeconds(0.45f);
			// Time counts from this activation, so 0.45 s after it the 0.3 s event fires a second
			// time.
			Assert.Equal(2, fired);

			// released, then unloaded before the next update: the update has nothing of it left to put back.
			actors.ReleaseActor(summon, true);
			actors.Unload();
			EngineLoop.Frame();
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void ATimeScaleSlowsTimeFromItsFireTimeForItsDuration()
		{
			Player player = Play();
			x2bBehaviour_time_scale slow = Op<x2bBehaviour_time_scale>("time_scale", 1f);
			slow.m_scale = 0.5f;
			slow.m_duration = 0.2f;
			Give(player.BehaviourController.ActivedBehaviour, slow);

			// Nothing changes before the fire time at 1 s. The 0.2 s of 0.5 is 12 frames, well
			// inside each 60-frame budget.
			EngineLoop.RunSeconds(0.5f);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(EngineLoop.RunUntil(() => 0.5f == Time.timeScale, 60));
			Assert.True(EngineLoop.RunUntil(() => 1f == Time.timeScale, 60));
		}

		[Fact]
		public void Blink_HidesAndShowsTheActorFasterAsItEnds()
		{
			Player player = Play();
			Renderer body = player.Renderers[0];
			Func<float, int> toggles = seconds => {
				int n = 0;
				bool last = body.enabled;
				EngineLoop.RunUntil(() => { if (body.enabled != last) { ++n; last = body.enabled; } return false; }, (int)(seconds * 60));
				return n;
			};

			player.AddActorComponent(ActorComponent_Blink.New(player, 4f));

			Assert.Equal(0, toggles(0.9f));		// more than 3 s left
			// At 60 frames a second, 2 s / 0.133 s and 1 s / 0.067 s both give about 15 toggles;
			// the ranges leave room for frame rounding.
			Assert.InRange(toggles(2f), 12, 16);	// every 0.133 s
			Assert.InRange(toggles(1f), 12, 16);	// the last second : every 0.067 s
			// 0.9 + 2 + 1 = 3.9 s have run, and 10 more frames pass the 4 s end.
			EngineLoop.Run(10);
			Assert.True(body.enabled);
			Assert.Null(player.FindActorComponent(typeof(ActorComponent_Blink)));
		}

		[Fact]
		public void HitFlash_FadesInHoldsAndFadesOut()
		{
			Player player = Play();

			player.AddActorComponent(ActorComponent_HitFlash.New(player, Color.red, 0.2f, 0.1f, 0.1f));

			// At 60 frames a second, 3 frames is 0.05 s, half way through the 0.1 s fade-in. 12
			// frames is 0.2 s, holding at 1. 21 frames is 0.35 s, half way through the fade-out
			// from 0.3 s. 27 frames is 0.45 s, when the flash is done and removed.
			EngineLoop.Run(3);
			Assert.InRange(Density(player), 0.4f, 0.6f);
			EngineLoop.Run(9);
			Assert.Equal(1f, Density(player));
			EngineLoop.Run(9);
			Assert.InRange(Density(player), 0.4f, 0.6f);
			EngineLoop.Run(6);
			Assert.Equal(0f, Density(player));
			Assert.Null(player.FindActorComponent(typeof(ActorComponent_HitFlash)));
		}

		[Fact]
		public void InvincibleItem_GlowsAndKeepsDamageOffForItsDuration()
		{
			Player player = Play();
			float most = 0f;

			player.AddActorComponent(ActorComponent_InvincibleItem.New(player, 1f, 2, 0.5f, Color.yellow));
			// Damage is sent on each of 50 frames (0.83 s) while the glow's peak is tracked. After
			// 0.3 s more (1.13 s in all) the item is over.
			EngineLoop.RunUntil(() => { most = Mathf.Max(most, Density(player)); player.OnUserEvent(Type.EUserEvent.Damage, true); return false; }, 50);

			Assert.Equal("normal", Now(player));
			Assert.InRange(most, 0.45f, 0.5f);
			EngineLoop.RunSeconds(0.3f);
			Assert.Equal(0f, Density(player));
			player.OnUserEvent(Type.EUserEvent.Damage, true);
			Assert.Equal("dead", Now(player));
		}

		[Fact]
		public void Pause_HoldsThePlayersInputForItsDuration()
		{
			Player player = Play();

			player.AddActorComponent(ActorComponent_Pause.New(player, 0.5f));
			player.OnUserEvent(Type.EUserEvent.Left, false);
			// The pause swallows the turn, so the player still looks right, as it started.
			Assert.Equal(Type.EDirection.Right, player.LookAt);

			EngineLoop.RunSeconds(0.6f);
			player.OnUserEvent(Type.EUserEvent.Left, false);
			Assert.Equal(Type.EDirection.Left, player.LookAt);
		}

		[Fact]
		public void Speed_AddsToTheRunSpeedWithinItsLimitsUntilItEndsOrTheActorDies()
		{
			Player player = Play();
			float run = player.m_run_speed;

			player.AddActorComponent(ActorComponent_Speed.New(player, 0.5f, 0.5f));
			Assert.Equal(run * 1.5f, player.m_curr_run_speed, 3);
			player.AddActorComponent(ActorComponent_Speed.New(player, 1f, 1f));	// no more than twice the run speed
			Assert.Equal(run * 2f, player.m_curr_run_speed, 3);
			EngineLoop.RunSeconds(0.6f);
			// After 0.6 s the 0.5 s component has ended and 1.5 remains, not 2. The remaining one
			// keeps only the half the cap let it add.
			Assert.Equal(run * 1.5f, player.m_curr_run_speed, 3);
			EngineLoop.RunSeconds(0.5f);
			Assert.Equal(run, player.m_curr_run_speed, 3);

			player.AddActorComponent(ActorComponent_Speed.New(player, 1f, -2f));	// no less than 1
			Assert.Equal(1f, player.m_curr_run_speed, 3);
			player.OnUserEvent(Type.EUserEvent.Damage, true);
			Assert.Equal(run, player.m_curr_run_speed, 3);
		}
	}
}
