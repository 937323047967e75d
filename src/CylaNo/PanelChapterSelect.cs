/*
 * Shows a vertically scrolling list of chapter cards with normal and time-attack toggles.
 * Initialize stacks one pooled PanelChapter per chapter downward from the top of the scroll area
 * and allows scrolling only if a card extends past the bottom. Drags move the cards directly,
 * while a drag end turns release speed into m_scroll_dist, which Update spends in fixed steps with
 * decay. OnScroll keeps the first card from dropping below the top and the last from rising above
 * the bottom. Taps are hit-tested against card rectangles and either press a card's trigger or
 * open level select.
 */
namespace CylaNo {
	using UnityEngine;
	using UnityEngine.UI;
	
	public class PanelChapterSelect : MonoBehaviour {
		public UIAnimationPlayer m_ui_anim;
		public PanelTitle m_panel_title;
		public PanelLevelSelect m_panel_level_select;
		public Image m_image_normal_on;
		public Image m_image_timeattack_on;
		public Image m_image_normal_off;
		public Image m_image_timeattack_off;
		public GameObject m_actived_normal;
		public GameObject m_actived_timeattack;
		public Image m_image_unable_timeattack;
		public Text m_text_unlock_timeattack;
		public GameObject m_drag_item_root;
		public UITriggerDrag m_trigger_drag;
		public RectTransform m_trigger_drag_tm;
		public RectTransform m_scroll_area_top;
		public RectTransform m_scroll_area_bottom;
		public UIAnimation m_ui_scroll_anim;
		private PanelChapter[] m_panel_chapters = null;
		private float m_scroll_sensitivity = 5f;
		private int m_chapter_distance = 550;
		private int m_chapter_width = 400;
		private int m_chapter_height = 500;
		/// <summary>
		/// Stays true unless Initialize finds overflow; while locked, Refresh, Update, dragging and
		/// OnScroll all do nothing.
		/// </summary>
		private bool m_scroll_locked = true;
		/// <summary>
		/// Remaining inertial travel in UI units, consumed by Update.
		/// </summary>
		private float m_scroll_dist = 0.0f;
		private float m_added_time_delta = 0f;
		private int m_center_id = -1;
		public string m_ui_scroll_anim_name = string.Empty;
		/// <summary>
		/// EventID of the last chapter tap, so the drag end of that same gesture starts no inertia.
		/// </summary>
		private int m_drag_event_id = -1;
		public void Initialize() {
			Vector2 scroll_area = GetScrollArea();
			int num_of_stage = GameSystem.Get().Stage.NumOfStage;
			// Ceiling division; for example, 25 stages at 10 per chapter gives 2 plus 1, so 3
			// chapters.
			int num_of_chapter = num_of_stage / Setting.m_chapter_stage_num;
			if (0 != num_of_stage % Setting.m_chapter_stage_num) {
				++num_of_chapter;
			}
			m_panel_chapters = new PanelChapter[num_of_chapter];
			// The pool is queried by the hash of the lowercased prefab path.
			int hash = ("Prefab/PanelChapter").ToLower().GetHashCode();
			for (int ii=0; ii<num_of_chapter; ++ii) {
				m_panel_chapters[ii] = GameSystem.Get().ObjectPool.GetGameObject(hash).GetComponent<PanelChapter>();
				m_panel_chapters[ii].transform.SetParent(m_drag_item_root.transform);
				m_panel_chapters[ii].transform.localScale = Vector3.one;
				Vector3 pos = new Vector3(0f, scroll_area.x - m_chapter_distance * ii, 0f);
				m_panel_chapters[ii].transform.localPosition = pos;
				// GetScrollArea's y is the bottom bound; any card below it means the list
				// overflows.
				if (scroll_area.y > pos.y) {
					m_scroll_locked = false;
				}
				m_panel_chapters[ii].Initialize(ii);
				m_panel_chapters[ii].gameObject.SetActive(true);
			}
			// Activating once runs Awake and OnEnable, which binds the drag callbacks, and the
			// panel is then left hidden.
			this.gameObject.SetActive(true);
			this.gameObject.SetActive(false);
		}
		private void Awake () {
			m_trigger_drag.m_point_down_action = OnPointerDown;
			m_trigger_drag.m_point_up_action = OnPointerUp;
			m_trigger_drag.m_click_action = OnClick;
			m_trigger_drag.m_drag_action = OnDrag;
			m_trigger_drag.m_drag_end_action = OnDragEnd;
		}
		void OnEnable () {
			PanelStar.Get().Active();
			PanelCoin.Get().Deactive();
			PanelCoin.Get().ActivedPanel = null;
			PanelInitialize.Get().ActiveBackgroundUI(true);
			GameSystem.Get().Sound.StopMusic();
			m_image_normal_on.gameObject.SetActive(Type.EGameMode.Normal == GameData.Get().m_selected_game_mode);
			m_image_timeattack_on.gameObject.SetActive(Type.EGameMode.TimeAttack == GameData.Get().m_selected_game_mode);
			m_image_normal_off.gameObject.SetActive(Type.EGameMode.Normal != GameData.Get().m_selected_game_mode);
			m_image_timeattack_off.gameObject.SetActive(Type.EGameMode.TimeAttack != GameData.Get().m_selected_game_mode);
			m_actived_normal.SetActive(Type.EGameMode.Normal == GameData.Get().m_selected_game_mode);
			m_actived_timeattack.SetActive(Type.EGameMode.TimeAttack == GameData.Get().m_selected_game_mode);
			if (GameData.Get().IsLockedTimeAttackMode()) {
				m_image_unable_timeattack.gameObject.SetActive(true);
				m_text_unlock_timeattack.text = string.Format("{0} / {1}", GameData.Get().NumOfStageRatings(Type.EGameMode.Normal), Setting.m_time_attack_unlock_star_num.Get());
			} else {
				m_image_unable_timeattack.gameObject.SetActive(false);
			}
		}
		private void Update () {
			if (m_scroll_locked) {
				return;
			}
			// Steps at the default target frame rate, with the accumulator capped at ten steps to
			// limit catch-up after a stall. Each step moves 15% of the remaining distance, all of
			// it below 0.5, and zeroes it below 0.001; for example, 100 moves 15 and leaves 85,
			// which then moves 12.75.
			float fixed_delta_time = 1f / Setting.m_target_framerate_default;
			m_added_time_delta += Time.deltaTime;
			if (m_added_time_delta > fixed_delta_time * 10f) {
				m_added_time_delta = fixed_delta_time * 10f;
			}
			while (m_added_time_delta >= fixed_delta_time) {
				m_added_time_delta -= fixed_delta_time;
				if (0.001f < m_scroll_dist || m_scroll_dist < -0.001f) {
					float scroll = m_scroll_dist * 0.15f;
					if (-0.5f < m_scroll_dist && m_scroll_dist < 0.5f) {
						scroll = m_scroll_dist;
					}
					OnScroll(scroll);
					m_scroll_dist -= scroll;
				} else {
					m_scroll_dist = 0f;
				}
			}
		}
		public void Refresh(int force_selected_chapter=-1) {
			if (m_scroll_locked) {
				return;
			}
			Vector2 scroll_area = GetScrollArea();
			// Chapter comes from the selected stage; for example, stage 23 at 10 per chapter gives
			// chapter 2.
			int selected_chapter = GameData.Get().SelectedStage().Get() / Setting.m_chapter_stage_num;
			if (-1 != force_selected_chapter) {
				selected_chapter = force_selected_chapter;
			}
			int num_of_chapter = m_panel_chapters.Length;
			// Places the selected chapter at the centre, so with centre 0 and chapter 2 the first
			// card sits at 1100. If the first card would then sit below the top it is pinned
			// there; otherwise, if the last card would rise above the bottom, the whole list
			// shifts down to meet it.
			float center_y = (scroll_area.x + scroll_area.y) * 0.5f;
			float positive_end = center_y + m_chapter_distance * (selected_chapter + 0);
			float negative_end = center_y + m_chapter_distance * (selected_chapter + 1 - num_of_chapter);
			if (scroll_area.x > positive_end) {
				positive_end = scroll_area.x;
			} else if (scroll_area.y < negative_end) {
				positive_end += scroll_area.y - negative_end;
			}
			for (int ii=0; ii<num_of_chapter; ++ii) {
				PanelChapter panel_chapter = m_panel_chapters[ii];
				panel_chapter.Refresh();
				Vector3 pos = panel_chapter.transform.localPosition;
				pos.y = positive_end - m_chapter_distance * ii;
				panel_chapter.transform.localPosition = pos;
			}
			m_center_id = selected_chapter;
		}
		private Vector2 GetScrollArea() {
			// Top (x) and bottom (y) bounds come from the marker transforms' world y scaled by
			// half the panel height, then offset by the drag area's anchored y so they match card
			// positions.
			float scale = ((RectTransform)transform).rect.height * 0.5f;
			Vector2 ret = Vector2.zero;
			ret.x = scale * m_scroll_area_top.position.y;
			ret.y = scale * m_scroll_area_bottom.position.y;
			float add_area = m_trigger_drag_tm.anchoredPosition.y;
			ret.x -= add_area;
			ret.y -= add_area;
			return ret;
		}
		public void OnClick_Normal() {
			if (PanelUILock.IsActived()) {
				return;
			}
			GameSystem.Get().Sound.UI.OnEvent("ui_click");
			GameData.Get().m_selected_game_mode = Type.EGameMode.Normal;
			PanelStar.Get().Refresh(false);
			m_image_normal_on.gameObject.SetActive(Type.EGameMode.Normal == GameData.Get().m_selected_game_mode);
			m_image_timeattack_on.gameObject.SetActive(Type.EGameMode.TimeAttack == GameData.Get().m_selected_game_mode);
			m_image_normal_off.gameObject.SetActive(Type.EGameMode.Normal != GameData.Get().m_selected_game_mode);
			m_image_timeattack_off.gameObject.SetActive(Type.EGameMode.TimeAttack != GameData.Get().m_selected_game_mode);
			m_actived_normal.SetActive(Type.EGameMode.Normal == GameData.Get().m_selected_game_mode);
			m_actived_timeattack.SetActive(Type.EGameMode.TimeAttack == GameData.Get().m_selected_game_mode);
			Refresh();
			m_ui_scroll_anim.SetAnim(m_ui_scroll_anim_name);
			m_ui_scroll_anim.Play();
		}
		public void OnClick_TimeAttack() {
			if (PanelUILock.IsActived()) {
				return;
			}
			GameSystem.Get().Sound.UI.OnEvent("ui_click");
			GameData.Get().m_selected_game_mode = Type.EGameMode.TimeAttack;
			PanelStar.Get().Refresh(false);
			m_image_normal_on.gameObject.SetActive(Type.EGameMode.Normal == GameData.Get().m_selected_game_mode);
			m_image_timeattack_on.gameObject.SetActive(Type.EGameMode.TimeAttack == GameData.Get().m_selected_game_mode);
			m_image_normal_off.gameObject.SetActive(Type.EGameMode.Normal != GameData.Get().m_selected_game_mode);
			m_image_timeattack_off.gameObject.SetActive(Type.EGameMode.TimeAttack != GameData.Get().m_selected_game_mode);
			m_actived_normal.SetActive(Type.EGameMode.Normal == GameData.Get().m_selected_game_mode);
			m_actived_timeattack.SetActive(Type.EGameMode.TimeAttack == GameData.Get().m_selected_game_mode);
			Refresh();
			m_ui_scroll_anim.SetAnim(m_ui_scroll_anim_name);
			m_ui_scroll_anim.Play();
		}
		public void OnClick_Back() {
			if (PanelUILock.IsActived()) {
				return;
			}
			GameSystem.Get().Sound.UI.OnEvent("ui_click");
			GameSystem.Get().ChangeUI(m_ui_anim, m_panel_title.m_ui_anim, delegate() {
			});
		}
		public void OnEscKey() {
			OnClick_Back();
		}
		/// <summary>
		/// Expects GUI coordinates. It rejects x outside the centered 400-wide card column, adjusts
		/// y by the drag area's offset, and returns the first card whose 500-high band contains the
		/// point.
		/// </summary>
		private PanelChapter GetPickChapter(Vector2 ui_pos) {
			int num_of_chapter = m_panel_chapters.Length;
			float half_w = m_chapter_width * 0.5f;
			float half_h = m_chapter_height * 0.5f;
			if (-half_w > ui_pos.x || ui_pos.x > half_w) {
				return null;
			}
			ui_pos.y -= m_trigger_drag_tm.anchoredPosition.y;
			for (int ii=0; ii<num_of_chapter; ++ii) {
				PanelChapter panel_chapter = m_panel_chapters[ii];
				Vector3 pos = panel_chapter.transform.localPosition;
				if (ui_pos.y < pos.y + half_h && ui_pos.y > pos.y - half_h) {
					return panel_chapter;
				}
			}
			return null;
		}
		private void OnPointerDown(Vector2 pos) {
			if (PanelUILock.IsActived()) {
				return;
			}
			UIAdjustTM_ScreenAspect.ToGUIPosition(ref pos);
			PanelChapter panel_chapter = GetPickChapter(pos);
			// Locked chapters receive no press feedback.
			if (null != panel_chapter && !panel_chapter.IsLock) {
				panel_chapter.Trigger.OnPointerDown(null);
			}
		}
		private void OnPointerUp(Vector2 pos) {
			if (PanelUILock.IsActived()) {
				return;
			}
			// Releases every card trigger still pressed, wherever the pointer is lifted.
			int num_of_chapter = m_panel_chapters.Length;
			for (int ii=0; ii<num_of_chapter; ++ii) {
				PanelChapter panel_chapter = m_panel_chapters[ii];
				if (panel_chapter.Trigger.IsPressing) {
					panel_chapter.Trigger.OnPointerUp(null);
				}
			}
		}
		private void OnClick(Vector2 pos) {
			if (PanelUILock.IsActived()) {
				return;
			}
			UIAdjustTM_ScreenAspect.ToGUIPosition(ref pos);
			PanelChapter panel_chapter = GetPickChapter(pos);
			if (null != panel_chapter) {
				bool locked = panel_chapter.IsLock;
				// Recorded for any picked chapter, locked or not, so OnDragEnd skips the matching
				// gesture.
				m_drag_event_id = m_trigger_drag.EventID;
				if (!locked) {
					GameSystem.Get().Sound.UI.OnEvent("ui_click");
					GameSystem.Get().ChangeUI(m_ui_anim, m_panel_level_select.m_ui_anim, delegate() {
						// Level select receives the chapter index only after the transition
						// completes.
						m_panel_level_select.Refresh(panel_chapter.ChapterID);
					});
				}
			}
		}
		private void OnDrag(UnityEngine.EventSystems.PointerEventData eventData) {
			if (m_scroll_locked) {
				return;
			}
			if (PanelUILock.IsActived()) {
				return;
			}
			// A direct drag cancels any remaining inertia.
			m_scroll_dist = 0f;
			float scroll = eventData.delta.y;
			// Normalizes the delta to a 1920-high reference and scales it further on screens
			// narrower than the target aspect; for example, a 960-high screen doubles the delta.
			scroll *= 1920f / Screen.height;
			float current_aspect = 1f * Screen.width / Screen.height;
			if (UIAdjustTM_ScreenAspect.m_target_aspect > current_aspect) {
				scroll *= UIAdjustTM_ScreenAspect.m_target_aspect / current_aspect;
			}
			OnScroll(scroll);
		}
		private void OnDragEnd(UnityEngine.EventSystems.PointerEventData eventData) {
			if (m_scroll_locked) {
				return;
			}
			if (PanelUILock.IsActived()) {
				return;
			}
			if (m_drag_event_id == m_trigger_drag.EventID) {
				return;
			}
			// Release velocity: delta per dpi, scaled to the native height, normalized by
			// fixedDeltaTime over the frame time, then multiplied by 550 times 5, giving 2750, and
			// clamped to 8250 either way.
			m_scroll_dist = eventData.delta.y / Screen.dpi;
			m_scroll_dist *= Setting.m_native_screen_height / Screen.height;
			if (0.001f < Time.unscaledDeltaTime && 0.001f < Time.fixedDeltaTime) {
				m_scroll_dist *= Time.fixedDeltaTime / Time.unscaledDeltaTime;
			}
			m_scroll_dist *= m_chapter_distance * m_scroll_sensitivity;
			float max_threshold = m_chapter_distance * 15;
			if (0f < m_scroll_dist) {
				m_scroll_dist = Mathf.Min(m_scroll_dist, max_threshold);
			} else {
				m_scroll_dist = Mathf.Max(m_scroll_dist, -max_threshold);
			}
		}
		private void OnScroll(float scroll) {
			if (m_scroll_locked) {
				return;
			}
			Vector2 scroll_area = GetScrollArea();
			int num_of_chapter = m_panel_chapters.Length;
			float center_y = (scroll_area.x + scroll_area.y) * 0.5f;
			float positive_end = m_panel_chapters[0].transform.localPosition.y;
			float negative_end = m_panel_chapters[num_of_chapter-1].transform.localPosition.y;
			// Shortens the step so the first card stops at the top or the last card stops at the
			// bottom.
			if (scroll_area.x > positive_end + scroll) {
				scroll = scroll_area.x - positive_end;
			} else if (scroll_area.y < negative_end + scroll) {
				scroll = scroll_area.y - negative_end;
			}
			for (int ii=0; ii<num_of_chapter; ++ii) {
				Component chapter_tm = m_panel_chapters[ii];
				Vector3 pos = chapter_tm.transform.localPosition;
				pos.y += scroll;
				chapter_tm.transform.localPosition = pos;
				// Tracks whichever card lies within 75 units of the centre.
				if (pos.y < center_y + 75f &&
					pos.y > center_y - 75f &&
					m_center_id != ii) {
					m_center_id = ii;
				}
			}
		} 
	}
}
