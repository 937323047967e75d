/*
 * Runs the options screen. On enable it hides the star and coin panels, shows the background UI,
 * stops music and matches the on/off indicator images to the static Setting flags. Each toggle
 * handler flips one Setting flag, marks the visit as changed, redraws the indicators and plays a
 * confirmation sound only while sound effects are on; the shadow and battery toggles also raise a
 * "GraphicOptionChanged" game event. Leaving through Back or the escape key writes GameData to
 * file only if an option changed during this visit, then animates to the title panel. Link and
 * message handlers run their action after Setting.m_click_sound_wait_time through
 * GameSystem.UILock, and every public handler returns early while PanelUILock is active.
 */
namespace CylaNo
{
    public class PanelOption : UnityEngine.MonoBehaviour
    {
        public UIAnimationPlayer m_ui_anim;
        public PanelTitle m_panel_title;
        public PanelCloudSave m_panel_cloud_save;
        public UnityEngine.UI.Image m_image_music;
        public UnityEngine.UI.Image m_image_sfx;
        public UnityEngine.UI.Image m_image_music_on;
        public UnityEngine.UI.Image m_image_sfx_on;
        public UnityEngine.UI.Image m_image_vibration_on;
        public UnityEngine.UI.Image m_image_shadow_on;
        public UnityEngine.UI.Image m_image_conserve_battery_on;
        public UnityEngine.UI.Image m_image_music_off;
        public UnityEngine.UI.Image m_image_sfx_off;
        public UnityEngine.UI.Image m_image_vibration_off;
        public UnityEngine.UI.Image m_image_shadow_off;
        public UnityEngine.UI.Image m_image_conserve_battery_off;
        /// <summary>
        /// Overlay shown when the device cannot vibrate; Refresh reads its activeSelf to decide
        /// which vibration indicator to show.
        /// </summary>
        public UnityEngine.GameObject m_unable_vibration;
        public UnityEngine.GameObject m_unable_restore_purchases;
        public UnityEngine.GameObject m_unable_leaderboard;
        public UnityEngine.GameObject m_unable_cloud_save;
        /// <summary>
        /// Set by every toggle and by the language handler, cleared in OnEnable; OnClick_Back
        /// writes GameData to file only when it is true.
        /// </summary>
        bool m_option_changed;

        void Awake ()
        {
            // Evaluated once here; later checks in Refresh rely on this overlay's active state
            // rather than querying SystemInfo again.
            m_unable_vibration.SetActive( !UnityEngine.SystemInfo.supportsVibration );

            // Paired with RemoveGameEvent in OnDestroy, so the subscription outlives OnDisable and
            // the overlays keep updating while the panel is hidden.
            GameSystem.AddGameEvent( "OnSocialStateChanged", OnSocialStateChanged );
        }

        void OnDestroy ()
        {
            GameSystem.RemoveGameEvent( "OnSocialStateChanged", OnSocialStateChanged );
        }

        void OnEnable ()
        {
            PanelStar.Get().Deactive();

            PanelCoin.Get().Deactive();
            PanelCoin.Get().ActivedPanel = null;

            PanelInitialize.Get().ActiveBackgroundUI( true );

            GameSystem.Get().Sound.StopMusic();

            // Reset on each opening so only changes made during this visit trigger a save on Back.
            m_option_changed = false;
            Refresh();

            // Called directly with null because the handler ignores its parameter; this syncs the
            // social overlays with the current state when the panel opens.
            OnSocialStateChanged( null );

            // Hidden on every opening; no code in this class shows it again.
            m_unable_restore_purchases.SetActive( false );
        }

        void OnSocialStateChanged ( UnityEngine.Object param )
        {
            SocialIntergration social_intergration = GameSystem.Get().Social;
            // Leaderboard and cloud save share one condition: the overlay is shown when there is
            // no social object or it is not initialized yet.
            m_unable_leaderboard.SetActive( social_intergration == null || !social_intergration.IsInitialized );
            m_unable_cloud_save.SetActive( social_intergration == null || !social_intergration.IsInitialized );
        }

        void Refresh ()
        {
            m_image_music_on.gameObject.SetActive( Setting.m_use_music );
            m_image_sfx_on.gameObject.SetActive( Setting.m_use_sfx );
            // When vibration is unsupported, the "on" image is forced visible and the "off" image
            // hidden whatever the flag holds. For example, an unsupported device with
            // m_use_vibration false shows on=true, off=false.
            m_image_vibration_on.gameObject.SetActive( Setting.m_use_vibration || m_unable_vibration.activeSelf );
            m_image_shadow_on.gameObject.SetActive( Setting.m_use_shadow );
            m_image_conserve_battery_on.gameObject.SetActive( Setting.m_conserve_battery );

            m_image_music_off.gameObject.SetActive( !Setting.m_use_music );
            m_image_sfx_off.gameObject.SetActive( !Setting.m_use_sfx );
            m_image_vibration_off.gameObject.SetActive( !Setting.m_use_vibration && !m_unable_vibration.activeSelf );
            m_image_shadow_off.gameObject.SetActive( !Setting.m_use_shadow );
            m_image_conserve_battery_off.gameObject.SetActive( !Setting.m_conserve_battery );
        }

