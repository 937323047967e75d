/*
 * Drives the loading screen, which shows a warning panel first and then swaps it for a panel with
 * progress bars. The warning stays until loading passes 50%, or passes 20% after three seconds of
 * unscaled time. The load count at the moment of the swap becomes a new zero, so the bars measure
 * only the remaining work.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CylaNo{
	public class PanelLoading : MonoBehaviour {
        public GameObject m_panel_ci = null;
        public GameObject m_panel_warnning = null;
    	public Image m_image_progress_l = null;
    	public Image m_image_progress_c = null;
    	public Slider m_slider = null;

        /// <summary>
        /// Load count recorded when the warning gave way; later progress is measured from here.
        /// </summary>
        private int m_start_loading_num = 0;

        float m_warnning_left_time = 3.0f;
        float m_warnning_show_progress = 0.2f;
        float m_ci_show_progress = 0.5f;

		void Awake()
        {
            m_image_progress_l.fillAmount = 0.0f;
            m_image_progress_c.fillAmount = 0.0f;
            m_slider.value = 0.0f;
            m_slider.gameObject.SetActive(false);
            m_panel_ci.gameObject.SetActive(false);
            m_panel_warnning.gameObject.SetActive(true);
        }

        private void Update()
        {
            // Unscaled time keeps the warning countdown running even if the time scale is zero
            // during loading.
            m_warnning_left_time -= Time.unscaledDeltaTime;
        }

        public void OnProgress(int progress_loading, int total_loading)
        {
            if(m_panel_warnning.gameObject.activeSelf == true)
            {
                bool is_show = false;
                // For example, 55 of 100 loaded is 0.55, which exceeds 0.5 and swaps panels at
                // once regardless of the timer.
                if(m_ci_show_progress < (float)progress_loading / (float)total_loading)
                {
                    is_show = true;
                }
                if(m_warnning_show_progress < (float)progress_loading / (float)total_loading && m_warnning_left_time < 0.0f)
                {
                    is_show = true;
                }
                if(true == is_show)
                {
                    m_start_loading_num = progress_loading;
                    m_panel_ci.gameObject.SetActive(true);
                    m_panel_warnning.gameObject.SetActive(false);
                }
                else
                {
                    // While the warning stays up, the bars are not touched at all.
                    return;
                }
            }

            // Rebasing means the call that performs the swap sees zero progress and resets the
            // bars. With a total of 100 and a swap at 30, a later progress of 65 becomes 35 of 70,
            // so the bars show 0.5.
            progress_loading -= m_start_loading_num;
            total_loading -= m_start_loading_num;

            if (progress_loading == 0)
            {
                m_image_progress_l.fillAmount = 0.0f;
                m_image_progress_c.fillAmount = 0.0f;
                m_slider.value = 0.0f;
                m_slider.gameObject.SetActive(false);
            }
            else
            {
                float progress = (float)progress_loading / (float)total_loading;
                // The left image is fully filled as soon as any progress exists, while the centre
                // image and the slider follow the fraction.
                m_image_progress_l.fillAmount = 1.0f;
                m_image_progress_c.fillAmount = progress;
                m_slider.value = progress;
                m_slider.gameObject.SetActive(true);
            }
        }
	}
}
