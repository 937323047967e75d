/*
 * Shop panel with a coin tab and a character tab that shows one card per actor. Awake gives each
 * card its actor by array index and the in-app panel. OnEnable hides the star counter, shows and
 * refreshes the coin counter, turns on the background UI, stops the music and refreshes the cards.
 * Clicks do nothing while PanelUILock is active. Back and the card draw swap panels through
 * GameSystem.ChangeUI. From must be set before OnClick_Back runs.
 */
using UnityEngine;

namespace CylaNo
{
    public class PanelShop : MonoBehaviour
    {
        public UIAnimationPlayer m_ui_anim;
        public PanelShop_IAP m_panel_shop_iap;
        public PanelCardGashapon m_panel_cardgasha;

        public GameObject m_tab_coin; // 코인 탭 (인앱 상품)
        public GameObject m_tab_character; // 캐릭터 탭
        public PanelCharacter[] m_panel_characters; // 캐릭터 카드 (Type.EActor 순서)

        /// <summary>
        /// OnClick_Back reads this object's UIAnimationPlayer, so a null value there throws.
        /// </summary>
        GameObject m_from_panel; // 돌아갈 패널
        public GameObject From { set { this.m_from_panel = value; } }

        // 초기화
        void Awake()
        {
            for (int i = 0; i < this.m_panel_characters.Length; i++) {
                // Card i shows EActor i, so the array order must follow Type.EActor.
                this.m_panel_characters[i].Actor = (Type.EActor)i;
                this.m_panel_characters[i].m_panel_shop_iap = this.m_panel_shop_iap;
            }
        }

        // 시작
        void OnEnable()
        {
            PanelStar.Get().Deactive();
            PanelCoin.Get().Active();
            PanelCoin.Get().Refresh(true);
            // Registers this panel as the coin counter's current owner.
            PanelCoin.Get().ActivedPanel = this.gameObject;
            PanelInitialize.Get().ActiveBackgroundUI(true);
            GameSystem.Get().Sound.StopMusic();

            this.RefreshCharacters();
        }

        // 캐릭터 카드 갱신
        void RefreshCharacters()
        {
            for (int i = 0; i < this.m_panel_characters.Length; i++) {
                this.m_panel_characters[i].Refresh();
            }
        }

        // 코인 탭 열기
        public void ActiveCoinTab()
        {
            this.m_tab_coin.SetActive(true);
            this.m_tab_character.SetActive(false);
        }

        // 캐릭터 탭 열기
        public void ActiveCharacterTab(bool refresh)
        {
            this.m_tab_coin.SetActive(false);
            this.m_tab_character.SetActive(true);

            if (refresh) this.RefreshCharacters();
        }

        // 코인 탭 클릭
        public void OnClick_CoinTab()
        {
            if (PanelUILock.IsActived()) return;
            GameSystem.Get().Sound.UI.OnEvent("ui_click");
            this.ActiveCoinTab();
        }

        // 캐릭터 탭 클릭
        public void OnClick_CharacterTab()
        {
            if (PanelUILock.IsActived()) return;
            GameSystem.Get().Sound.UI.OnEvent("ui_click");
            this.ActiveCharacterTab(true);
        }

        // 카드 뽑기 클릭
        public void OnClick_CardGashapon()
        {
            if (PanelUILock.IsActived()) return;
            GameSystem.Get().Sound.UI.OnEvent("ui_click");

            // Hides this panel and shows the card draw panel. The callback then gives that panel
            // this object as the one to return to.
            GameSystem.Get().ChangeUI(this.m_ui_anim, this.m_panel_cardgasha.m_ui_anim, () => {
                this.m_panel_cardgasha.From(this.gameObject, false);
            });
        }

        // 돌아가기
        public void OnClick_Back()
        {
            if (PanelUILock.IsActived()) return;
            GameSystem.Get().Sound.UI.OnEvent("ui_click");

            GameSystem.Get().ChangeUI(this.m_ui_anim, this.m_from_panel.GetComponent<UIAnimationPlayer>(), () => {
            });
        }

        public void OnEscKey()
        {
            // The Esc key takes the same lock check, click sound and panel swap as the back
            // button.
            this.OnClick_Back();
        }
    }
}
