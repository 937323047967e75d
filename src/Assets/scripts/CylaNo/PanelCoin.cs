/*
 * Shows the player's coin total in a single header panel, animates coin gains and routes the coin
 * shop button. Refresh(true) writes the saved total at once, while Refresh(false) lets FixedUpdate
 * step the shown value toward the saved total at the rate PlayAnim last computed. SetCoin updates
 * the text and shifts m_image_tm left by the measured text width. PlayAnim sends out a batch of
 * flying coin objects from a source object, and OnClick_CoinShop switches from the panel recorded
 * in ActivedPanel to the shop's coin tab.
 */
using UnityEngine;

namespace CylaNo
{
    public class PanelCoin : MonoBehaviour
    {
        /// <summary>
        /// Set by the constructor, so Get returns the most recently constructed instance, or null
        /// before any exists.
        /// </summary>
        static PanelCoin ms_instance = null;
        public static PanelCoin Get()
        {
            return PanelCoin.ms_instance;
        }

        public UIAnimationPlayer m_ui_anim;
        public PanelShop m_panel_shop;
        public PanelCardGashapon m_panel_cardgasha;

        public RectTransform m_image_tm;
        public UnityEngine.UI.Text m_text_coin;
        /// <summary>
        /// The gap added to the measured text width when placing m_image_tm.
        /// </summary>
        public int m_offset = 150;
        GUIStyle m_gui_style = new GUIStyle();
        GUIContent m_gui_content = new GUIContent();
        /// <summary>
        /// Holds the shown value; starting at -1 makes the first SetCoin differ from any
        /// non-negative total.
        /// </summary>
        CryptInt m_old_coin = new CryptInt(-1);

        public UIMove[] m_coin_moves;
        bool m_anim_coin_actived = false;
        /// <summary>
        /// Coins to add per fixed step; the fractional part carries over in m_anim_coin_added.
        /// </summary>
        float m_anim_coin_per_fixed_delta = 0;
        float m_anim_coin_added = 0;

        string[] m_sfx_coin_name = new string[] { "ui_coin_get_0", "ui_coin_get_1" }; // 効果音変更
        int m_sfx_coin_name_index = 0; // 効果音インデックス

        GameObject m_actived_panel; // 最後に出したパネル
        public GameObject ActivedPanel { set { this.m_actived_panel = value; } }

        // コンストラクタ
        public PanelCoin()
        {
            PanelCoin.ms_instance = this;
        }

        // 表示
        public void Active()
        {
            this.gameObject.SetActive(true);
            this.m_ui_anim.OnEnter();
        }

        // 非表示
        public void Deactive()
        {
            if (false == this.gameObject.activeSelf) return;
            this.m_ui_anim.OnLeave(() => {
                this.gameObject.SetActive(false);
            });
        }

        // 開始
        private void OnEnable()
        {
            // Skips the refresh when GameSystem is not yet available.
            if (null == GameSystem.Get()) return;
            this.Refresh(true);
        }

        // 更新
        private void FixedUpdate()
        {
            if (false == this.m_anim_coin_actived) return;

            // The animation ends once the shown value equals the saved total.
            if (this.m_old_coin.Get() == GameData.Get().m_coin.Get()) {
                this.m_anim_coin_actived = false;
                this.m_anim_coin_added = 0;
                return;
            }

            // Example: at 2.5 per step, the first step shows +2 and keeps 0.5, and the second step
            // shows +3. Min stops at the saved total, and if the saved total is lower than the
            // shown one it jumps straight to it.
            this.m_anim_coin_added += this.m_anim_coin_per_fixed_delta;
            this.SetCoin(Mathf.Min(GameData.Get().m_coin.Get(), this.m_old_coin.Get() + (int)this.m_anim_coin_added), false);
            this.m_anim_coin_added -= (int)this.m_anim_coin_added;
        }

        // 再設定
        public void Refresh(bool force)
        {
            // A forced refresh also hides any flying coins still moving.
            if (force) {
                this.m_anim_coin_actived = false;
                this.m_anim_coin_added = 0;
                this.StopAnim();
                this.SetCoin(GameData.Get().m_coin.Get(), true); // 即座に反映
            }
            else {
                // Only arms FixedUpdate, which uses the rate from the last PlayAnim.
                this.m_anim_coin_actived = true;
                this.m_anim_coin_added = 0;
            }
        }

