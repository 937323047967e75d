/*
 * Shows the player's star rating total in a text label and moves the star icon left by the label's
 * measured text width, so the icon stays beside the number at any digit count. PanelTitle and
 * other panels reach it through the static Get. Active and Deactive play the UIAnimationPlayer
 * enter and leave animations, and Refresh also runs on each enable once GameSystem exists.
 */
using UnityEngine;

namespace CylaNo
{
    public class PanelStar : MonoBehaviour
    {
        /// <summary>
        /// Set by the constructor, so Get returns the most recently constructed PanelStar, or null
        /// before one exists.
        /// </summary>
        static PanelStar ms_instance = null;
        public static PanelStar Get()
        {
            return PanelStar.ms_instance;
        }

        public UIAnimationPlayer m_ui_anim;

        public RectTransform m_image_tm;
        public UnityEngine.UI.Text m_text_star;
        /// <summary>
        /// Added to the measured text width before the sum is negated, so a larger value pushes the
        /// icon further left.
        /// </summary>
        public int m_offset = 150;
        GUIStyle m_gui_style = new GUIStyle();
        GUIContent m_gui_content = new GUIContent();
        /// <summary>
        /// Starting at -1 makes the first Refresh(false) update the label for any count other than
        /// -1.
        /// </summary>
        int m_old_star = -1;

        // 생성자
        public PanelStar()
        {
            PanelStar.ms_instance = this;
        }

        // 표시
        public void Active()
        {
            this.gameObject.SetActive(true);
            this.m_ui_anim.OnEnter();
        }

        // 숨김
        public void Deactive()
        {
            // A panel that is already hidden returns here, so the leave animation never plays on
            // an inactive object.
            if (false == this.gameObject.activeSelf) return;
            // The object is switched off only in the completion callback, after the leave
            // animation has finished.
            this.m_ui_anim.OnLeave(() => {
                this.gameObject.SetActive(false);
            });
        }

        // 시작
        private void OnEnable()
        {
            // Skipped while GameSystem.Get() is null, so an enable before GameSystem exists leaves
            // the label as it was.
            if (null == GameSystem.Get()) return;
            this.Refresh(true);
        }

        // 선택된 모드에서 얻은 별 수로 다시 설정
        public void Refresh(bool force)
        {
            int star = GameData.Get().NumOfStageRatings();
            // Without force, an unchanged count returns before any text or layout work is done.
            if (false == force && this.m_old_star == star) return;

            this.m_old_star = star;
            this.m_text_star.text = star.ToString();

            // 숫자 폭에 맞춰 별 아이콘을 옮긴다

            this.m_gui_content.text = this.m_text_star.text;
            // Copying the label's font, size and style makes CalcSize measure the digits as the
            // Text draws them.
            this.m_gui_style.font = this.m_text_star.font;
            this.m_gui_style.fontSize = this.m_text_star.fontSize;
            this.m_gui_style.fontStyle = this.m_text_star.fontStyle;

            Vector2 tmp_pos = this.m_image_tm.anchoredPosition;
            // A measured width of 60 with m_offset 150 puts the icon at x = -210. Only x changes,
            // and y keeps its anchored value.
            tmp_pos.x = -(this.m_gui_style.CalcSize(this.m_gui_content).x + this.m_offset);
            this.m_image_tm.anchoredPosition = tmp_pos;
        }
    }
}
