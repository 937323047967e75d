/*
 * Shows one chapter card: its stage range, earned stars out of the maximum, the stars needed to
 * unlock, and locked or unlocked art. Refresh does nothing until Initialize stores a chapter
 * index, and it runs again on every enable. PanelChapterSelect reads IsLock and Trigger to route
 * taps.
 */
namespace CylaNo {
	using UnityEngine;
	using UnityEngine.UI;
	
	public class PanelChapter : MonoBehaviour {
		private int m_chapter_id = -1;
		public int ChapterID { get { return m_chapter_id; } }
		private UITrigger m_trigger = null;
		public UITrigger Trigger { get { return m_trigger; } }
		public Text m_text_stage = null;
		public Text m_text_star = null;
		public Text m_text_unlock_star = null;
		public Text m_text_unlock_stage = null;
		public Image m_image_locked = null;
		public Image m_image_unlocked = null;
		private bool m_lock = false;
		public bool IsLock { get { return m_lock; } }
		public void Initialize(int chapter_id) {
			m_chapter_id = chapter_id;
			Refresh();
		}
		private void Awake() {
			m_trigger = GetComponent<UITrigger>();
			m_text_unlock_stage.gameObject.SetActive(false);
		}
		void OnEnable () {
			Refresh();
		}
		public void Refresh() {
			if (0 > m_chapter_id) {
				return;
			}
			// Range covers up to ten stages from start_id, clamped to the last stage; start_id 20
			// gives stages 20 to 29, shown as "21 - 30", with a maximum of 30 stars.
			int start_id = m_chapter_id * Setting.m_chapter_stage_num;
			int end_id = Mathf.Min(start_id + 9, GameSystem.Get().Stage.NumOfStage - 1);
			// Requirement grows linearly with the index, so chapter 0 needs none.
			int unlock_star = m_chapter_id * Setting.m_chapter_unlock_star_num.Get();
			GameData.Get().NumOfStageRatings();
			int num_of_earned_star = GameData.Get().NumOfStageRatings(start_id, end_id);
			m_text_stage.text = string.Format("{0} - {1}", start_id+1, end_id+1);
			m_text_star.text = string.Format("{0} / {1}", num_of_earned_star, (end_id-start_id+1)*3);
			m_text_unlock_star.text = unlock_star.ToString();
			m_text_unlock_stage.text = m_text_stage.text;
			// Locked if the first stage is past the unlocked stage, or if the total stars across
			// all stages are below the requirement.
			m_lock = start_id > GameData.Get().UnlockedStage().Get() || unlock_star > GameData.Get().NumOfStageRatings();
			m_image_locked.gameObject.SetActive(m_lock);
			m_image_unlocked.gameObject.SetActive(!m_lock);
		}
	}
}