        public void OnClick_Back ()
        {
            if ( PanelUILock.IsActived() )
                return;

            GameSystem.Get().Sound.UI.OnEvent( "ui_click" );

            // Skipping the save when nothing was toggled avoids a file write on every exit.
            if ( m_option_changed )
                GameData.Get().SaveToFile();

            // Swaps this panel's animation out for the title panel's; the completion callback is
            // empty.
            GameSystem.Get().ChangeUI( m_ui_anim, m_panel_title.m_ui_anim, ()=>
            {
            }
            );
        }

        public void OnClick_Rateus ()
        {
            if ( PanelUILock.IsActived() )
                return;

            GameSystem.Get().Sound.UI.OnEvent( "ui_click" );

            // Rate-us saves immediately and on its own, without going through m_option_changed.
            GameData.Get().m_rate_us_done = true;
            GameData.Get().SaveToFile();

            GameSystem.Get().UILock( Setting.m_click_sound_wait_time, ()=>
            {
                UnityEngine.Application.OpenURL( Setting.m_app_url );
            }
            );
        }

        public void OnClick_Leaderboard ()
        {
            if ( PanelUILock.IsActived() )
                return;

            GameSystem.Get().Sound.UI.OnEvent( "ui_click" );

            SocialIntergration social_intergration = GameSystem.Get().Social;
            // The click sound has already played, so a tap while social is unavailable still
            // sounds but does nothing else.
            if ( social_intergration == null || !social_intergration.IsInitialized )
                return;

            if ( social_intergration.IsLoggedIn )
            {
                GameSystem.Get().UILock( Setting.m_click_sound_wait_time, ()=>
                {
                    social_intergration.ShowLeaderBoard( null );
                }
                );
            }
            else
            {
                // When not logged in, this only starts the login and locks the UI for the wait
                // time; the leaderboard is not opened, so the user must tap again after logging
                // in.
                social_intergration.LogIn();

                GameSystem.Get().UILock( Setting.m_click_sound_wait_time, ()=>
                {
                }
                );
            }
        }

        public void OnClick_Facebook ()
        {
            if ( PanelUILock.IsActived() )
                return;

            GameSystem.Get().Sound.UI.OnEvent( "ui_click" );

            GameSystem.Get().UILock( Setting.m_click_sound_wait_time, ()=>
            {
                UnityEngine.Application.OpenURL( Setting.m_fan_page );
            }
            );
        }

        public void OnClick_Music ()
        {
            if ( PanelUILock.IsActived() )
                return;

            m_option_changed = true;

            // The flag is flipped and Refresh called before the sound, so the indicator and the
            // sound both reflect the new value.
            Setting.m_use_music = !Setting.m_use_music;
            Refresh();

            // The sound follows the new music state: "ui_option_on" if music is now enabled,
            // "ui_option_off" otherwise.
            if ( Setting.m_use_sfx )
            {
                if ( Setting.m_use_music )
                    GameSystem.Get().Sound.UI.OnEvent( "ui_option_on" );
                else
                    GameSystem.Get().Sound.UI.OnEvent( "ui_option_off" );
            }
        }

        public void OnClick_Sfx ()
        {
            if ( PanelUILock.IsActived() )
                return;

            m_option_changed = true;

            Setting.m_use_sfx = !Setting.m_use_sfx;
            Refresh();

            // Only the "on" sound exists on this path; after turning effects off the new flag is
            // false, so nothing plays.
            if ( Setting.m_use_sfx )
                GameSystem.Get().Sound.UI.OnEvent( "ui_option_on" );
        }

        public void OnClick_ConserveBattery ()
        {
            if ( PanelUILock.IsActived() )
                return;

            m_option_changed = true;

            Setting.m_conserve_battery = !Setting.m_conserve_battery;
            Refresh();

            // Raised after the flag changes, so listeners read the new battery setting.
            GameSystem.OnGameEvent( "GraphicOptionChanged", null );

            if ( Setting.m_use_sfx )
            {
                if ( Setting.m_conserve_battery )
                    GameSystem.Get().Sound.UI.OnEvent( "ui_option_on" );
                else
                    GameSystem.Get().Sound.UI.OnEvent( "ui_option_off" );
            }
        }

        public void OnClick_Shadow ()
        {
            if ( PanelUILock.IsActived() )
                return;

            m_option_changed = true;

            Setting.m_use_shadow = !Setting.m_use_shadow;
            Refresh();

            GameSystem.OnGameEvent( "GraphicOptionChanged", null );

            if ( Setting.m_use_sfx )
            {
                if ( Setting.m_use_shadow )
                    GameSystem.Get().Sound.UI.OnEvent( "ui_option_on" );
                else
                    GameSystem.Get().Sound.UI.OnEvent( "ui_option_off" );
            }
        }

