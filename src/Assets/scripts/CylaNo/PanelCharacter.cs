/*
 * Drives one character panel in a selection list. Refresh derives the panel's state and lock flag
 * from GameData and Setting, covering in use, selectable, package purchase, stage requirement,
 * coin purchase or card progress. It then switches on the matching child objects. The global
 * "OnCoinChanged" and "PlayerChanged" events re-run Refresh while the object is active, and
 * OnClick acts on the stored state by selecting the character, offering a coin purchase or opening
 * the special pack offer. The card-gain animation is requested in two steps: PlayOpenAnim records
 * the request and returns an estimated duration, and OnEnable later starts the coroutine that
 * counts the shown card number up to the saved one.
 */
namespace CylaNo
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;

    public class PanelCharacter : MonoBehaviour
    {
        /// <summary>
        /// These three delays feed both the duration estimate in PlayOpenAnim and the playback in
        /// _PlayOpenAnim, so changing one changes both the returned time and the real timing.
        /// </summary>
        const float m_before_delay = 0.2f; // 次に何もしない待機時間（秒）
        const float m_after_delay = 0.1f; // 次に何もしない待機時間（秒）
        const float m_character_unlock_delay = 0.5f; // 次に何もしない待機時間（秒）

        /// <summary>
        /// Static, so all panels share it: successive card sounds alternate 0, 1, 0, 1 even when
        /// different panels play them.
        /// </summary>
        static int m_card_get_sound_index = 0; // カードの効果音インデックス
        static string[] m_card_get_sounds = new string[] { "ui_card_get_0", "ui_card_get_1"}; // カードの効果音

        /// <summary>
        /// Set from GetComponent in Awake, so it is null when the object has no UITrigger.
        /// </summary>
        UITrigger m_trigger; // Trigger
        public UITrigger Trigger { get { return this.m_trigger; } }

        public Image m_able_click; // 購入選択時ボタン
        public Image m_unable_click; // 購入非選択時ボタン

        public GameObject m_state_using; // 使用相当
        public GameObject m_state_use; // 使用相当
        public GameObject m_state_package; // パッケージ必要
        public GameObject m_state_stage; // 特定ステージ到達必要
        public GameObject m_state_buy; // 購入必要
        public GameObject m_state_progress; // 必要カード枚数溜まってない
        public GameObject m_new_notice; // New！
        public GameObject m_using_notice; // Using!
        public GameObject m_lock_notice; // 未取得通知

        public Image m_image_icon; // アイコン
        public Text m_text_package_button; // パッケージのボタンテキスト
        public Text m_text_stage; // パッケージ必要ステージ
        public Text m_text_unlock_coin; // アンロックコイン数
        public Image m_image_progress_l; // 白くなる部分
        public Image m_image_progress_c; // カード枚数部分の画像
        public Slider m_slider; // カード枚数部分のスライダー
        public Text m_text_fill; // カード枚数（3/4みたいなやつ

        /// <summary>
        /// Unknown means the panel shows no character: Refresh sets the Unknown state, locks it and
        /// hides the icon.
        /// </summary>
        Type.EActor m_actor_type = Type.EActor.Unknown; // キャラID
        public Type.EActor Actor { get { return this.m_actor_type; } set { this.m_actor_type = value; } }

        /// <summary>
        /// Not serialized, so other code must assign it. While it is null, the package character
        /// only unlocks once the pack is already owned, and a Package click does nothing.
        /// </summary>
        [System.NonSerialized]
        public PanelShop_IAP m_panel_shop_iap;

        /// <summary>
        /// Recomputed by every Refresh; it also drives the m_unable_click overlay.
        /// </summary>
        bool m_lock = true; // ロックされているか（押しても反応しない
        public bool IsLock { get { return this.m_lock; } }

        enum EState
        {
            Unknown, // 不明
            Using, // 使用中
            Use, // 使用する
            Package, // パッケージ購入必要
            Stage, // ステージ到達必要
            Buy, // 購入必要
            Progress, // カード数足りない
        }
        /// <summary>
        /// Stays Package until the first Refresh. OnCoinChanged, OnPlayerChanged, PlayOpenAnim and
        /// OnClick all branch on this stored value.
        /// </summary>
        EState m_state = EState.Package;

        /// <summary>
        /// Can lag behind the saved card count while a count-up is pending. Refresh with no
        /// argument resets it to the saved count, and _PlayOpenAnim raises it one card at a time.
        /// </summary>
        int m_visible_card_num; // カード数表示用
        /// <summary>
        /// Set by PlayOpenAnim and consumed and cleared by OnEnable.
        /// </summary>
        bool m_card_anim_reserved; // 開くアニメーション問い合わせ（ちらつき防止）
        float m_card_anim_wait_time; // 開くアニメーション待機時間

        // 初期化
        void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so the handlers stay registered while
            // the object is inactive; each handler checks activeSelf itself.
            GameSystem.AddGameEvent("OnCoinChanged", this.OnCoinChanged);
            GameSystem.AddGameEvent("PlayerChanged", this.OnPlayerChanged);

            this.m_trigger = this.GetComponent<UITrigger>();
        }

        // 破棄
        void OnDestroy()
        {
            GameSystem.RemoveGameEvent("OnCoinChanged", this.OnCoinChanged);
            GameSystem.RemoveGameEvent("PlayerChanged", this.OnPlayerChanged);
        }

        // 開始
        void OnEnable()
        {
            // Unity cannot run a coroutine on an inactive object, so a request made through
            // PlayOpenAnim waits here until the panel is shown.
            if (this.m_card_anim_reserved)
            {
                this.m_new_notice.gameObject.SetActive(false);
                StartCoroutine(this._PlayOpenAnim(this.m_card_anim_wait_time));
            }
            // Cleared every time, so a request plays at most once.
            this.m_card_anim_reserved = false;
        }

        // コイン変更イベント
        void OnCoinChanged(Object param)
        {
            if (false == this.gameObject.activeSelf) return;
            // Only the Buy state depends on the coin total, because affordability sets its lock.
            if (EState.Buy == this.m_state) this.Refresh();
        }

        // プレイヤー変更イベント
        void OnPlayerChanged(Object param)
        {
            if (false == this.gameObject.activeSelf) return;
            // Refreshes the panel that held the selection (Using), selectable panels (Use), and
            // the panel for the newly selected actor, so the Using state moves from one panel to
            // the other.
            if (EState.Using == this.m_state || EState.Use == this.m_state || m_actor_type == GameData.Get().m_selected_actor) this.Refresh();
        }

        // レイキャストターゲット
        public void RaycastTarget(bool enable)
        {
            // Exactly one of the two images receives raycasts at a time.
            this.m_able_click.raycastTarget = enable;
            this.m_unable_click.raycastTarget = !enable;
        }

        // リフレッシュ
        public void Refresh(int force_card_num = -1)
        {
            // A negative value (the default -1) shows the saved count. A value of zero or more is
            // shown as given; for example, Refresh(2) shows 2 even when 5 are saved, which leaves
            // room for the count-up animation.
            if (0 > force_card_num) {
                this.m_visible_card_num = 0;
                // An Unknown actor keeps 0, because it cannot index the per-actor arrays.
                if (Type.EActor.Unknown != this.m_actor_type) this.m_visible_card_num = GameData.Get().m_actor_card_num[(int)m_actor_type].Get();
            } else {
                this.m_visible_card_num = force_card_num;
            }

            // States are decided in this order: Unknown, currently selected, package character,
            // card threshold, stage requirement, coin requirement, then card progress. Reaching
            // the card threshold therefore unlocks a character even if its stage or coin
            // requirement is unmet.
            if(m_actor_type == Type.EActor.Unknown) {
                this.m_state = EState.Unknown;
                this.m_lock = true;
            } else if(m_actor_type == GameData.Get().m_selected_actor) {
                this.m_state = EState.Using;
                this.m_lock = true;
            } else {
                // The package character becomes Use only once the pack is owned. While it is not
                // owned, the panel is still unlocked when the shop panel reports the pack as
                // purchasable, which keeps the Package state clickable.
                if (this.m_actor_type == Setting.m_package_character) {
                    this.m_state = GameData.Get().m_iap_special_pack ? EState.Use : EState.Package;
                    if (GameData.Get().m_iap_special_pack) {
                        this.m_lock = false;
                    }
                    else if(null != this.m_panel_shop_iap && this.m_panel_shop_iap.IsAbleProduct(Type.EProductID.special_pack_pj)) {
                        this.m_lock = false;
                    } else {
                        this.m_lock = true;
                    }
                    // The button text follows the lock: IAP097 while locked, IAP096 when owned or
                    // purchasable.
                    if(this.m_lock) {
                        this.m_text_package_button.text = GameSystem.Get().L10n.GetText(Setting.m_language, (int)Type.ETextID.IAP097);
                    } else {
                        this.m_text_package_button.text = GameSystem.Get().L10n.GetText(Setting.m_language, (int)Type.ETextID.IAP096);
                    }
                }
                else {
                    int tmp_unlock_card_num = Setting.m_actor_unlock_card_num[(int)this.m_actor_type].Get();
                    // Example: with a threshold of 4 and 4 cards shown, the character is
                    // selectable whatever its other requirements.
                    if (tmp_unlock_card_num <= this.m_visible_card_num) {
                        this.m_state = EState.Use;
                        this.m_lock = false;
                    }
                    else if(0 < Setting.m_actor_unlock_level[(int)this.m_actor_type].Get()) {
                        int tmp_unlock_level = Setting.m_actor_unlock_level[(int)this.m_actor_type].Get();
                        // The unlock level is 1-based, so level 3 reads index 2. Any rating above
                        // 0 in either Normal or TimeAttack counts as reached.
                        if (0 < GameData.Get().StageRatings(Type.EGameMode.Normal)[tmp_unlock_level - 1] || 0 < GameData.Get().StageRatings(Type.EGameMode.TimeAttack)[tmp_unlock_level - 1]) {
                            this.m_state = EState.Use;
                            this.m_lock = false;
                        } else {
                            this.m_state = EState.Stage;
                            this.m_lock = true;
                            this.m_text_stage.text = string.Format(GameSystem.Get().L10n.GetText(Setting.m_language, (int)Type.ETextID.SHOP083), tmp_unlock_level);
                        }
                    }
                    else if(0 < Setting.m_actor_unlock_coin[(int)this.m_actor_type].Get()) {
                        // A coin unlock that was already bought makes the character selectable.
                        if (GameData.Get().m_actor_unlock_with_coin[(int)this.m_actor_type]) {
                            this.m_state = EState.Use;
                            this.m_lock = false;
                        }
                        else {
                            this.m_state = EState.Buy;
                            // The panel stays in Buy but is locked only when coins fall short.
                            // Example: with a price of 500, 300 coins locks it and 500 unlocks it.
                            this.m_lock = ((GameData.Get().m_coin.Get() < Setting.m_actor_unlock_coin[(int)this.m_actor_type].Get()) ? true : false);
                            this.m_text_unlock_coin.text = Setting.m_actor_unlock_coin[(int)this.m_actor_type].Get().ToString();
                        }
                    }
                    else {
                        // Fallback when no stage or coin requirement is set: the panel shows card
                        // progress as "shown / threshold".
                        this.m_state = EState.Progress;
                        this.m_lock = true;
                        this.m_text_fill.text = string.Format("{0} / {1}", this.m_visible_card_num, tmp_unlock_card_num);
                        // With no cards, every fill goes to 0 and the slider is hidden.
                        if (0 == this.m_visible_card_num) {
                            this.m_image_progress_l.fillAmount = 0;
                            this.m_image_progress_c.fillAmount = 0;
                            this.m_slider.value = 0;
                            this.m_slider.gameObject.SetActive(false);
                        }
                        else {
                            // Example: 3 of 4 cards gives 0.75 for both the c image and the
                            // slider, while the l image stays full.
                            float tmp_rate = (float)this.m_visible_card_num / (float)tmp_unlock_card_num;
                            this.m_image_progress_l.fillAmount = 1;
                            this.m_image_progress_c.fillAmount = tmp_rate;
                            this.m_slider.value = tmp_rate;
                            this.m_slider.gameObject.SetActive(true);
                        }
                    }
                }
            }

            this.m_unable_click.gameObject.SetActive(this.m_lock);

            this.m_using_notice.SetActive(EState.Using == this.m_state);

            this.m_state_using.SetActive(EState.Using == this.m_state);
            this.m_state_use.SetActive(EState.Use == this.m_state);
            this.m_state_package.SetActive(EState.Package == this.m_state);
            this.m_state_stage.SetActive(EState.Stage == this.m_state);
            this.m_state_buy.SetActive(EState.Buy == this.m_state);
            this.m_state_progress.SetActive(EState.Progress == this.m_state);

            // The lock notice always shows in Stage, shows in Package and Buy only while locked,
            // and is hidden otherwise.
            if (EState.Stage == this.m_state) {
                this.m_lock_notice.SetActive(true);
            }
            else if (EState.Package == this.m_state || EState.Buy == this.m_state) {
                this.m_lock_notice.SetActive(this.m_lock);
            }
            else {
                this.m_lock_notice.SetActive(false);
            }

            // New appears in Use until the character has been selected once (m_actor_used), and in
            // Package or Buy when the panel is unlocked, meaning purchasable or affordable.
            if (EState.Use == this.m_state) {
                this.m_new_notice.SetActive(false == GameData.Get().m_actor_used[(int)this.m_actor_type]);
            }
            else if (EState.Package == this.m_state || EState.Buy == this.m_state) {
                this.m_new_notice.SetActive(false == this.m_lock);
            }
            else {
                this.m_new_notice.SetActive(false);
            }

            // Returns before the sprite lookup, which needs a real actor.
            if(this.m_actor_type == Type.EActor.Unknown) {
                this.m_image_icon.gameObject.SetActive(false);
                return;
            }

            this.m_image_icon.gameObject.SetActive(true);
            this.m_image_icon.sprite = UIResources.GetActorSprite(this.m_actor_type);
        }

        // カードゲーム取得アニメーション再生
        // パネルの表示ラグによる再生がずれることを考慮し、
        // 再生時間はアニメーション再生終了時間を戻り値で返す
        public float PlayOpenAnim(float wait_time)
        {
            // Works only in Progress, and only when an earlier Refresh left m_visible_card_num
            // below the saved count, for example through force_card_num.
            if (EState.Progress != this.m_state) return 0; // カード枚数表示アニメーションなし

            // The request is recorded before the card count is checked, so OnEnable starts the
            // coroutine even when 0 is returned.
            this.m_card_anim_reserved = true;
            this.m_card_anim_wait_time = wait_time;

            int tmp_card = GameData.Get().m_actor_card_num[(int)this.m_actor_type].Get();
            if (this.m_visible_card_num >= tmp_card) return 0; // 見えてる枚数以下

            // Estimate example: with 1 card shown, 4 saved and a threshold of 4, the result is 0.2
            // + 3 × 0.1 + 0.5 = 1.0 seconds.
            float tmp_wait = m_before_delay; // はじめの待機
            tmp_wait += (tmp_card - this.m_visible_card_num) * m_after_delay;
            int tmp_card_max = Setting.m_actor_unlock_card_num[(int)this.m_actor_type].Get();
            if (tmp_card >= tmp_card_max) tmp_wait += m_character_unlock_delay;
            return tmp_wait;
        }

        // カードゲーム取得アニメーション
        IEnumerator _PlayOpenAnim(float wait_time)
        {
            // The state is checked again because a Refresh may have run between the request and
            // the panel becoming active.
            if (EState.Progress != this.m_state) yield break; // カード枚数表示アニメーションなし

            wait_time += m_after_delay;
            // Waits the caller's offset plus one step. Real time is used, so the timeScale does
            // not affect it, and a negative total is clamped to 0.
            yield return new WaitForSecondsRealtime(Mathf.Max(0.0f, wait_time));

            // The threshold and saved count are read once; later changes during the count-up are
            // not picked up.
            int tmp_card_max = Setting.m_actor_unlock_card_num[(int)this.m_actor_type].Get();
            int tmp_card = GameData.Get().m_actor_card_num[(int)this.m_actor_type].Get();

            float tmp_elapsed_time = 0;
            // Each pass adds one card and interpolates the fills from old/max to new/max over
            // m_after_delay seconds. Example: with a max of 4, going from 1 to 2 moves the fill
            // from 0.25 to 0.5.
            while (this.m_visible_card_num < tmp_card) {
                float tmp_begin_fill = (float)this.m_visible_card_num / (float)tmp_card_max;
                this.m_visible_card_num += 1;
                float tmp_end_fill = (float)this.m_visible_card_num / (float)tmp_card_max;

                while (tmp_elapsed_time < m_after_delay) {
                    tmp_elapsed_time += Time.deltaTime;
                    float tmp_fill = tmp_begin_fill + (tmp_end_fill - tmp_begin_fill)*Mathf.Min(1.0f, tmp_elapsed_time / m_after_delay);
                    this.m_image_progress_l.fillAmount = 1;
                    this.m_image_progress_c.fillAmount = tmp_fill;
                    this.m_slider.value = tmp_fill;
                    this.m_slider.gameObject.SetActive(true);
                    yield return new WaitForEndOfFrame();
                }
                // Time that ran past the step carries into the next card instead of being dropped,
                // so successive cards do not drift.
                tmp_elapsed_time -= m_after_delay;

                // One frame later the alternating sound plays and the text shows the new count.
                yield return null;
                GameSystem.Get().Sound.UI.OnEvent(m_card_get_sounds[m_card_get_sound_index]);
                this.m_text_fill.text = string.Format("{0} / {1}", this.m_visible_card_num, tmp_card_max);
                m_card_get_sound_index = (m_card_get_sound_index + 1) % m_card_get_sounds.Length; // 音変更
            }

            yield return new WaitForSecondsRealtime(m_after_delay);

            // When the saved count reaches the threshold, Refresh recomputes the state from the
            // saved data, typically switching to Use. Then the unlock sound, vibration and a final
            // wait follow.
            if (tmp_card_max <= tmp_card) {
                this.Refresh();

                yield return null;
                GameSystem.Get().Sound.UI.OnEvent("ui_character_get");
                GameSystem.Get().Vibrate();

                yield return new WaitForSecondsRealtime(m_character_unlock_delay);

                {
                    // Integer division groups actor values; for example, an actor whose value is
                    // 23 produces "5_Character_Unlock_2".
                    string tmp_analytics_key = "5_Character_Unlock_" + ((int)this.m_actor_type / 10);
                    GameSystem.Get().AnalyticsEvent(tmp_analytics_key, new System.Collections.Generic.Dictionary<string, object>{
                        { "Type", this.m_actor_type.ToString() },
                    });
                }
            }

            yield return null;
        }

        // クリック（変更）
        public void OnClick()
        {
            // Ignored while the UI lock is active, for an Unknown actor, and for the actor already
            // in use.
            if (PanelUILock.IsActived()) return;

            if (this.m_actor_type == Type.EActor.Unknown) return;
            if (this.m_actor_type == GameData.Get().m_selected_actor) return; // 使用中

            if (EState.Use == this.m_state) {
                // Marking the actor used clears its New notice on the next Refresh. The save
                // happens before the PlayerChanged broadcast that refreshes every active panel.
                GameData.Get().m_selected_actor = this.m_actor_type;
                GameData.Get().m_actor_used[(int)GameData.Get().m_selected_actor] = true;

                GameData.Get().SaveToFile();
                GameSystem.Get().Sound.UI.OnEvent("ui_character_click");

                GameSystem.OnGameEvent("PlayerChanged");
            }
            else if (EState.Buy == this.m_state) {
                int tmp_coin = Setting.m_actor_unlock_coin[(int)this.m_actor_type].Get();
                // The dialog opens only if the player can afford the price at click time, and the
                // callback checks the coin total again before paying.
                if (tmp_coin <= GameData.Get().m_coin.Get()) {
                    PanelMessageBox.Get().ShowBuy(
                        GameSystem.Get().L10n.GetText(Setting.m_language, (int)Type.ETextID.SHOP091),
                        tmp_coin,
                        (bool result) => {
                            if (result && GameData.Get().m_coin.Get() >= tmp_coin) {
                                // Pays, records the coin unlock, selects the actor and saves in
                                // one step, so the saved file never has the coins spent without
                                // the unlock.
                                GameData.Get().m_coin.Set(GameData.Get().m_coin.Get() - tmp_coin);
                                GameData.Get().m_actor_unlock_with_coin[(int)this.m_actor_type] = true;
                                GameData.Get().m_selected_actor = this.m_actor_type;
                                GameData.Get().m_actor_used[(int)GameData.Get().m_selected_actor] = true;
                                GameData.Get().SaveToFile();
                                GameSystem.Get().Sound.UI.OnEvent("ui_character_click");

                                // OnCoinChanged refreshes other Buy panels whose affordability
                                // changed, and PlayerChanged moves this panel into Using.
                                GameSystem.OnGameEvent("OnCoinChanged");
                                GameSystem.OnGameEvent("PlayerChanged");

                                // A forced refresh shows the new total at once without the count
                                // animation.
                                PanelCoin.Get().Refresh(true);

                                {
                                    string tmp_analytics_key = "5_Character_Unlock_" + ((int)this.m_actor_type / 10);
                                    GameSystem.Get().AnalyticsEvent(tmp_analytics_key, new System.Collections.Generic.Dictionary<string, object>{
                                        { "Type", this.m_actor_type.ToString() },
                                    });
                                }

                                {
                                    // A second event records the coin spend with an "Actor_" type
                                    // prefix.
                                    string tmp_analytics_key = "6_UseCoin";
                                    GameSystem.Get().AnalyticsEvent(tmp_analytics_key, new System.Collections.Generic.Dictionary<string, object>{
                                        { "Type", "Actor" + "_" + this.m_actor_type.ToString() },
                                    });
                                }
                            }
                        }
                    );
                }
            }
            else if (EState.Package == this.m_state) {
                if (null != this.m_panel_shop_iap) {
                    // The offer appears only for the package character while the shop reports the
                    // pack as purchasable. Confirming hands the purchase to the shop panel.
                    if (this.m_actor_type == Setting.m_package_character && this.m_panel_shop_iap.IsAbleProduct(Type.EProductID.special_pack_pj)) {
                        PanelMessageBox.Get().ShowIAPSpecialPack(
                            (bool result) => {
                                if (result) {
                                    this.m_panel_shop_iap.OnClick_ProductID(Type.EProductID.special_pack_pj);
                                }
                            }
                        );
                    }
                }
            }
        }
    }
}