        // コインを設定
        public void SetCoin(int coin, bool force) {
            // Without force, an unchanged value skips the text update and the layout pass.
            if (false == force && this.m_old_coin.Get() == coin) return;

            this.m_old_coin.Set(coin);
            this.m_text_coin.text = this.m_old_coin.Get().ToString();

            // 設定したとき

            this.m_gui_content.text = this.m_text_coin.text;
            this.m_gui_style.font = this.m_text_coin.font;
            this.m_gui_style.fontSize = this.m_text_coin.fontSize;
            this.m_gui_style.fontStyle = this.m_text_coin.fontStyle;

            Vector2 tmp_pos = this.m_image_tm.anchoredPosition;
            // The text width is measured with GUIStyle.CalcSize using the Text's font settings.
            // Example: a width of 80 with m_offset 150 places the image at x = -230.
            tmp_pos.x = -(this.m_gui_style.CalcSize(this.m_gui_content).x + this.m_offset);
            this.m_image_tm.anchoredPosition = tmp_pos;
        }

        // アニメーションが終了しきったとき
        public void OnAnimEnd()
        {
            GameSystem.Get().Sound.UI.OnEvent(this.m_sfx_coin_name[this.m_sfx_coin_name_index]);
            // Alternates between the two coin sounds on each call.
            this.m_sfx_coin_name_index = (this.m_sfx_coin_name_index + 1) % this.m_sfx_coin_name.Length;
        }

        // アニメーションをとめる
        void StopAnim()
        {
            for (int i = 0; i < this.m_coin_moves.Length; i++) {
                if (this.m_coin_moves[i].gameObject.activeSelf) this.m_coin_moves[i].gameObject.SetActive(false);
            }
        }

        // アニメーション
        public void PlayAnim(GameObject from, int add_coin, int force_split = 0)
        {
            // 止める
            this.StopAnim();

            // A force_split above 0 overrides the default count. Otherwise one coin is used per
            // 10, rounded up: 25 gives 3, and 0 gives 0, which the clamp raises to 1. The count
            // never exceeds m_coin_moves.Length.
            int tmp_split = force_split;
            if (0 >= tmp_split) tmp_split = (add_coin + 9) / 10;
            tmp_split = Mathf.Clamp(tmp_split, 1, this.m_coin_moves.Length);

            // イージング追加
            const float m_start_time = 0.2f;
            const float m_add_time = 0.075f;

            const float m_offset_x_ratio = 0.09259259f;
            const float m_offset_y_ratio = 0.088541664f;

            float tmp_start_time = m_start_time;
            Vector3 tmp_from_pos = from.transform.position;
            for (int i = 0; i < tmp_split; i++) {
                Vector3 tmp_offset = Vector3.zero;
                // Each coin gets a random offset within ± the ratios on x and y.
                tmp_offset.x = Random.Range(-m_offset_x_ratio, m_offset_x_ratio);
                tmp_offset.y = Random.Range(-m_offset_y_ratio, m_offset_y_ratio);
                this.m_coin_moves[i].MoveFromUI(tmp_from_pos, tmp_offset, tmp_start_time);
                // Start times are staggered at 0.2, 0.275, 0.35 and so on.
                tmp_start_time += m_add_time;
            }

            // Spreads add_coin over tmp_split × 0.075 seconds. Example: 30 coins in 3 splits gives
            // about 133 per second, which is about 2.67 per step at a 0.02 s fixed step.
            this.m_anim_coin_per_fixed_delta = (float)add_coin / (tmp_split * m_add_time) * Time.fixedDeltaTime;
        }

        // コインショップクリック
        public void OnClick_CoinShop()
        {
            if (PanelUILock.IsActived()) return;
            
            GameSystem.Get().Sound.UI.OnEvent("ui_click");

            // Without a recorded panel, only the click sound plays.
            if (null == this.m_actived_panel) return;

            // The coin tab is selected before any transition, even when the shop is already open.
            this.m_panel_shop.ActiveCoinTab(); // コイン購入を開く

            if (this.m_panel_shop.gameObject == this.m_actived_panel) return; // 既に開いている

            // Coming from the card gashapon leaves the shop's From unchanged. Any other panel
            // becomes the shop's From in ChangeUI's callback.
            if (this.m_panel_cardgasha.gameObject == this.m_actived_panel) {
                GameSystem.Get().ChangeUI(
                    this.m_panel_cardgasha.m_ui_anim,
                    this.m_panel_shop.m_ui_anim,
                    () => {
                    }
                );
            }
            else {
                GameSystem.Get().ChangeUI(
                    this.m_actived_panel.GetComponent<UIAnimationPlayer>(),
                    this.m_panel_shop.m_ui_anim,
                    () => {
                        this.m_panel_shop.From = this.m_actived_panel;
                    }
                );
            }
        }
    }
}
