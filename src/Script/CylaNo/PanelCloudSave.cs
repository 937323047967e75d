namespace CylaNo
{
    using UnityEngine;

    public class PanelCloudSave : MonoBehaviour
    {
        public UIAnimationPlayer m_ui_anim;
        public UIAnimationColor m_ui_color_anim;

        // 現在時刻を文字列
        string NowToString()
        {
            string tmp_dt_format = string.Empty;
            switch (Setting.m_language) {
                case SystemLanguage.Japanese:
                case SystemLanguage.Korean:
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.ChineseTraditional:
                    tmp_dt_format = "yyyy/MM/dd hh:mm:ss tt";
                    break;
                default:
                    tmp_dt_format = "MM/dd/yyyy hh:mm:ss tt";
                    break;
            }
            return System.DateTime.Now.ToString(tmp_dt_format);
        }

        // 閉じるクリック
        public void OnClick_Close()
        {
            if (PanelUILock.IsActived()) return;
            GameSystem.Get().Sound.UI.OnEvent("ui_click");

            PanelUILock.SetActive(true);
            this.m_ui_anim.OnLeave(() => {
                PanelUILock.SetActive(false);
                this.gameObject.SetActive(false);
            });

            this.m_ui_color_anim.OnLeave();
        }

        // アップロードクリック
        public void OnClick_Upload()
        {
            if (PanelUILock.IsActived()) return;
            GameSystem.Get().Sound.UI.OnEvent("ui_click");
            SocialIntergration tmp_social = GameSystem.Get().Social;
            if (null == tmp_social || false == tmp_social.IsInitialized) return;
            if (false == tmp_social.IsLoggedIn) {
                tmp_social.LogIn();
                GameSystem.Get().UILock(Setting.m_click_sound_wait_time, () =>
                {
                }
                );
                return;
            }
        }

        // ダウンロードクリック
        public void OnClick_Download()
        {
            if (PanelUILock.IsActived()) return;
            GameSystem.Get().Sound.UI.OnEvent("ui_click");
            SocialIntergration tmp_social = GameSystem.Get().Social;
            if (null == tmp_social || false == tmp_social.IsInitialized) return;
            if (false == tmp_social.IsLoggedIn) {
                tmp_social.LogIn();
                GameSystem.Get().UILock(Setting.m_click_sound_wait_time, () =>
                {
                }
                );
            }
        }

        // エスケープキー
        public void OnEscKey()
        {
            this.OnClick_Close();
        }
    }
}
