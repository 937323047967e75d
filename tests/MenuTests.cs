using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace CylaNo.Tests
{
	/// The locks the mode, chapter and level menus keep (stars and unlocked stages); the L10N components
	/// following the language PanelOption picks.
	public class MenuTests : IDisposable
	{
		/// <summary>
		/// Both the constructor and Dispose reset the world, so each test starts fresh and leaves
		/// nothing behind for the next.
		/// </summary>
		public MenuTests() { TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		static T Panel<T>() where T : Component { return Host.Scenes.Get<T>(); }

		static void WaitShown(MonoBehaviour panel)
		{
			// Clicks are made only once the panel is up and the UI lock is off. The wait gives up
			// after 600 frames.
			Assert.True(EngineLoop.RunUntil(() => panel.isActiveAndEnabled && !PanelUILock.IsActived(), 600), panel.name + " did not come up");
		}

		/// The title's start and the game mode's normal mode.
		static void StartNormal()
		{
			WaitShown(Panel<PanelTitle>());
			Panel<PanelTitle>().OnClick_Start();
			WaitShown(Panel<PanelGameMode>());
			Panel<PanelGameMode>().OnClick_Normal();
		}

		/// The event system's tap in the middle of the chapter select (where Refresh(chapter) puts that chapter).
		static void TapCenter(PanelChapterSelect chapter_select)
		{
			// Down and up at the same point with no move between them count as a tap, not a drag.
			// The centre is where Refresh(chapter) puts that chapter.
			PointerEventData pointer = new PointerEventData(null) { position = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f) };
			chapter_select.m_trigger_drag.OnPointerDown(pointer);
			chapter_select.m_trigger_drag.OnPointerUp(pointer);
		}

		[Fact]
		public void AChapterOpensOnlyOnceItsFirstStageIsUnlockedAndItsStarsAreEarned()
		{
			TestWorld.Boot();
			// one stage a chapter (the shipped three stages make three chapters), one star more a chapter.
			Setting.m_chapter_stage_num = 1;
			Setting.m_chapter_unlock_star_num.Set(1);
			PanelChapterSelect chapter_select = Panel<PanelChapterSelect>();
			chapter_select.Initialize();
			// the chapters Initialize just added (after the one the scene's initialize made).
			Transform chapters = chapter_select.m_drag_item_root.transform;
			PanelChapter second = chapters.GetChild(chapters.childCount - 2).GetComponent<PanelChapter>();
			PanelChapter third = chapters.GetChild(chapters.childCount - 1).GetComponent<PanelChapter>();
			// stage 1 cleared without a star, as PanelResult leaves it (ratings are stars + 1).
			GameData.Get().StageRatings()[0] = 1;
			GameData.Get().UnlockedStage().Set(1);

			// the next stage's chapter wants a star: the normal mode stops at the chapter select, not in the play.
			StartNormal();
			WaitShown(chapter_select);
			Assert.Null(GameSystem.Get().Actor.Player);
			// Refresh(1) brings the second chapter to the centre, so TapCenter lands on it.
			chapter_select.Refresh(1);
			Assert.True(second.IsLock);
			Assert.True(second.m_image_locked.gameObject.activeSelf);
			// The second chapter wants 1 star. Stage 1 at rating 1 has 0 stars, so the chapter
			// stays locked.
			Assert.Equal("1", second.m_text_unlock_star.text);
			TapCenter(chapter_select);
			// Sixty frames would be time enough for a level select to open, so its staying hidden
			// is meaningful.
			EngineLoop.Run(60);
			Assert.False(Panel<PanelLevelSelect>().gameObject.activeSelf);
			Assert.True(chapter_select.isActiveAndEnabled);

			// stage 1 again with three stars: the second chapter opens; the third has its stars but not its stage.
			GameData.Get().StageRatings()[0] = 4;
			chapter_select.Refresh(1);
			Assert.False(second.IsLock);
			Assert.True(third.IsLock);
			TapCenter(chapter_select);
			WaitShown(Panel<PanelLevelSelect>());
			Assert.Equal("2 - 3", Panel<PanelLevelSelect>().m_text_stage.text);
		}

		[Fact]
		public void ALevelIsLockedUntilThePreviousOneIsRated()
		{
			TestWorld.Boot();
			// the last stage selected: the normal mode opens the chapter select; its first chapter the level select.
			GameData.Get().StageRatings()[0] = 3;
			GameData.Get().UnlockedStage().Set(1);
			GameData.Get().SelectedStage().Set(GameSystem.Get().Stage.NumOfStage - 1);
			StartNormal();
			PanelChapterSelect chapter_select = Panel<PanelChapterSelect>();
			WaitShown(chapter_select);
			chapter_select.Refresh(0);
			TapCenter(chapter_select);
			PanelLevelSelect level_select = Panel<PanelLevelSelect>();
			WaitShown(level_select);
			PanelLevel[] levels = level_select.GetComponentsInChildren<PanelLevel>();
			Assert.Equal(GameSystem.Get().Stage.NumOfStage, levels.Length);

			// the first is open with its two stars, the second open (the first is rated), the third locked.
			Assert.False(levels[0].m_unable_level.activeSelf);
			Assert.True(levels[0].m_stars[1].activeSelf);
			Assert.False(levels[0].m_stars[2].activeSelf);
			Assert.False(levels[1].m_unable_level.activeSelf);
			Assert.True(levels[1].m_image_unlocked.gameObject.activeSelf);
			Assert.True(levels[2].m_unable_level.activeSelf);
			Assert.True(levels[2].m_image_locked.gameObject.activeSelf);
			Assert.False(levels[2].m_image_unlocked.gameObject.activeSelf);
			Assert.False(levels[2].m_text_stage.gameObject.activeSelf);

			// the second rated: back and in again, the third is open.
			GameData.Get().StageRatings()[1] = 1;
			level_select.OnClick_Back();
			WaitShown(chapter_select);
			TapCenter(chapter_select);
			WaitShown(level_select);
			// Re-entering reuses the same PanelLevel objects, so the references taken before the
			// back still see the refresh.
			Assert.False(levels[2].m_unable_level.activeSelf);
			Assert.Equal("3", levels[2].m_text_stage.text);
		}

		[Fact]
		public void TimeAttackStaysShutUntilTheNormalModesStarsReachItsCount()
		{
			TestWorld.Boot();
			Setting.m_time_attack_unlock_star_num.Set(6);
			// Ratings 4 and 3 are 3 + 2 = 5 stars against the 6 needed, shown as "5 / 6".
			GameData.Get().StageRatings(Type.EGameMode.Normal)[0] = 4;
			GameData.Get().StageRatings(Type.EGameMode.Normal)[1] = 3;
			PanelGameMode game_mode = Panel<PanelGameMode>();
			WaitShown(Panel<PanelTitle>());
			Panel<PanelTitle>().OnClick_Start();
			WaitShown(game_mode);
			Assert.True(game_mode.m_image_unable_timeattack.gameObject.activeSelf);
			Assert.Equal("5 / 6", game_mode.m_text_unlock_timeattack.text);

			game_mode.OnClick_TimeAttack();
			EngineLoop.Run(60);
			Assert.True(game_mode.isActiveAndEnabled);
			// The refused tap leaves the mode at normal and spawns no player.
			Assert.Equal(Type.EGameMode.Normal, GameData.Get().m_selected_game_mode);
			Assert.Null(GameSystem.Get().Actor.Player);

			// the sixth star: the next time the panel shows, time attack is open and starts.
			GameData.Get().StageRatings(Type.EGameMode.Normal)[1] = 4;
			game_mode.OnClick_Close();
			// The panel must close fully first, so the next start shows it again and it rebuilds
			// its lock state.
			Assert.True(EngineLoop.RunUntil(() => !game_mode.gameObject.activeSelf && !PanelUILock.IsActived(), 600));
			Panel<PanelTitle>().OnClick_Start();
			WaitShown(game_mode);
			Assert.False(game_mode.m_image_unable_timeattack.gameObject.activeSelf);
			game_mode.OnClick_TimeAttack();
			Assert.True(EngineLoop.RunUntil(() => null != GameSystem.Get().Actor.Player, 600));
			Assert.Equal(Type.EGameMode.TimeAttack, GameData.Get().m_selected_game_mode);
		}

		static GameObject Child(Transform parent, string name)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			return go;
		}

		static T Labelled<T>(Transform parent, string name) where T : Component { return Child(parent, name).AddComponent<T>(); }

		[Fact]
		public void TextsFontsImagesAndObjectsFollowTheLanguagePickedInTheOptions()
		{
			TestWorld.Boot();
			// Each OnClick_Language steps to the next language: English, French, German, Japanese.
			Assert.Equal(SystemLanguage.English, Setting.m_language);
			// a panel's localized pieces as the scene holds them (any Resources file loads as a blank sprite).
			GameObject panel = new GameObject("Panel", typeof(RectTransform));
			// The panel stays inactive while its pieces are set up, so the L10N components first
			// apply on activation, with their fields already filled.
			panel.SetActive(false);
			Text text = Labelled<Text>(panel.transform, "Label");
			// French keeps this font; only Japanese swaps it for its own.
			Font own_font = text.font = Resources.Load<Font>("Font/NotoSans");
			text.gameObject.AddComponent<L10NText>().m_id = 302;
			text.gameObject.AddComponent<L10NFont>();
			Image image = Labelled<Image>(panel.transform, "Logo");
			L10NImage l10n_image = image.gameObject.AddComponent<L10NImage>();
			l10n_image.m_prop.m_eng = Resources.Load<Sprite>("Sfx/jump");
			l10n_image.m_prop.m_fra = Resources.Load<Sprite>("Sfx/fire");
			l10n_image.m_prop.m_jpn = Resources.Load<Sprite>("Sfx/goal");
			L10NGameObject objects = Labelled<L10NGameObject>(panel.transform, "Banner");
			objects.m_prop.m_eng = Child(objects.transform, "eng");
			objects.m_prop.m_fra = Child(objects.transform, "fra");
			objects.m_prop.m_jpn = Child(objects.transform, "jpn");
			// a label hidden while the language changes.
			Text hidden = Labelled<Text>(panel.transform, "Hidden");
			hidden.gameObject.AddComponent<L10NText>().m_id = 301;
			hidden.gameObject.SetActive(false);
			panel.SetActive(true);

			Assert.Equal("Ready", text.text);
			Assert.Same(l10n_image.m_prop.m_eng, image.sprite);
			Assert.True(objects.m_prop.m_eng.activeSelf);
			Assert.False(objects.m_prop.m_fra.activeSelf);

			Host.Scenes.Get<PanelTitle>().OnClick_Option();
			PanelOption option = Host.Scenes.Get<PanelOption>();
			WaitShown(option);
			option.OnClick_Language();
			Assert.Equal(SystemLanguage.French, Setting.m_language);
			// One frame lets the components pick up the new language.
			EngineLoop.Run(1);
			Assert.Equal("Prêt", text.text);
			Assert.Same(own_font, text.font);
			Assert.Same(l10n_image.m_prop.m_fra, image.sprite);
			Assert.False(objects.m_prop.m_eng.activeSelf);
			Assert.True(objects.m_prop.m_fra.activeSelf);

			// German (no sprite, no object of its own), then Japanese with its own font.
			option.OnClick_Language();
			EngineLoop.Run(1);
			Assert.Equal("Bereit", text.text);
			// German has no sprite of its own, so the image is left with none.
			Assert.Null(image.sprite);
			Assert.False(objects.m_prop.m_fra.activeSelf);
			option.OnClick_Language();
			EngineLoop.Run(1);
			Assert.Equal("レディ", text.text);
			Assert.Equal("NotoSansJP", text.font.name);
			Assert.Same(l10n_image.m_prop.m_jpn, image.sprite);
			Assert.True(objects.m_prop.m_jpn.activeSelf);

			// the hidden label shows the language as it comes up, before its first update; a new id is looked up at once.
			hidden.gameObject.SetActive(true);
			Assert.Equal("スタート！", hidden.text);
			// Apply takes effect at once, without waiting a frame.
			text.GetComponent<L10NText>().Apply(303);
			Assert.Equal("ステージ {0}", text.text);
		}
	}
}
