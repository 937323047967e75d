/*
 * Builds each widget on its own inactive object, sets its fields, shows it, then steps frames with
 * EngineLoop and checks the widget's state against elapsed time, position or colour. Hidden and
 * Shown form the setup pair used by every test, and Adjusted wraps them for RectTransform-based
 * layout components. Tests that pause the game set Time.timeScale to 0 and then measure with
 * Time.unscaledTime. Tests needing game systems, such as purchase restores, call TestWorld.Boot
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace CylaNo.Tests
{
	/// The UI widgets over frames, each built as a scene holds it (UITrigger's own press and the count-down
	/// of the gameplay panel are in UITests).
	public class WidgetTests : IDisposable
	{
		/// <summary>
		/// Reset runs at construction and at disposal, so each test starts and ends with TestWorld
		/// reset, whatever state the test leaves behind.
		/// </summary>
		public WidgetTests() { TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		/// An object that starts hidden, so the fields are set before its Awake, as a scene's are.
		static T Hidden<T>(string name) where T : Component
		{
			// The RectTransform is created with the object so that Adjusted can cast the transform
			// to RectTransform.
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.SetActive(false);
			return go.AddComponent<T>();
		}

		/// <summary>
		/// Returns the component so calls can chain, as in Shown(test).NativeResolution().
		/// </summary>
		static T Shown<T>(T c) where T : Component { c.gameObject.SetActive(true); return c; }

		static AnimationData Clip(string name, float speed, WrapMode wrap)
		{
			// Every clip comes from the Resources folder "Actor/Share/"; these tests use "idle",
			// "run" and "jump".
			return new AnimationData { m_animation = Resources.Load<AnimationClip>("Actor/Share/" + name), m_speed = speed, m_wrap_mode = wrap };
		}

		static UIAnimation Animated(string name, params AnimationData[] anims)
		{
			// The clip list is assigned while the object is inactive, so the component has it when
			// it is first enabled.
			UIAnimation anim = Hidden<UIAnimation>(name);
			anim.m_anims = anims;
			return Shown(anim);
		}

		[Fact]
		public void UIAnimation_AOnceClipEndsAtItsSpeedEvenInAPauseAndALoopKeepsOn()
		{
			// the game paused: UI animations run on unscaled time.
			Time.timeScale = 0f;
			UIAnimation anim = Animated("Button", Clip("idle", 2f, WrapMode.Once), Clip("run", 1f, WrapMode.Loop));
			string done = null;
			anim.SetAnimDoneEvent(name => done = name);

			anim.Play("idle");
			float start = Time.unscaledTime;
			Assert.True(EngineLoop.RunUntil(() => null != done, 120));
			Assert.Equal("idle", done);
			// The window starts just under 0.5 s, the end of a one-second idle clip at speed 2,
			// and allows 1.5 frames at 60 fps for the frame in which the end is noticed.
			Assert.InRange(Time.unscaledTime - start, 0.5f - 1e-3f, 0.5f + 1.5f / 60f);
			Assert.False(anim.IsPlaying());

			done = null;
			anim.Play("run");
			// After 2.5 s of a looping clip, no done name has been reported and the animation is
			// still playing.
			EngineLoop.RunSeconds(2.5f);
			Assert.Null(done);
			Assert.True(anim.IsPlaying());
		}

		[Fact]
		public void UIAnimationPlayer_StartsEachPartAtItsDelayAndIsDoneAfterThePostDelay()
		{
			UIAnimation title = Animated("Title", Clip("idle", 1f, WrapMode.Once));
			UIAnimation button = Animated("Button", Clip("jump", 1f, WrapMode.Once));
			UIAnimationPlayer player = Hidden<UIAnimationPlayer>("Panel");
			player.m_enter_pre_delay = 0.1f;
			player.m_enter_post_delay = 0.1f;
			player.m_anim_prop.Add(new UIAnimationPlayerProp { m_ui_anim = title, m_enter_anim = "idle", m_leave_anim = "idle" });
			// With a 0.1 s pre delay, the title starts at 0.1 s and the button at 0.1 + 0.3 = 0.4
			// s; the 0.1 s post delay puts done at 0.5 s.
			player.m_anim_prop.Add(new UIAnimationPlayerProp { m_ui_anim = button, m_enter_anim = "jump", m_enter_delay = 0.3f, m_leave_anim = "jump" });
			Shown(player);
			int done = 0, extra = 0;
			// The extra action is checked below to run once, along with the enter's own callback.
			player.ExtraDoneAction(() => ++extra);

			player.OnEnter(() => ++done);
			float start = Time.unscaledTime;
			Assert.True(player.IsPlaying);
			EngineLoop.RunSeconds(0.2f);
			Assert.True(title.IsPlaying());
			// At 0.2 s the title has started, but the button's 0.4 s start is still ahead.
			Assert.False(button.IsPlaying());
			EngineLoop.RunSeconds(0.25f);
			Assert.True(button.IsPlaying());
			Assert.Equal(0, done);
			// pre delay, the button's delay, post delay.
			Assert.True(EngineLoop.RunUntil(() => 0 < done, 60));
			// Allows 1.5 frames before and 3 frames after the 0.5 s total.
			Assert.InRange(Time.unscaledTime - start, 0.5f - 1.5f / 60f, 0.5f + 3f / 60f);
			Assert.Equal(1, extra);
			Assert.False(player.IsPlaying);

			// a leave cut short by hiding the panel never reports done.
			player.OnLeave(() => ++done);
			// Deactivating the object stops the leave; done stays at 1 for a full second
			// afterwards.
			player.gameObject.SetActive(false);
			EngineLoop.RunSeconds(1f);
			Assert.Equal(1, done);

			// a leave begun while the enter plays takes its place: only the leave reports done, once it has run.
			Shown(player);
			// The enter adds 10, so the final count of exactly 2 shows that this enter's callback
			// never ran.
			player.OnEnter(() => done += 10);
			EngineLoop.RunSeconds(0.2f);
			player.OnLeave(() => ++done);
			Assert.True(EngineLoop.RunUntil(() => 1 < done, 30));
			Assert.False(player.IsPlaying);
			EngineLoop.RunSeconds(0.5f);
			Assert.Equal(2, done);
		}

		[Fact]
		public void UIAnimationColor_FadesItsImageInOnShowAndOutOnLeave()
		{
			Image image = Hidden<Image>("Dim");
			image.color = Color.clear;
			UIAnimationColor fade = image.gameObject.AddComponent<UIAnimationColor>();
			fade.m_enter_color = new Color(0f, 0f, 0f, 0.8f);
			Shown(image);

			EngineLoop.RunSeconds(0.1f);
			// The ranges fit a linear fade of about 0.2 s: 0.4, half of the 0.8 target, at 0.1 s,
			// and the full value by 0.25 s.
			Assert.InRange(image.color.a, 0.35f, 0.45f);
			EngineLoop.RunSeconds(0.15f);
			Assert.Equal(0.8f, image.color.a, 3);

			// Leaving runs the same timing in reverse, from 0.8 down to 0.
			fade.OnLeave();
			EngineLoop.RunSeconds(0.1f);
			Assert.InRange(image.color.a, 0.35f, 0.45f);
			EngineLoop.RunSeconds(0.15f);
			Assert.Equal(0f, image.color.a, 3);
		}

		[Fact]
		public void UIBlink_PulsesTheAlphaWhileBlinkingAndClearsItWhenStoppedOrHidden()
		{
			Image image = Hidden<Image>("Glow");
			image.color = Color.red;
			UIBlink blink = image.gameObject.AddComponent<UIBlink>();
			blink.Blink = true;
			Shown(image);

			float low = 1f, high = 0f;
			for (int n = 0; n < 60; ++n) {
				EngineLoop.Frame();
				// Each frame the alpha is (sin(time * speed) + 1) / 2 * intensity, so it swings
				// between 0 and the intensity while red stays untouched.
				Assert.Equal((Mathf.Sin(Time.time * blink.m_blink_speed) + 1f) * 0.5f * blink.m_intensity, image.color.a, 4);
				low = Mathf.Min(low, image.color.a);
				high = Mathf.Max(high, image.color.a);
			}
			Assert.True(low < 0.05f && high > 0.45f);
			Assert.Equal(1f, image.color.r);

			blink.Blink = false;
			EngineLoop.Frame();
			// Stopping the blink zeroes the alpha on the next frame; deactivating the object
			// zeroes it at once, with no frame in between.
			Assert.Equal(0f, image.color.a);
			blink.Blink = true;
			EngineLoop.Run(10);
			image.gameObject.SetActive(false);
			Assert.Equal(0f, image.color.a);
		}

		[Fact]
		public void UIMove_WaitsThenEasesToItsGoalAndReportsTheArrival()
		{
			Transform goal = new GameObject("CoinIcon").transform;
			goal.position = new Vector3(0f, 4f, 0f);
			UIMove move = Hidden<UIMove>("Coin");
			move.m_goal_tm = goal;
			move.m_move_scale = 0.1f;
			move.m_done_event = new UnityEvent();
			int arrived = 0;
			move.m_done_event.AddListener(() => ++arrived);

			// 10 units from the goal: a second's move after a 0.2 s wait; a third of the sideways scatter stays at the goal.
			move.MoveFromUI(new Vector3(0f, -6f, 9f), new Vector3(3f, 1f, 5f), 0.2f);
			Assert.True(move.gameObject.activeSelf);
			// The start is the from point plus the scatter in x and y: (0 + 3, -6 + 1) = (3, -5),
			// with z at 0.
			Assert.Equal(new Vector3(3f, -5f, 0f), move.transform.position);
			EngineLoop.RunSeconds(0.15f);
			Assert.Equal(-5f, move.transform.position.y, 4);
			// half way through the move, a quarter of the way (ease in).
			EngineLoop.RunSeconds(0.55f);
			// At 0.7 s the move is half over, and y has covered 20 to 30 percent of its 9-unit
			// climb, which fits an ease-in curve.
			Assert.InRange(move.transform.position.y, -5f + 9f * 0.2f, -5f + 9f * 0.3f);
			Assert.False(move.IsDone);
			EngineLoop.RunSeconds(0.6f);
			Assert.True(move.IsDone);
			Assert.Equal(1, arrived);
			Assert.True(Vector3.Distance(new Vector3(0.999f, 4f, 0f), move.transform.position) < 1e-3f);
		}

		[Fact]
		public void UIScrollUV_ScrollsTheMaterialInUnscaledTimeAndPutsItBackWhenDestroyed()
		{
			Time.timeScale = 0f;
			Image image = Hidden<Image>("Clouds");
			image.material.SetFloat("_TexOffsetX", 0.25f);
			UIScrollUV scroll = image.gameObject.AddComponent<UIScrollUV>();
			scroll.m_scroll = new Vector2(0.5f, -1f);
			Shown(image);
			Material material = image.material;

			// The check compares two consecutive one-second spans, so it does not depend on the
			// frame in which scrolling began; each second adds exactly m_scroll.
			EngineLoop.RunSeconds(1f);
			Vector2 first = new Vector2(material.GetFloat("_TexOffsetX"), material.GetFloat("_TexOffsetY"));
			EngineLoop.RunSeconds(1f);
			Assert.Equal(0.5f, material.GetFloat("_TexOffsetX") - first.x, 3);
			Assert.Equal(-1f, material.GetFloat("_TexOffsetY") - first.y, 3);

			// Destroy takes effect at the end of the frame, so one frame runs before the
			// material's offsets are checked against their starting values.
			UnityEngine.Object.Destroy(image.gameObject);
			EngineLoop.Frame();
			Assert.Equal(0.25f, material.GetFloat("_TexOffsetX"));
			Assert.Equal(0f, material.GetFloat("_TexOffsetY"));
		}

		[Fact]
		public void UIAnchor_KeepsItsCornerAsTheCamerasAspectChanges()
		{
			Camera camera = new GameObject("UICamera").AddComponent<Camera>();
			UIAnchor anchor = Hidden<UIAnchor>("Corner");
			anchor.m_camera = camera;
			anchor.m_anchor_x = Type.EAnchorHorz.Left;
			anchor.m_pos_x = 0.1f;
			anchor.m_anchor_y = Type.EAnchorVert.Top;
			anchor.m_pos_y = -0.1f;
			anchor.transform.localPosition = new Vector3(5f, 5f, 2f);
			Shown(anchor);
			// the screen's 9:16 from the camera.
			Assert.True(Vector3.Distance(new Vector3(0.1f - 0.5625f, 0.9f, 2f), anchor.transform.localPosition) < 1e-4f);

			camera.aspect = 0.75f;
			EngineLoop.Frame();
			// The anchor is recomputed every frame: at aspect 0.75, x becomes 0.1 - 0.75 = -0.65.
			Assert.Equal(0.1f - 0.75f, anchor.transform.localPosition.x, 4);

			anchor.m_anchor_x = Type.EAnchorHorz.Right;
			anchor.m_anchor_y = Type.EAnchorVert.Bottom;
			EngineLoop.Frame();
			// Right is aspect + 0.1 = 0.85 and bottom is -1 - 0.1 = -1.1; centred anchors leave
			// just the offsets, (0.1, -0.1).
			Assert.True(Vector3.Distance(new Vector3(0.85f, -1.1f, 2f), anchor.transform.localPosition) < 1e-4f);
			anchor.m_anchor_x = Type.EAnchorHorz.Center;
			anchor.m_anchor_y = Type.EAnchorVert.Center;
			EngineLoop.Frame();
			Assert.True(Vector3.Distance(new Vector3(0.1f, -0.1f, 2f), anchor.transform.localPosition) < 1e-4f);
		}

		/// <summary>
		/// The position and fields are set while the object is inactive, so the component sees them
		/// when it is first shown.
		/// </summary>
		static RectTransform Adjusted<T>(Vector2 pos, Action<T> set) where T : Component
		{
			T c = Hidden<T>(typeof(T).Name);
			RectTransform rect = (RectTransform)c.transform;
			rect.anchoredPosition = pos;
			set(c);
			Shown(c);
			return rect;
		}

		[Fact]
		public void UIAdjustTM_BannerAndSpecialPackPlacesMoveWhenAdsAreRemovedOrThePackIsBought()
		{
			TestWorld.Boot();
			RectTransform button = Adjusted<UIAdjustTM_BannerAd>(new Vector2(0f, 100f), c => c.m_no_ads_offset = new Vector2(0f, -150f));
			RectTransform view = Adjusted<UIAdjustTM_BannerAd2>(Vector2.zero, c => c.m_offset_bottom = -150f);
			RectTransform shop = Adjusted<UIAdjustTM_SpecialPack>(new Vector2(300f, 0f), c => c.m_no_special_pack_offset = new Vector2(-300f, 0f));
			Vector2 view_min = view.offsetMin, view_max = view.offsetMax;
			Assert.Equal(new Vector2(0f, 100f), button.anchoredPosition);

			// no ads restored from the store: the banner's room goes, the special pack's button stays.
			GameSystem.Get().OnRestorePurchased(true, Type.EProductID.noads_pj.ToString());
			// The no-ads offset moves the button from 100 to 100 - 150 = -50.
			Assert.Equal(new Vector2(0f, -50f), button.anchoredPosition);
			// Only the bottom edge moves, by m_offset_bottom; the top edge keeps its place.
			Assert.Equal(view_min + new Vector2(0f, -150f), view.offsetMin);
			Assert.Equal(view_max, view.offsetMax);
			Assert.Equal(new Vector2(300f, 0f), shop.anchoredPosition);

			// the special pack restored: its button goes too.
			GameSystem.Get().OnRestorePurchased(true, Type.EProductID.special_pack_pj.ToString());
			// 300 - 300 = 0, and the banner button stays at -50 from the first restore.
			Assert.Equal(Vector2.zero, shop.anchoredPosition);
			Assert.Equal(new Vector2(0f, -50f), button.anchoredPosition);
		}

		[Fact]
		public void UIAdjustTM_ScreenAspect_PillarboxesAWideScreenAndUITestsNativeResolutionUndoesIt()
		{
			try {
				Screen.SetResolution(1440, 1920, true);
				RectTransform canvas = Adjusted<UIAdjustTM_ScreenAspect>(Vector2.zero, c => {
					RectTransform rect = (RectTransform)c.transform;
					rect.anchorMin = Vector2.zero;
					rect.anchorMax = new Vector2(1f, 1f);
					rect.sizeDelta = Vector2.zero;
					c.m_update = true;
				});
				// the 9:16 middle of a 3:4 screen; a touch at the screen's edge lands beyond the UI's half width.
				Assert.Equal(180f, canvas.offsetMin.x, 3);
				Assert.Equal(-180f, canvas.offsetMax.x, 3);
				Assert.Equal(1080f, canvas.rect.width, 3);
				Vector2 edge = new Vector2(1440f, 960f);
				UIAdjustTM_ScreenAspect.ToGUIPosition(ref edge);
				Assert.Equal(720f, edge.x, 3);

				// the test panel's native resolution button: back to 1080x1920, the canvas takes the whole width.
				UITest test = Hidden<UITest>("UITest");
				test.m_input_field_stage_order = Hidden<InputField>("StageOrder");
				test.m_image_stage_new_order = Hidden<Image>("NewOrder");
				Shown(test).NativeResolution();
				// m_update is set, so the canvas re-adjusts one frame after the resolution
				// changes.
				EngineLoop.Frame();
				Assert.Equal(0f, canvas.offsetMin.x, 3);
				Assert.Equal(0f, canvas.offsetMax.x, 3);
				Assert.Equal(1080f, canvas.rect.width, 3);
			}
			finally {
				// Runs even when an assertion fails, so the 3:4 resolution is not left in place
				// after this test.
				Screen.SetResolution(1080, 1920, true);
			}
		}

		[Fact]
		public void DelayEvents_FireAtTheirDelaysInUnscaledTimeAndAgainEachTimeTheObjectShows()
		{
			Time.timeScale = 0f;
			UITrigger warning = Hidden<UITrigger>("Warning");
			List<string> fired = new List<string>();
			// Two enable events, at 0.5 s and at 1 s after the object is shown.
			foreach (var (delay, name) in new[] { (0.5f, "blink"), (1f, "hide") }) {
				DelayEvent evt = new DelayEvent { m_delay = delay, m_event = new UnityEvent() };
				evt.m_event.AddListener(() => fired.Add(name));
				warning.m_enable_events.Add(evt);
			}
			Shown(warning);

			EngineLoop.RunSeconds(0.6f);
			// At 0.6 s only the 0.5 s event has fired.
			Assert.Equal(new[] { "blink" }, fired);
			EngineLoop.RunSeconds(2f);
			Assert.Equal(new[] { "blink", "hide" }, fired);

			warning.gameObject.SetActive(false);
			// Hiding and showing the object starts both delays again; 1.1 s is enough to pass both
			// a second time.
			warning.gameObject.SetActive(true);
			EngineLoop.RunSeconds(1.1f);
			Assert.Equal(new[] { "blink", "hide", "blink", "hide" }, fired);
		}
	}
}
