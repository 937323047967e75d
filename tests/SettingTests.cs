/*
 * Checks the options panel through its click handlers. Each test boots the world from a given
 * save, and a second boot from the same save stands for a restart. It also shows that a handler
 * called while the UI lock is active leaves the setting unchanged.
 */
using System;
using UnityEngine;
using Xunit;

namespace CylaNo.Tests
{
	/// Settings (the options) and the UI lock.
	public class SettingTests : IDisposable
	{
		public SettingTests() { TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		// the title's option button, as the player reaches the options.
		private static PanelOption OpenOption(string data)
		{
			TestWorld.Boot(data);
			Host.Scenes.Get<PanelTitle>().OnClick_Option();
			PanelOption option = Host.Scenes.Get<PanelOption>();
			// The test waits until the option panel is up with the lock off, because clicks made
			// during the lock are ignored.
			Assert.True(EngineLoop.RunUntil(() => option.isActiveAndEnabled && !PanelUILock.IsActived(), 600));
			return option;
		}

		[Fact]
		public void OptionsChangedInPanelOptionSurviveARestart()
		{
			// a Chinese device starts a new game in simplified Chinese.
			string data = TestWorld.Reset();
			// The system language is set before the boot so that the new game takes its language
			// from it; Chinese must become simplified Chinese.
			Application.systemLanguage = SystemLanguage.Chinese;
			PanelOption option = OpenOption(data);
			SystemLanguage before = Setting.m_language;
			Assert.Equal(SystemLanguage.ChineseSimplified, before);
			option.OnClick_Music();
			option.OnClick_Sfx();
			option.OnClick_Shadow();
			option.OnClick_ConserveBattery();
			// Conserve battery applies its frame rate right away, not only after a restart.
			Assert.Equal(Setting.m_target_framerate_conserve_battery, Application.targetFrameRate);
			// A single click moves the language away from the current one, and the test only needs
			// the two to differ.
			option.OnClick_Language();
			SystemLanguage chosen = Setting.m_language;
			Assert.NotEqual(before, chosen);
			option.OnClick_Back();
			// The back transition finishes before the reboot.
			Assert.True(EngineLoop.RunUntil(() => !PanelUILock.IsActived(), 600));

			// Booting again from the same data reloads the options: each flag reads as the click
			// left it, and the frame rate is applied again.
			TestWorld.Boot(data);
			Assert.False(Setting.m_use_music);
			Assert.False(Setting.m_use_sfx);
			Assert.False(Setting.m_use_shadow);
			Assert.True(Setting.m_conserve_battery);
			Assert.Equal(chosen, Setting.m_language);
			Assert.Equal(Setting.m_target_framerate_conserve_battery, Application.targetFrameRate);
		}

		[Fact]
		public void APanelIgnoresAClickWhileTheUIIsLocked()
		{
			PanelOption option = OpenOption(null);
			bool music = Setting.m_use_music;

			// the fan page button locks the UI until its click sound has played.
			option.OnClick_Facebook();
			// The lock panel is visible right after the click, before any frame runs.
			Assert.True(Host.Scenes.Get<PanelUILock>().gameObject.activeSelf);
			option.OnClick_Music();
			Assert.Equal(music, Setting.m_use_music);

			Assert.True(EngineLoop.RunUntil(() => !PanelUILock.IsActived(), 600));
			Assert.False(Host.Scenes.Get<PanelUILock>().gameObject.activeSelf);
			// Exactly one URL was opened, and it is the fan page.
			Assert.Equal(Setting.m_fan_page, Assert.Single(EngineLoop.OpenedUrls));
			option.OnClick_Music();
			Assert.NotEqual(music, Setting.m_use_music);
		}
	}
}
