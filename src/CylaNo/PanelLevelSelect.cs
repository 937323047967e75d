/*
 * Shows one chapter's stages in a fixed row of slots and moves the player back to chapter
 * selection or into a chosen stage. Initialize must run first, because it fills m_panel_levels
 * from the object pool and Refresh later reads that array. Refresh then shows, hides and labels
 * each slot for the chapter stored in m_chapter_id. Both click handlers ignore input while
 * PanelUILock is active, and they switch screens through GameSystem.ChangeUI.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CylaNo{
	public class PanelLevelSelect : MonoBehaviour {
		[SerializeField] public UIAnimationPlayer m_ui_anim;
		[SerializeField] public PanelChapterSelect m_panel_chapter_select;
		[SerializeField] public PanelGamePlay m_panel_gameplay;

		[SerializeField] public Text m_text_stage;
		[SerializeField] public Text m_text_star;

		[SerializeField] public GameObject[] m_slots;
        private PanelLevel[] m_panel_levels;
        /// <summary>
        /// Stays -1 until Refresh runs; OnClick_Back hands it to chapter select so that screen
        /// reopens on the same chapter.
        /// </summary>
        private int m_chapter_id = -1;

        public void Initialize()
        {
            m_panel_levels = new PanelLevel[Setting.m_chapter_stage_num];
            // The pool is looked up by the hash of the lower-cased prefab path, computed once and
            // reused for every slot.
            int hash = "Prefab/PanelLevel".ToLower().GetHashCode();
            for(int i = 0; i < Setting.m_chapter_stage_num; i++)
            {
                m_panel_levels[i] = GameSystem.Get().ObjectPool.GetGameObject(hash).GetComponent<PanelLevel>();
                // Each level panel is parented into its matching slot and reset to unit scale and
                // zero local offset, so m_slots must hold at least m_chapter_stage_num entries.
                m_panel_levels[i].transform.SetParent(m_slots[i].transform);
                m_panel_levels[i].transform.localScale = Vector3.one;
                m_panel_levels[i].transform.localPosition = Vector3.zero;
                m_panel_levels[i].m_click_action = OnClick_Stage;
                m_panel_levels[i].gameObject.SetActive(true);
            }
            // Turning the object on and then off runs OnEnable once and leaves the panel hidden
            // until a screen change shows it.
            gameObject.SetActive(true);
            gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            PanelStar.Get().Active();
            PanelCoin.Get().Deactive();
            PanelCoin.Get().ActivedPanel = null;
            PanelInitialize.Get().ActiveBackgroundUI(true);
            GameSystem.Get().Sound.StopMusic();
        }

        public void Refresh(int chapter)
        {
            m_chapter_id = chapter;
            int start_id = (m_chapter_id * Setting.m_chapter_stage_num);
            // The range spans at most ten stages and is clipped to the last stage. For example,
            // with 10 stages per chapter and 25 stages in all, chapter 2 gives start 20 and end
            // min(29, 24) = 24, so slots 0–4 are shown and slots 5–9 are hidden.
            int end_id = Mathf.Min(start_id + 9, GameSystem.Get().Stage.NumOfStage - 1);
            int num_of_stars = GameData.Get().NumOfStageRatings(start_id, end_id);
            int stage_id = start_id;
            for(int i = 0; i < Setting.m_chapter_stage_num; i++)
            {
                if(stage_id <= end_id)
                {
                    m_panel_levels[i].gameObject.SetActive(true);
                    m_panel_levels[i].Refresh(stage_id);
                }
                else
                {
                    m_panel_levels[i].gameObject.SetActive(false);
                }
                stage_id++;
            }

		    // Ids are zero-based, so the label adds one; the example above reads "21 - 25" with a
		    // star total of 15.
		    m_text_stage.text = string.Format("{0} - {1}", start_id + 1, end_id + 1);
		    m_text_star.text = string.Format("{0} / {1}", num_of_stars, (end_id - start_id + 1) * 3);
        }

        public void OnClick_Back()
        {
            if(PanelUILock.IsActived())
            {
                return;
            }
            GameSystem.Get().Sound.UI.OnEvent("ui_click");
            GameSystem.Get().ChangeUI(m_ui_anim, m_panel_chapter_select.m_ui_anim, ()=>{ m_panel_chapter_select.Refresh(m_chapter_id); });
        }

        public void OnClick_Stage(int stage)
        {
            if(PanelUILock.IsActived())
            {
                return;
            }
            GameSystem.Get().Sound.UI.OnEvent("ui_gamestart");
            // The stage is stored before IngameStart so that it is in place when play begins; the
            // callback runs once ChangeUI has swapped the screens.
            GameSystem.Get().ChangeUI(m_ui_anim, m_panel_gameplay.gameObject, ()=>{ 
                PanelInitialize.Get().ActiveBackgroundUI(false);
                GameData.Get().SelectedStage().Set(stage);
                GameSystem.Get().IngameStart();
                if(true == Setting.m_use_music)
                {
                    GameSystem.Get().Sound.PlayMusic("gameplay", true, true, 1.0f);
                }
            });
        }
          
        public void OnEscKey()
        {
            OnClick_Back();
        }
	}
}
