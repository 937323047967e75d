/*
 * Runs the title screen. Each enable hides the star counter, shows the coin counter and
 * force-refreshes it with this panel as its active panel, and switches the music. On a new
 * calendar day it also queues the daily reward popup. The button and key handlers share
 * PanelUILock: each handler returns while the lock is on, and each popup sets the lock before its
 * enter animation and clears it in the completion callback, so input during a transition is
 * dropped.
 */
using UnityEngine;

namespace CylaNo
{
    public class PanelTitle : MonoBehaviour
    {
        public UIAnimationPlayer m_ui_anim;

        public PanelGameMode m_panel_game_mode;
        public PanelOption m_panel_option;
        public PanelShop m_panel_shop;
        public PanelDailyReward m_panel_daily_reward;

        // 시작
        void OnEnable()
        {
            PanelStar.Get().Deactive();
            PanelCoin.Get().Active();
            PanelCoin.Get().Refresh(true);
            PanelCoin.Get().ActivedPanel = this.gameObject;
            PanelInitialize.Get().ActiveBackgroundUI(true);

            GameSystem.Get().Sound.StopMusic();
            UIMusicSelector.Play(this.gameObject);

            // 하루에 한 번, 타이틀이 나온 뒤 일일 보상
            if (System.DateTime.FromBinary(GameData.Get().m_daily_reward_get_day).Date < System.DateTime.Now.Date) {
                // Because whole dates are compared rather than elapsed time, a reward taken at
                // 23:50 can be claimed again at 00:10 the next day.
                this.m_ui_anim.ExtraDoneAction(this.ShowDailyReward);
            }
        }

        // 일일 보상 팝업
        void ShowDailyReward()
        {
            // From here until the popup's enter animation completes, clicks and keys on the title
            // are ignored.
            PanelUILock.SetActive(true);
            this.m_panel_daily_reward.gameObject.SetActive(true);
            this.m_panel_daily_reward.m_ui_anim.OnEnter(() => {
                PanelUILock.SetActive(false);
            });
        }

        // 시작 클릭 (모드 선택 팝업)
        public void OnClick_Start()
        {
            // Returns while a popup or transition holds the lock, so a quick second click cannot
            // open the mode popup twice.
            if (PanelUILock.IsActived()) return;
            GameSystem.Get().Sound.UI.OnEvent("ui_click");

            PanelUILock.SetActive(true);
            this.m_panel_game_mode.gameObject.SetActive(true);
            this.m_panel_game_mode.m_ui_anim.OnEnter(() => {
                PanelUILock.SetActive(false);
            });
        }

        // 옵션 클릭
        public void OnClick_Option()
        {
            if (PanelUILock.IsActived()) return;
            GameSystem.Get().Sound.UI.OnEvent("ui_click");

            // ChangeUI receives the leaving and the entering animation players. The callback here
            // is empty, unlike the shop's.
            GameSystem.Get().ChangeUI(this.m_ui_anim, this.m_panel_option.m_ui_anim, () => {
            });
        }

        // 상점 클릭
        public void OnClick_Shop()
        {
            if (PanelUILock.IsActived()) return;
            GameSystem.Get().Sound.UI.OnEvent("ui_click");

            GameSystem.Get().ChangeUI(this.m_ui_anim, this.m_panel_shop.m_ui_anim, () => {
                this.m_panel_shop.From = this.gameObject;
            });
        }

        // 종료 키
        public void OnEscKey()
        {
            // Reached through UIKeyInput's SendMessage when this panel is the front one. A held
            // lock keeps Escape from quitting during a transition.
            if (PanelUILock.IsActived()) return;
            GameSystem.Get().Quit();
        }

        // 엔터 키
        public void OnEnterKey()
        {
            // Enter goes through OnClick_Start, so it plays the click sound and respects the same
            // lock.
            this.OnClick_Start();
        }
    }
}
