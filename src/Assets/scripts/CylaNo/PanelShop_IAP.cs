/*
 * Lists the in-app products with their price and availability, and buys one on click. Refresh
 * walks the products by EProductID index, asks IsAbleProduct, and shows either the price from
 * IAPIntergration or "?????". A click passes the lock and availability checks, plays the click
 * sound, and after the click-sound wait locks the UI and calls Purchase. OnPurchased unlocks and
 * logs analytics. On success it adds coins, sets the no-ads or special-pack flag, saves, raises
 * the coin and ad events and refreshes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CylaNo
{
    public class PanelShop_IAP : MonoBehaviour
    {
        public Text[] m_text_prices; // 상품 가격 (Type.EProductID 순서)
        public GameObject[] m_unable_products; // 살 수 없는 상품 표시

        // 시작
        void OnEnable()
        {
            this.Refresh();
        }

        // 가격과 구매 가능 갱신
        void Refresh()
        {
            // Index i is the product's EProductID value, so both arrays must follow enum order.
            // m_unable_products must be at least as long as m_text_prices.
            for (int i = 0; i < this.m_text_prices.Length; i++) {
                Type.EProductID product_id = (Type.EProductID)i;
                bool able = this.IsAbleProduct(product_id);
                this.m_unable_products[i].SetActive(!able);
                this.m_text_prices[i].text = able ? GameSystem.Get().IAP.GetLocalizedPriceString(product_id.ToString()) : "?????";
            }
        }

        // 살 수 있는 상품인가 (스토어 준비, 유효한 상품, 이미 산 것 아님)
        public bool IsAbleProduct(Type.EProductID product_id)
        {
            IAPIntergration iap = GameSystem.Get().IAP;
            if (null == iap || !iap.IsInitialized) return false;
            if (!iap.IsValid(product_id.ToString())) return false;

            // The two non-consumables stop being offered once GameData records them. Coin products
            // stay on sale.
            if (Type.EProductID.noads_pj == product_id) return !GameData.Get().m_iap_no_ads;
            if (Type.EProductID.special_pack_pj == product_id) return !GameData.Get().m_iap_special_pack;
            return true;
        }

        // 상품 버튼 (Type.EProductID 값)
        public void OnClick_Product(int product_id)
        {
            // Button hook taking the enum's integer value, cast straight to EProductID.
            this.OnClick_ProductID((Type.EProductID)product_id);
        }

        // 상품 구매
        public void OnClick_ProductID(Type.EProductID product_id, bool click_sound = true)
        {
            if (PanelUILock.IsActived()) return;
            if (!this.IsAbleProduct(product_id)) return;

            if (click_sound) GameSystem.Get().Sound.UI.OnEvent("ui_click");

            // Purchase starts from UILock's callback. The lock panel raised here stays up until
            // OnPurchased turns it off.
            GameSystem.Get().UILock(Setting.m_click_sound_wait_time, () => {
                PanelUILock.SetActive(true);
                GameSystem.Get().IAP.Purchase(product_id.ToString(), this.OnPurchased);
            });
        }

        // 구매 결과
        void OnPurchased(bool result, string product_id)
        {
            PanelUILock.SetActive(false);
            GameSystem.Get().AnalyticsEvent(string.Format("3_IAP_{0}", result ? "Success" : "Failed"), new System.Collections.Generic.Dictionary<string, object>() { { "Type", product_id } });

            if (!result) {
                // On failure only a message box appears, and no game data changes.
                PanelMessageBox.Get().Show(Type.EMessageBox.Ok, GameSystem.Get().L10n.GetText(Setting.m_language, 23), null);
                return;
            }

            Type.EProductID id = (Type.EProductID)System.Enum.Parse(typeof(Type.EProductID), product_id);
            // Every product adds its entry in Setting.m_purchased_coin_get, indexed by enum value,
            // the no-ads and special-pack products included.
            GameData.Get().m_coin.Set(GameData.Get().m_coin.Get() + Setting.m_purchased_coin_get[(int)id].Get());
            if (Type.EProductID.noads_pj == id) GameData.Get().m_iap_no_ads = true;
            if (Type.EProductID.special_pack_pj == id) GameData.Get().m_iap_special_pack = true;
            GameData.Get().SaveToFile();

            GameSystem.OnGameEvent("OnCoinChanged");
            if (Type.EProductID.noads_pj == id || Type.EProductID.special_pack_pj == id) GameSystem.OnGameEvent("RemoveAds");
            PanelCoin.Get().Refresh(true);

            // Re-reads availability, so a non-consumable just bought now shows as unavailable with
            // a masked price.
            this.Refresh();
        }
    }
}
