/*
 * Mode-select popup that starts Normal or TimeAttack play. A chosen mode either opens chapter
 * select or goes straight into gameplay once the panel's leave animation finishes under
 * PanelUILock. TimeAttack stays blocked, showing stars earned over stars required, while GameData
 * reports it locked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CylaNo
{
	public class PanelGameMode : MonoBehaviour
	{
		public UIAnimationPlayer m_ui_anim;
		public UIAnimationColor m_ui_color_anim;

		public GameObject m_hide_object;

		public PanelTitle m_panel_title;
		public PanelChapterSelect m_panel_chapter_select;
		public PanelGamePlay m_panel_gameplay;

		public Image m_image_unable_timeattack;
		public Text m_text_unlock_timeattack;

		private void Awake ()
		{
		}

		private void OnDestroy ()
		{
		}

		private void OnEnable ()
		{
			// m_hide_object is hidden while this panel is open and shown again in OnDisable.
			m_hide_object.SetActive(false);

			if (GameData.Get().IsLockedTimeAttackMode())
			{
				m_image_unable_timeattack.gameObject.SetActive(true);
				m_text_unlock_timeattack.text = string.Format("{0} / {1}", GameData.Get().NumOfStageRatings(Type.EGameMode.Normal), Setting.m_time_attack_unlock_star_num.Get());
			}
			else
			{
				m_image_unable_timeattack.gameObject.SetActive(false);
			}
		}

		private void OnDisable ()
		{
			m_hide_object.SetActive(true);
		}

		void Update ()
		{
		}

		private void GameStart (Type.EGameMode mode)
		{
			// When the mode's selected stage equals GameData's next stage, the player is sent to
			// chapter select; otherwise gameplay starts at once. In both paths the mode is stored
			// only inside the ChangeUI callback.
			if (GameData.Get().SelectedStage(mode).Get() == GameData.Get().NextStage(mode))
			{
				GameSystem.Get().Sound.UI.OnEvent("ui_click");
				PanelUILock.SetActive(true);

				m_ui_anim.OnLeave(()=>
				{
					PanelUILock.SetActive(false);
					gameObject.SetActive(false);
					GameSystem.Get().ChangeUI(m_panel_title.m_ui_anim, m_panel_chapter_select.m_ui_anim, ()=>
					{
						GameData.Get().m_selected_game_mode = mode;
						m_panel_chapter_select.Refresh(-1);
					});
				});

				// The color fade runs alongside the leave animation, not after it.
				m_ui_color_anim.OnLeave();
			}
			else
			{
				GameSystem.Get().Sound.UI.OnEvent("ui_gamestart");
				PanelUILock.SetActive(true);

				m_ui_anim.OnLeave(()=>
				{
					PanelUILock.SetActive(false);
					gameObject.SetActive(false);
					GameSystem.Get().ChangeUI(m_panel_title.m_ui_anim, m_panel_gameplay.gameObject, ()=>
					{
						PanelInitialize.Get().ActiveBackgroundUI(false);
						GameData.Get().m_selected_game_mode = mode;
						GameSystem.Get().IngameStart();
						if (Setting.m_use_music)
						{
							GameSystem.Get().Sound.PlayMusic("gameplay", true, true, 1.0f);
						}
					});
				});

				m_ui_color_anim.OnLeave();
			}

		}

		public void OnClick_Close ()
		{
			if (PanelUILock.IsActived()) { return; }
			GameSystem.Get().Sound.UI.OnEvent("ui_click");
			PanelUILock.SetActive(true);

			m_ui_anim.OnLeave(()=>
			{
				PanelUILock.SetActive(false);
				gameObject.SetActive(false);
			});

			m_ui_color_anim.OnLeave();
		}

		public void OnClick_Normal ()
		{
			if (PanelUILock.IsActived()) { return; }
			GameStart(Type.EGameMode.Normal);
		}

		public void OnClick_TimeAttack ()
		{
			if (PanelUILock.IsActived()) { return; }

			// Repeats the OnEnable lock check so a locked TimeAttack cannot start even if its
			// button is clicked.
			if (GameData.Get().IsLockedTimeAttackMode()) { return; }

			GameStart(Type.EGameMode.TimeAttack);
		}

		public void OnEscKey ()
		{
			OnClick_Close();
		}

		public void OnEnterKey (  )
		{
			// Enter replays the last selected mode through its click handler, so the UI lock and
			// the TimeAttack lock still apply.
			if (GameData.Get().m_selected_game_mode == Type.EGameMode.Normal)
			{
				OnClick_Normal();
			}
			else if (GameData.Get().m_selected_game_mode == Type.EGameMode.TimeAttack)
			{
				OnClick_TimeAttack();
			}
		}

	}
}
