/*
 * Shows the daily reward popup, hiding m_hide_object and playing a sound while it is enabled and
 * restoring the object when it is disabled. A click or the Enter key locks the UI and plays the
 * leave animations, then switches from the title panel to the card gashapon. That switch records
 * the current time as the reward day, saves, and points the gashapon and shop panels back at the
 * title.
 */
namespace CylaNo
{ 
    using UnityEngine;

    public class PanelDailyReward : MonoBehaviour
    {
        public UIAnimationPlayer m_ui_anim;
        public UIAnimationColor m_ui_color_anim;
        public GameObject m_hide_object;

        // タイトルパネル
        public PanelTitle m_panel_title;

        // ショップパネル
        public PanelShop m_panel_shop;
        public PanelCardGashapon m_panel_cardgasha;

        // 初期化
        void Awake()
        {

        }

        // 破棄
        void OnDestroy()
        {
        }

        // 開始
        void OnEnable()
        {
            // The hidden object is optional; both toggles check for null.
            if (null != this.m_hide_object) this.m_hide_object.SetActive(false);
            GameSystem.Get().Sound.UI.OnEvent("ui_daily_reward");
        }

        // 無効
        void OnDisable()
        {
            if (null != this.m_hide_object) this.m_hide_object.SetActive(true);
        }

        // 更新
        void Update()
        {
        }

        // 報酬クリック
        public void OnClick_Reward()
        {
            if (PanelUILock.IsActived()) return;
            GameSystem.Get().Sound.UI.OnEvent("ui_click");

            // The lock holds until the leave animation finishes, so a second click cannot start
            // another transition.
            PanelUILock.SetActive(true);
            this.m_ui_anim.OnLeave(() => {
                PanelUILock.SetActive(false);
                this.gameObject.SetActive(false);

                GameSystem.Get().ChangeUI(
                    this.m_panel_title.m_ui_anim,
                    this.m_panel_cardgasha.m_ui_anim,
                    () => {
                        // The current local time is stored in DateTime.ToBinary form and saved
                        // before the gashapon panel opens.
                        GameData.Get().m_daily_reward_get_day = System.DateTime.Now.ToBinary();
                        GameData.Get().SaveToFile();
                        this.m_panel_cardgasha.From(this.m_panel_title.gameObject, true);
                        this.m_panel_shop.From = this.m_panel_title.gameObject;
                    }
                );
            });

            // The color fade runs alongside the leave animation.
            this.m_ui_color_anim.OnLeave();
        }

        // エンターキー
        public void OnEnterKey()
        {
            this.OnClick_Reward();
        }
    }
}
