/*
 * Uploads or downloads GameData through GameSystem's social service, and closes with an animation.
 * Both transfer buttons need an initialized service. When the player is not logged in, they start
 * a login and return, so the player must press again afterwards. When logged in, the transfer runs
 * in the UILock callback after the click-sound wait, and a localized message box reports success,
 * with the upload showing the local time.
 */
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
            // The listed languages get year-first dates and all others month-first. Both use a
            // 12-hour clock with an AM/PM designator (tt).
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
            // Returns without any message when the service is missing or not initialized.
            if (null == tmp_social || false == tmp_social.IsInitialized) return;
            if (false == tmp_social.IsLoggedIn) {
                tmp_social.LogIn();
                // The empty callback only holds input briefly while the login starts.
                GameSystem.Get().UILock(Setting.m_click_sound_wait_time, () =>
                {
                }
                );
                return;
            }
            GameSystem.Get().UILock(Setting.m_click_sound_wait_time, () =>
            {
                // The save is written to a memory stream and sent as a byte array.
                System.IO.MemoryStream tmp_stream = new System.IO.MemoryStream();
                GameData.Get().SaveToCloud(ref tmp_stream);
                tmp_social.SaveToCloud(tmp_stream.ToArray(), (bool result) =>
                {
                    // A failed upload shows nothing.
                    if (false == result) return;
                    PanelMessageBox.Get().Show(Type.EMessageBox.Ok, string.Format(GameSystem.Get().L10n.GetText(Setting.m_language, LocalTextKey.CloudSaved), NowToString()), null);
                });
            }
            );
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
                return;
            }
            GameSystem.Get().UILock(Setting.m_click_sound_wait_time, () =>
            {
                tmp_social.LoadFromCloud((byte[] data) =>
                {
                    // Null data leaves GameData untouched and shows no message.
                    if (null == data) return;
                    GameData.Get().LoadFromCloud(new System.IO.MemoryStream(data));
                    PanelMessageBox.Get().Show(Type.EMessageBox.Ok, GameSystem.Get().L10n.GetText(Setting.m_language, LocalTextKey.CloudLoaded), null);
                });
            }
            );
        }

        // エスケープキー
        public void OnEscKey()
        {
            this.OnClick_Close();
        }
    }
}