        public void OnClick_Vibration ()
        {
            if ( PanelUILock.IsActived() )
                return;

            m_option_changed = true;

            Setting.m_use_vibration = !Setting.m_use_vibration;
            Refresh();

            // A test vibration with argument 100 runs only when the new value is on and the
            // hardware supports it; on unsupported devices the flag still toggles, but the display
            // stays forced to "on".
            if ( Setting.m_use_vibration && UnityEngine.SystemInfo.supportsVibration )
                Vibration.Vibrate( 100 );

            if ( Setting.m_use_sfx )
            {
                if ( Setting.m_use_vibration )
                    GameSystem.Get().Sound.UI.OnEvent( "ui_option_on" );
                else
                    GameSystem.Get().Sound.UI.OnEvent( "ui_option_off" );
            }
        }

        public void OnClick_Language ()
        {
            if ( PanelUILock.IsActived() )
                return;

            GameSystem.Get().Sound.UI.OnEvent( "ui_option_on" );
            m_option_changed = true;

            // Cycles Korean → English → French → German → Japanese → ChineseSimplified →
            // ChineseTraditional → Korean; for example Japanese becomes ChineseSimplified. Any
            // other language falls to English and logs an error.
            switch( Setting.m_language )
            {
            case UnityEngine.SystemLanguage.Korean:
                Setting.m_language = UnityEngine.SystemLanguage.English;
                break;
            case UnityEngine.SystemLanguage.English:
                Setting.m_language = UnityEngine.SystemLanguage.French;
                break;
            case UnityEngine.SystemLanguage.French:
                Setting.m_language = UnityEngine.SystemLanguage.German;
                break;
            case UnityEngine.SystemLanguage.German:
                Setting.m_language = UnityEngine.SystemLanguage.Japanese;
                break;
            case UnityEngine.SystemLanguage.Japanese:
                Setting.m_language = UnityEngine.SystemLanguage.ChineseSimplified;
                break;
            case UnityEngine.SystemLanguage.ChineseSimplified:
                Setting.m_language = UnityEngine.SystemLanguage.ChineseTraditional;
                break;
            case UnityEngine.SystemLanguage.ChineseTraditional:
                Setting.m_language = UnityEngine.SystemLanguage.Korean;
                break;
            default:
                Setting.m_language = UnityEngine.SystemLanguage.English;
                UnityEngine.Debug.LogError( "PanelOption.OnClick_Language : switch( Setting.m_language )" );
                break;
            }

            Refresh();
        }

        public void OnClick_RestorePurchases ()
        {
            if ( PanelUILock.IsActived() )
                return;

            GameSystem.Get().Sound.UI.OnEvent( "ui_click" );

            GameSystem.Get().UILock( Setting.m_click_sound_wait_time, ()=>
            {
                // Shows an OK-only message box with localized text id 21 in the current language
                // once the lock delay ends.
                PanelMessageBox.Get().Show( Type.EMessageBox.Ok, GameSystem.Get().L10n.GetText( Setting.m_language, 21 ), null );
            }
            );
        }

        public void OnClick_CloudSave ()
        {
            if ( PanelUILock.IsActived() )
                return;

            GameSystem.Get().Sound.UI.OnEvent( "ui_click" );

            // The lock is set by hand here instead of through UILock; the callback from the enter
            // animation releases it. Unlike ChangeUI, this panel stays active underneath the cloud
            // save panel.
            PanelUILock.SetActive( true );
            m_panel_cloud_save.gameObject.SetActive( true );

            m_panel_cloud_save.m_ui_anim.OnEnter( ()=>
            {
                PanelUILock.SetActive( false );
            }
            );
        }

        public void OnClick_PrivacyPolicy ()
        {
            if ( PanelUILock.IsActived() )
                return;

            GameSystem.Get().Sound.UI.OnEvent( "ui_click" );

            GameSystem.Get().UILock( Setting.m_click_sound_wait_time, ()=>
            {
                UnityEngine.Application.OpenURL( Setting.m_privacy_policy );
            }
            );
        }

        public void OnClick_TermsOfSerivces ()
        {
            if ( PanelUILock.IsActived() )
                return;

            GameSystem.Get().Sound.UI.OnEvent( "ui_click" );

            GameSystem.Get().UILock( Setting.m_click_sound_wait_time, ()=>
            {
                UnityEngine.Application.OpenURL( Setting.m_terms_of_services );
            }
            );
        }

        public void OnEscKey ()
        {
            // Escape follows the same path as Back, including the lock check and the save that
            // runs only on change.
            OnClick_Back();
        }
    }
}
