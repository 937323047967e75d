/*
 * Exercises the sound system directly: a pooled sfx sound loaded with two players, music playback
 * and its volume, the UI sound player as the sfx option turns it off and on, and TriggerPlayerSfx
 * on the player of a started stage. Loading is a coroutine, so the test runs it on GameSystem and
 * waits for its completion callback before playing anything.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CylaNo.Tests
{
	/// Sound: SoundSystem's pooled SfxPlayers, the MusicPlayer, the UISoundPlayer prefab and TriggerPlayerSfx
	/// (a looping sound's fade back into the pool goes through TriggerTests' TriggerSfxArea).
	public class SoundTests : IDisposable
	{
		public SoundTests() { TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		private static AudioSource Source(Component c) { return c.GetComponent<AudioSource>(); }

		[Fact]
		public void AFullPoolTakesBackItsOldestPlayer()
		{
			TestWorld.Boot();
			SoundSystem sound = GameSystem.Get().Sound;
			bool loaded = false;
			// The 2 gives this sound two pooled players, as the third Play below shows, and the
			// 0.5 becomes their source volume.
			GameSystem.Get().StartCoroutine(sound.LoadSound("ui_tick", 2, 0.5f, () => loaded = true));
			Assert.True(EngineLoop.RunUntil(() => loaded, 60));
			Transform at = new GameObject("at").transform;
			// Play addresses a sound by the sfx base path plus its name.
			string path = Setting.m_base_path_sfx + "ui_tick";

			SfxPlayer first = sound.Play(path, -1, false, false, at);
			int first_id = first.m_id;
			SfxPlayer second = sound.Play(path, -1, false, false, at);
			SfxPlayer third = sound.Play(path, -1, false, false, at);

			Assert.NotSame(first, second);
			// With both players busy, the third Play takes back the first and oldest one and gives
			// it a new m_id.
			Assert.Same(first, third);
			Assert.NotEqual(first_id, third.m_id);
			Assert.Equal(0.5f, Source(third).volume);
			// a one shot ends with its clip and its player goes back to the pool.
			Assert.True(EngineLoop.RunUntil(() => !second.gameObject.activeSelf, 120));

			// a player destroyed with the object it is attached to leaves the pool: the pool hands out live players only.
			GameObject doomed = new GameObject("doomed");
			// The fourth argument attaches this player to doomed, so destroying doomed takes the
			// player with it.
			sound.Play(path, -1, false, true, doomed.transform);
			UnityEngine.Object.Destroy(doomed);
			EngineLoop.RunSeconds(2f);
			// Both later plays still return a player, so the destroyed player is not handed out
			// again.
			Assert.True(null != sound.Play(path, -1, false, false, at));
			Assert.True(null != sound.Play(path, -1, false, false, at));
		}

		[Fact]
		public void MusicPlaysAtTheAskedVolumeStopsAndStaysOffWhenMusicIsOff()
		{
			TestWorld.Boot();
			SoundSystem sound = GameSystem.Get().Sound;
			AudioSource source = Source(sound.Music);

			sound.PlayMusic("gameplay", true, true, 1f);
			// The later call with 0.2 sets the level, so the source ends at 0.2 times the default
			// music volume.
			sound.PlayMusic("gameplay", true, false, 0.2f);
			EngineLoop.RunSeconds(2f);
			Assert.True(sound.Music.IsPlaying("gameplay"));
			Assert.Equal(0.2f * Setting.m_volume_music_default, source.volume, 3);

			sound.StopMusic();
			Assert.False(sound.Music.IsPlaying("gameplay"));

			Setting.m_use_music = false;
			// With music off, PlayMusic does not start the source.
			sound.PlayMusic("gameplay", true, true, 1f);
			Assert.False(source.isPlaying);
		}

		[Fact]
		public void AUIEventPlaysItsSoundUnlessSoundIsOff()
		{
			TestWorld.Boot();
			UISoundPlayer ui = GameSystem.Get().Sound.UI;
			// The prefab has one child AudioSource per event name, found by that name.
			AudioSource click = Source(ui.transform.Find("ui_click"));

			ui.OnEvent("ui_click");
			Assert.True(click.isPlaying);
			click.Stop();

			PanelOption option = Host.Scenes.Get<PanelOption>();
			// The first sfx click turns sound off, so the same event plays nothing; the second
			// click turns it back on and plays the option-on sound.
			option.OnClick_Sfx();
			ui.OnEvent("ui_click");
			Assert.False(click.isPlaying);

			option.OnClick_Sfx();
			Assert.True(Source(ui.transform.Find("ui_option_on")).isPlaying);
		}

		[Fact]
		public void TriggerPlayerSfxPlaysOnEnterAndLeave()
		{
			TestWorld.Boot();
			Assert.True(Host.Scenes.StartStage(60 * 60));
			Player player = GameSystem.Get().Actor.Player;
			GameObject obj = new GameObject("trigger");
			// Unity delays Awake and OnEnable of a component added to an inactive object until
			// SetActive(true), so they run after the props are filled in.
			obj.SetActive(false);
			TriggerPlayerSfx trigger = obj.AddComponent<TriggerPlayerSfx>();
			trigger.m_enter_prop.m_name = "swing";
			trigger.m_enter_prop.m_attach = true;
			trigger.m_leave_prop.m_name = "hang";
			trigger.m_leave_prop.m_attach = true;
			obj.SetActive(true);
			// Lists the clip names of playing sfx players under the player, which is where the
			// attached sounds end up.
			Func<string[]> playing = () => player.Transform.GetComponentsInChildren<SfxPlayer>()
				.Where(s => s.IsPlaying()).Select(s => Source(s).clip.name).ToArray();

			// The trigger callbacks are called with the player's collider directly, not through
			// physics.
			trigger.OnTriggerEnter(player.Collider);
			Assert.Contains("swing", playing());
			Assert.DoesNotContain("hang", playing());

			trigger.OnTriggerExit(player.Collider);
			Assert.Contains("hang", playing());
		}
	}
}
