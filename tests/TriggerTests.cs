/*
 * Tests each trigger component by building it on a new object, sending it the physics enter and
 * exit messages directly, and checking what it plays, shows or sends to the player. It also tests
 * EffectSystem, VfxPlayer, ObjectPoolSystem and UIMusicSelector on a booted game. Play boots the
 * game and starts a stage, and Add builds a trigger with its fields set before it wakes. Enter and
 * Leave call OnTriggerEnter and OnTriggerExit by name, and Playing finds a path's pooled effects
 * that are active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CylaNo.Tests
{
	/// The event triggers a stage's objects carry (the physics engine sends them OnTriggerEnter/Exit, the
	/// player's movement their user event), EffectSystem and its VfxPlayers, ObjectPoolSystem and UIMusicSelector.
	public class TriggerTests : IDisposable
	{
		public TriggerTests() { TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		// boots, starts the stage and lets the player go as PanelGamePlay's start does.
		private static Player Play()
		{
			TestWorld.Boot();
			// StartStage is given up to 60 * 60 frames to load the stage.
			Assert.True(Host.Scenes.StartStage(60 * 60));
			Host.Scenes.Get<PanelGamePlay>().OnStart();
			return GameSystem.Get().Actor.Player;
		}

		// a trigger object as a stage prefab holds it: its fields set before it wakes.
		private static T Add<T>(Action<T> set) where T : ITrigger
		{
			GameObject go = new GameObject(typeof(T).Name);
			// An inactive object gets no Awake or OnEnable for the new component until it is
			// activated, so set's values are in place when those run.
			go.SetActive(false);
			T trigger = go.AddComponent<T>();
			set(trigger);
			go.SetActive(true);
			return trigger;
		}

		/// <summary>
		/// SendMessage calls the method by name on every component of the object, as a physics
		/// contact would.
		/// </summary>
		private static void Enter(Component trigger, Collider other) { trigger.gameObject.SendMessage("OnTriggerEnter", other); }
		private static void Leave(Component trigger, Collider other) { trigger.gameObject.SendMessage("OnTriggerExit", other); }

		// the pooled effects of a path now playing (a pooled object is named by its path's hash).
		private static VfxPlayer[] Playing(string path)
		{
			// The path is lowercased before hashing, the same rule Pooled and the pool use.
			string name = path.ToLower().GetHashCode().ToString();
			return UnityEngine.Object.FindObjectsOfType<VfxPlayer>().Where(v => v.name == name && v.gameObject.activeInHierarchy).ToArray();
		}

		private static GameObject At(float y, float z)
		{
			GameObject go = new GameObject("target");
			go.transform.position = new Vector3(0f, y, z);
			return go;
		}

		[Fact]
		public void SfxArea_LoopsWhileThePlayerIsInsideAndStopsWhenItLeaves()
		{
			Player player = Play();
			GameObject target = At(3f, 4f);
			TriggerSfxArea area = Add<TriggerSfxArea>(t => { t.m_name = "swing"; t.m_target = target; t.m_attach = true; });

			// A collider that is not the player's starts no sound.
			Enter(area, new GameObject("other").AddComponent<BoxCollider>());
			Assert.Null(target.GetComponentInChildren<SfxPlayer>());

			Enter(area, player.Collider);
			SfxPlayer sfx = target.GetComponentInChildren<SfxPlayer>();
			// The target is moved after the sound starts, and an attached sound follows it.
			target.transform.position = new Vector3(1f, 2f, 3f);
			EngineLoop.RunSeconds(2f);
			Assert.True(sfx.IsPlaying());
			Assert.Equal(target.transform.position, sfx.Transform.position);

			Leave(area, player.Collider);
			EngineLoop.Run(2);
			Assert.True(sfx.IsPlaying());	// fading out
			Assert.True(EngineLoop.RunUntil(() => !sfx.gameObject.activeSelf, 60));
			// Once faded out, the player is back under SoundSystem in the pool.
			Assert.Equal("SoundSystem", sfx.Transform.parent.name);

			// a trigger switched off stops its sound at once.
			Enter(area, player.Collider);
			sfx = target.GetComponentInChildren<SfxPlayer>();
			// Disabling the component stops its sound on the same call.
			area.enabled = false;
			Assert.False(sfx.IsPlaying());
		}

		[Fact]
		public void Sfx_UserPropPlaysOnceEachTimeTheTriggerIsSwitchedOn()
		{
			Player player = Play();
			TriggerSfx trigger = Add<TriggerSfx>(t => { t.m_user_prop.m_name = "point_get"; });
			trigger.gameObject.layer = 8;
			BoxCollider box = trigger.gameObject.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(4f, 4f, 4f);
			// The path is already lowercase, so its hash is the pooled object's name.
			string name = "sfx/point_get".GetHashCode().ToString();
			Func<int> playing = () => UnityEngine.Object.FindObjectsOfType<SfxPlayer>().Count(s => s.name == name && s.IsPlaying());

			// the player's movement meets the trigger every frame it stands in it.
			trigger.transform.position = player.Transform.position;
			EngineLoop.Run(10);
			// Ten frames inside the trigger give a single play.
			Assert.Equal(1, playing());

			trigger.gameObject.SetActive(false);
			// Switching the object off and on again allows one more play.
			trigger.gameObject.SetActive(true);
			EngineLoop.Run(10);
			Assert.Equal(2, playing());
		}

		[Fact]
		public void Vfx_PlaysAlwaysWhenSwitchedOnAndOnEnterAtItsTarget()
		{
			Player player = Play();
			GameObject target = At(3f, 4f);
			TriggerVfx trigger = Add<TriggerVfx>(t => { t.m_always_prop.m_name = "heart"; t.m_enter_prop.m_name = "get_star"; t.m_enter_prop.m_target = target; });

			// The always prop plays as soon as the trigger wakes, while the enter prop waits for
			// the player.
			Assert.Single(Playing("Vfx/heart"));
			Assert.Empty(Playing("Vfx/get_star"));

			Enter(trigger, player.Collider);
			VfxPlayer star = Assert.Single(Playing("Vfx/get_star"));
			Assert.Equal(target.transform.position, star.Transform.position);
		}

		[Fact]
		public void VfxArea_PlaysWhileThePlayerIsInside()
		{
			Player player = Play();
			GameObject target = At(3f, 4f);
			TriggerVfxArea area = Add<TriggerVfxArea>(t => { t.m_name = "Fire_Loop"; t.m_target = target; t.m_attach = true; });

			Enter(area, player.Collider);
			EngineLoop.RunSeconds(2f);
			VfxPlayer vfx = Assert.Single(Playing("Vfx/Fire_Loop"));
			Assert.Same(target.transform, vfx.Transform.parent);

			Leave(area, player.Collider);
			EngineLoop.Run(2);
			Assert.Empty(Playing("Vfx/Fire_Loop"));
			Assert.Equal("EffectSystem", vfx.Transform.parent.name);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void PlayerVfx_PlaysOnThePlayerWithItsOffsetTurnedToItsFacing()
		{
			Player player = Play();
			player.LookAt = Type.EDirection.Left;
			TriggerPlayerVfx trigger = Add<TriggerPlayerVfx>(t => { t.m_enter_prop.m_name = "heart"; t.m_enter_prop.m_offset = new Vector3(0f, 1f, 2f); t.m_enter_prop.m_attach = true; });

			Enter(trigger, player.Collider);

			VfxPlayer vfx = Assert.Single(Playing("Vfx/heart"));
			Assert.Same(player.Transform, vfx.Transform.parent);
			// Facing Left turns the offset (0, 1, 2) into (0, 1, -2).
			Assert.True(Vector3.Distance(player.Transform.position + new Vector3(0f, 1f, -2f), vfx.Transform.position) < 0.001f);
		}

		[Fact]
		public void Vibration_VibratesForItsDurationUnlessVibrationIsOff()
		{
			Player player = Play();
			TriggerVibration trigger = Add<TriggerVibration>(t => { t.m_enter_prop.m_duration = 0.3f; });
			Vibration.vibrator.Calls.Clear();

			Enter(trigger, player.Collider);
			Leave(trigger, player.Collider);	// no duration : no vibration
			// The 0.3 second duration becomes a single 300 millisecond vibrate call.
			Assert.Equal(new[] { "vibrate(300)" }, Vibration.vibrator.Calls);

			// The option click turns vibration off, so a second enter adds no call.
			Host.Scenes.Get<PanelOption>().OnClick_Vibration();
			Enter(trigger, player.Collider);
			Assert.Single(Vibration.vibrator.Calls);
		}

		[Fact]
		public void UserEvent_SendsItsEventToThePlayerAtOnce()
		{
			Player player = Play();
			TriggerUserEvent trigger = Add<TriggerUserEvent>(t => { t.m_enter_event = Type.EUserEvent.Goal; });
			EngineLoop.Run(10);

			// Leaving with no leave event set leaves the player's behaviour unchanged.
			Leave(trigger, player.Collider);
			Assert.Equal("normal", player.BehaviourController.ActivedBehaviour.Name);
			Enter(trigger, player.Collider);
			Assert.Equal("goal", player.BehaviourController.ActivedBehaviour.Name);
		}

		[Fact]
		public void Action_CallsTheActionSetForItsId()
		{
			Player player = Play();
			TriggerAction seven = Add<TriggerAction>(t => t.m_id = 7);
			TriggerAction eight = Add<TriggerAction>(t => t.m_id = 8);
			List<(Actor, TriggerAction, bool)> got = new List<(Actor, TriggerAction, bool)>();
			// Only id 7 gets an action, so entering eight calls nothing.
			TriggerAction.SetAction(7, (actor, trigger, entered) => got.Add((actor, trigger, entered)));

			Enter(seven, player.Collider);
			Enter(eight, player.Collider);
			Leave(seven, player.Collider);
			Assert.Equal(new List<(Actor, TriggerAction, bool)> { (player, seven, true), (player, seven, false) }, got);

			UnityEngine.Object.Destroy(seven.gameObject);
			EngineLoop.Frame();
			// A frame after seven is destroyed, ms_triggers holds only eight.
			Assert.Equal(new[] { eight }, TriggerAction.ms_triggers);
		}

		[Fact]
		public void Activator_ShowsAndHidesItsTargets()
		{
			Player player = Play();
			GameObject door = new GameObject("door");
			door.SetActive(false);
			// Setting m_active false on the leave prop hides the door, while the enter prop's
			// default shows it.
			TriggerActivator trigger = Add<TriggerActivator>(t => { t.m_enter_prop.m_target = door; t.m_leave_prop.m_target = door; t.m_leave_prop.m_active = false; });

			Enter(trigger, player.Collider);
			Assert.True(door.activeSelf);
			Leave(trigger, player.Collider);
			Assert.False(door.activeSelf);
		}

		[Fact]
		public void Animation_PlaysItsClipOnTheTargetLoopingOrHeld()
		{
			Player player = Play();
			GameObject target = new GameObject("target");
			GameObject body = new GameObject("body");
			body.transform.SetParent(target.transform);
			Animation anim = body.AddComponent<Animation>();
			anim.AddClip(Resources.Load<AnimationClip>("Actor/Share/run"), "run");
			anim.AddClip(Resources.Load<AnimationClip>("Actor/Share/idle"), "idle");
			TriggerAnimation trigger = Add<TriggerAnimation>(t => {
				t.m_enter_prop.m_target = target; t.m_enter_prop.m_anim_name = "run"; t.m_enter_prop.m_loop = true; t.m_enter_prop.m_blend_time = 0.2f;
				t.m_leave_prop.m_target = target; t.m_leave_prop.m_anim_name = "idle";
			});

			Enter(trigger, player.Collider);
			Assert.True(anim.IsPlaying("run"));
			// A looping enter sets Loop, while the leave clip without loop is held with
			// ClampForever.
			Assert.Equal(WrapMode.Loop, anim.wrapMode);

			Leave(trigger, player.Collider);
			Assert.True(anim.IsPlaying("idle"));
			Assert.False(anim.IsPlaying("run"));
			Assert.Equal(WrapMode.ClampForever, anim.wrapMode);
		}

		[Fact]
		public void MusicSelector_PlaysThePanelsMusicAtItsVolume()
		{
			TestWorld.Boot();
			GameObject panel = new GameObject("panel");
			UIMusicSelector music = panel.AddComponent<UIMusicSelector>();
			music.m_name = "gameplay";
			music.m_volume = 0.5f;

			UIMusicSelector.Play(panel);
			EngineLoop.Frame();

			Assert.True(GameSystem.Get().Sound.Music.IsPlaying("gameplay"));
			// The selector's volume scales the default music volume, here 0.5 times it.
			Assert.Equal(0.5f * Setting.m_volume_music_default, GameSystem.Get().Sound.Music.GetComponent<AudioSource>().volume, 3);
		}

		[Fact]
		public void Effect_GoesBackToThePoolWhenItsLifeEndsOrItsTargetIsHidden()
		{
			TestWorld.Boot();
			EffectSystem effect = GameSystem.Get().Effect;
			GameObject target = At(3f, 4f);
			GameObject holder = At(0f, 0f);

			// Played at the target (0, 3, 4) with an Up offset, the effect sits at (0, 4, 4).
			VfxPlayer once = effect.Play("Vfx/heart", -1, false, target.transform, Vector3.up);
			VfxPlayer held = effect.Play("Vfx/Fire_Loop", -1, true, holder.transform, Vector3.zero);
			Assert.Equal(new Vector3(0f, 4f, 4f), once.Transform.position);
			EngineLoop.RunSeconds(0.9f);
			Assert.True(once.gameObject.activeSelf);

			EngineLoop.RunSeconds(0.2f);
			// Its life ends between 0.9 and 1.1 seconds, and the release sets its id back to -1.
			Assert.False(once.gameObject.activeSelf);
			Assert.Equal(-1, once.m_id);
			Assert.True(held.gameObject.activeSelf);	// a loop lives on

			// Hiding the holder sends the looping effect attached to it back to the pool.
			holder.SetActive(false);
			EngineLoop.Frame();
			Assert.False(held.gameObject.activeSelf);
			Assert.Equal("EffectSystem", held.Transform.parent.name);

			// an effect destroyed with the target it is attached to leaves the pool: the next play gets a live one.
			GameObject doomed = At(0f, 0f);
			effect.Play("Vfx/goal", -1, true, doomed.transform, Vector3.zero);
			UnityEngine.Object.Destroy(doomed);
			EngineLoop.Run(2);
			VfxPlayer next = effect.Play("Vfx/goal", -1, false, target.transform, Vector3.zero);
			Assert.True(null != next && next.gameObject.activeInHierarchy);
		}

		[Fact]
		public void Effect_AFullPoolTakesBackItsOldestAndAnIdFreesOnlyItsOwnPlay()
		{
			TestWorld.Boot();
			EffectSystem effect = GameSystem.Get().Effect;
			Transform at = At(0f, 0f).transform;

			VfxPlayer first = effect.Play("Vfx/goal", -1, false, at, Vector3.zero);
			int first_id = first.m_id;
			VfxPlayer second = effect.Play("Vfx/goal", -1, false, at, Vector3.zero);

			// With the pool for this path full, the second play takes back the first object and
			// gives it a new id.
			Assert.Same(first, second);
			// The old id no longer frees anything, and only the current id stops the effect.
			Assert.False(effect.RemoveUniqueEffect(first_id));
			Assert.True(effect.RemoveUniqueEffect(second.m_id));
			Assert.False(second.gameObject.activeSelf);

			// An unknown path gives null and logs exactly one error.
			Assert.Null(effect.Play("Vfx/none", -1, false, at, Vector3.zero));
			Assert.Single(EngineLoop.Errors);
		}

		[Fact]
		public void VfxPlayer_OutsideThePoolPlaysWhenShownAndHidesWhenDone()
		{
			TestWorld.Boot();
			GameObject go = new GameObject("vfx");
			ParticleSystem particles = go.AddComponent<ParticleSystem>();
			// Outside the pool, a VfxPlayer plays its particles on showing and hides itself after
			// its 0.5 second life.
			go.AddComponent<VfxPlayer>().m_life_time = 0.5f;

			Assert.True(particles.isPlaying);
			EngineLoop.RunSeconds(0.6f);
			Assert.False(go.activeSelf);
		}

		[Fact]
		public void ObjectPool_HandsOutInstancesAndTakesThemBack()
		{
			TestWorld.Boot();
			ObjectPoolSystem pool = GameSystem.Get().ObjectPool;
			bool loaded = false;
			// The pool for this path is loaded with a size of 1.
			GameSystem.Get().StartCoroutine(pool.LoadPool("Vfx/arrow", 1, () => loaded = true));
			Assert.True(EngineLoop.RunUntil(() => loaded, 60));
			int hash = "Vfx/arrow".ToLower().GetHashCode();

			GameObject first = pool.GetGameObject(hash);
			GameObject second = pool.GetGameObject(hash);	// the pool is empty : one more is made
			Assert.NotSame(first, second);
			// An instance handed out is unparented and inactive.
			Assert.Null(first.transform.parent);
			Assert.False(first.activeSelf);

			pool.ReleaseGameobject(first);
			// A released object goes back under ObjectPoolSystem and is the next one handed out.
			Assert.Equal("ObjectPoolSystem", first.transform.parent.name);
			Assert.Same(first, pool.GetGameObject(hash));

			// A hash that was never loaded gives null.
			Assert.Null(pool.GetGameObject("Vfx/none".ToLower().GetHashCode()));

			// loading asynchronously, two loads at once of a path not loaded yet both finish.
			Setting.m_use_async_load = true;
			int done = 0;
			GameSystem.Get().StartCoroutine(pool.LoadPool("Prefab/UISoundPlayer", 0, () => ++done));
			GameSystem.Get().StartCoroutine(pool.LoadPool("Prefab/UISoundPlayer", 0, () => ++done));
			// Both callbacks must run, so done reaches 2.
			Assert.True(EngineLoop.RunUntil(() => 2 == done, 60));
		}
	}
}
