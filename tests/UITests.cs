using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace CylaNo.Tests
{
	/// The menus', play's and shop's UI pieces: UITrigger, UITriggerDrag, PanelTitle, PanelShop, PanelStar, the camera's ease.
	public class UITests : IDisposable
	{
		public UITests() { TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		static T Panel<T>() where T : Component { return Host.Scenes.Get<T>(); }

		static void WaitShown(MonoBehaviour panel)
		{
			// Shown and the UI lock off; the bound fails the test instead of waiting forever.
			Assert.True(EngineLoop.RunUntil(() => panel.isActiveAndEnabled && !PanelUILock.IsActived(), 600), panel.name + " did not come up");
		}

		static PointerEventData Pointer(float x, float y, float dy = 0f)
		{
			// No event system is needed; delta carries the drag's y.
			return new PointerEventData(null) { position = new Vector2(x, y), delta = new Vector2(0f, dy) };
		}

		/// The title's start and the game mode's normal mode, up to the moment the gameplay panel is shown.
		static PanelGamePlay StartGamePlay()
		{
			WaitShown(Panel<PanelTitle>());
			Panel<PanelTitle>().OnClick_Start();
			WaitShown(Panel<PanelGameMode>());
			Panel<PanelGameMode>().OnClick_Normal();
			PanelGamePlay gameplay = Panel<PanelGamePlay>();
			Assert.True(EngineLoop.RunUntil(() => gameplay.isActiveAndEnabled, 600));
			return gameplay;
		}

		[Fact]
		public void PressingTheRightTriggerRunsThePlayerAndTheArrowKeyPressesTheMoveKey()
		{
			TestWorld.Boot();
			PanelGamePlay gameplay = StartGamePlay();
			Assert.True(EngineLoop.RunUntil(() => GameProperty.Get().IsPlaying, 600));
			// the arrow key presses and releases the move key's trigger (the panel calls it with no pointer).
			Input.SetKey(KeyCode.RightArrow, true);
			EngineLoop.Run(1);
			Assert.True(gameplay.m_trigger_move_right.IsPressing);
			Input.SetKey(KeyCode.RightArrow, false);
			EngineLoop.Run(1);
			Assert.False(gameplay.m_trigger_move_right.IsPressing);

			// a touch held on the right trigger runs the player right.
			Player player = GameSystem.Get().Actor.Player;
			float z = player.Transform.position.z;
			gameplay.m_trigger_right.OnPointerDown(Pointer(900f, 500f));
			// Thirty frames held must carry the player over a unit forward in z.
			EngineLoop.Run(30);
			gameplay.m_trigger_right.OnPointerUp(Pointer(900f, 500f));
			Assert.True(player.Transform.position.z > z + 1f);
		}

		[Fact]
		public void DraggingTheChapterSelectBringsTheNextChapterUnderTheFinger()
		{
			TestWorld.Boot();
			// one stage a chapter and no stars to open one, so the shipped stages make open chapters to scroll through.
			Setting.m_chapter_stage_num = 1;
			Setting.m_chapter_unlock_star_num.Set(0);
			PanelChapterSelect chapter_select = Panel<PanelChapterSelect>();
			chapter_select.Initialize();
			// Stage 2 unlocked and selected, so the normal mode goes on to the chapter select.
			GameData.Get().UnlockedStage().Set(2);
			GameData.Get().SelectedStage().Set(2);
			WaitShown(Panel<PanelTitle>());
			Panel<PanelTitle>().OnClick_Start();
			WaitShown(Panel<PanelGameMode>());
			Panel<PanelGameMode>().OnClick_Normal();
			WaitShown(chapter_select);
			chapter_select.Refresh(0);

			// a drag up by one chapter (550 UI units on a 1920 high screen), released where the finger stopped.
			UITriggerDrag drag = chapter_select.m_trigger_drag;
			// From y 400 to 950: the 550 units of the delta.
			drag.OnPointerDown(Pointer(540f, 400f));
			drag.OnDrag(Pointer(540f, 950f, 550f));
			drag.OnPointerUp(Pointer(540f, 950f));
			drag.OnEndDrag(Pointer(540f, 950f));
			EngineLoop.Run(10);
			Assert.True(chapter_select.isActiveAndEnabled);

			// a tap in the middle opens the chapter now there: the second one (stages 2 to 3).
			drag.OnPointerDown(Pointer(540f, 960f));
			drag.OnPointerUp(Pointer(540f, 960f));
			WaitShown(Panel<PanelLevelSelect>());
			Assert.Equal("2 - 3", Panel<PanelLevelSelect>().m_text_stage.text);
		}

		[Fact]
		public void TheShopGoesBackToThePanelItCameFrom()
		{
			TestWorld.Boot();
			WaitShown(Panel<PanelTitle>());

			Panel<PanelTitle>().OnClick_Shop();
			WaitShown(Panel<PanelShop>());
			Assert.False(Panel<PanelTitle>().gameObject.activeSelf);

			Panel<PanelShop>().OnClick_Back();
			WaitShown(Panel<PanelTitle>());
			Assert.False(Panel<PanelShop>().gameObject.activeSelf);
		}

		[Fact]
		public void TheStarCounterShowsTheStarsOfTheSelectedMode()
		{
			TestWorld.Boot();
			// ratings are stored as stars + 1.
			GameData.Get().StageRatings(Type.EGameMode.Normal)[0] = 4;
			GameData.Get().StageRatings(Type.EGameMode.Normal)[1] = 3;
			GameData.Get().StageRatings(Type.EGameMode.TimeAttack)[0] = 2;
			// the last stage selected: the game mode opens the chapter select.
			GameData.Get().SelectedStage(Type.EGameMode.Normal).Set(2);
			WaitShown(Panel<PanelTitle>());
			Panel<PanelTitle>().OnClick_Start();
			WaitShown(Panel<PanelGameMode>());
			Panel<PanelGameMode>().OnClick_Normal();
			WaitShown(Panel<PanelChapterSelect>());

			Assert.True(PanelStar.Get().gameObject.activeSelf);
			// Ratings 4 and 3 are 3 + 2 = 5 stars.
			Assert.Equal("5", PanelStar.Get().m_text_star.text);

			Panel<PanelChapterSelect>().OnClick_TimeAttack();
			// Rating 2 is 1 star; the counter changes with no frame run.
			Assert.Equal("1", PanelStar.Get().m_text_star.text);
		}

		[Fact]
		public void TheCameraEasesInToTheStagesViewOnEnteringThePlay()
		{
			TestWorld.Boot();
			WaitShown(Panel<PanelTitle>());
			Panel<PanelTitle>().OnClick_Start();
			WaitShown(Panel<PanelGameMode>());
			Panel<PanelGameMode>().OnClick_Normal();
			// the stage is placed and the camera set on it before the gameplay panel shows.
			Assert.True(EngineLoop.RunUntil(() => null != GameSystem.Get().Actor.Player, 600));
			Camera camera = GameCamera.Get().Camera;
			// Read once the player is placed, before the ease moves the camera off them.
			float end_size = camera.orthographicSize;
			Vector3 end_pos = camera.transform.position;
			Assert.True(EngineLoop.RunUntil(() => Panel<PanelGamePlay>().isActiveAndEnabled, 600));
			float begin_size = camera.orthographicSize;
			Assert.NotEqual(end_size, begin_size);

			// half way through the one second ease-in, an eighth of the way (cubic).
			EngineLoop.RunSeconds(0.5f);
			// The share of the way covered: a cubic ease at half time gives 0.125; the range
			// allows for frame steps.
			float rate = (camera.orthographicSize - begin_size) / (end_size - begin_size);
			Assert.InRange(rate, 0.08f, 0.2f);

			// 1.1 s in all, past the one second ease, so the camera rests at its end.
			EngineLoop.RunSeconds(0.6f);
			Assert.Equal(end_size, camera.orthographicSize, 4);
			Assert.True(Vector3.Distance(end_pos, camera.transform.position) < 0.001f);
		}
	}
}
