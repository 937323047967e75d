/*
 * Runs the stage-result screen shown after a level ends. When enabled for a game id it has not yet
 * handled, OnEnable pays coins for newly earned stars, raises the saved rating, unlocks the next
 * stage and any character, and saves. It then starts _PlayAnim, which reveals the widgets in timed
 * steps under a UI lock and then chains popups through message-box callbacks. Button handlers
 * leave for the title, gameplay, chapter select, shop or card gashapon, sometimes after an
 * interstitial ad paced by a per-result countdown. Video ads can double the coins or open the free
 * gift panel, once each per result, and OnCoinChanged keeps the shop and card highlights in step
 * with the balance.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CylaNo
{
	/// <summary>
	/// Awake and OnEnable use the serialized references below without null checks, so each one must
	/// be assigned in the scene.
	/// </summary>
	public class PanelResult : MonoBehaviour
	{
		public UIAnimationPlayer	m_ui_anim				= null;
		public UIAnimationPlayer	m_ui_anim_clear			= null;
		public PanelTitle			m_panel_title			= null;
		public PanelFreeGift		m_panel_freegift		= null;
		public PanelShop			m_panel_shop			= null;
		public PanelShop_IAP		m_panel_shop_iap		= null;
		public PanelCardGashapon	m_panel_cardgasha		= null;
		public PanelChapterSelect	m_panel_chapter_select	= null;
		public PanelLevelSelect		m_panel_level_select	= null;
		public PanelGamePlay		m_panel_gameplay		= null;

		public Image				m_image_remove_ads		= null;
		public GameObject			m_panel_coin			= null;
		public GameObject			m_panel_clear			= null;
		public GameObject			m_panel_reward_ad		= null;
		public GameObject			m_image_double_coin		= null;
		public GameObject			m_image_free_gift		= null;
		public GameObject			m_image_character_card	= null;
		public GameObject			m_image_character_reward= null;
		public GameObject			m_image_shop			= null;
		public GameObject			m_image_chapter_select	= null;
		public GameObject			m_image_next_stage		= null;
		public GameObject			m_unable_remove_ads		= null;
		public GameObject			m_unable_double_coin	= null;
		public GameObject			m_unable_free_gift		= null;
		public GameObject			m_unable_next_stage		= null;
		public GameObject			m_unable_character_card	= null;
		public GameObject			m_able_character_card	= null;
		public GameObject			m_shop_focus			= null;
		public Text					m_text_stage			= null;
		public Text					m_text_coin				= null;
		public Text					m_text_reward_stage		= null;
		public Image				m_image_reward_character= null;
		public UIAnimation[]		m_anim_stars			= null;
		public GameObject[]			m_star_backs			= null;
		public GameObject[]			m_star_vfxs				= null;

		/// <summary>
		/// Drops by one for each newly handled result. Once it is zero or below,
		/// IsRequestInterstitialAd can allow an ad. It is reloaded from Setting only when an ad
		/// callback reports true. It is not saved, so it restarts from Setting each time the panel
		/// is created.
		/// </summary>
		private int					m_interstitial_ad_wait_stage		= 0;
		/// <summary>
		/// Drops by one for each newly handled result. At zero or below, OnEnable advances the
		/// background and reloads the counter.
		/// </summary>
		private int					m_world_time_line_wait_stage	= 0;

		/// <summary>
		/// Game id of the last result whose rewards were applied. Starts at -1 so the first enable
		/// is handled. Re-enabling the panel after visiting the shop or gift panel with the same id
		/// skips payout, so coins are not granted twice.
		/// </summary>
		private int					m_stamp_game_id		= -1;
		/// <summary>
		/// Coins earned by this result before any doubling. The double-coin reward adds this amount
		/// again, and the value itself is never changed.
		/// </summary>
		private CryptInt			m_reward_coin		= new CryptInt(0);
		/// <summary>
		/// Once-per-result flags read by OnRewardAdStateChange. They are cleared only when a new
		/// game id is handled.
		/// </summary>
		private bool				m_used_double_coin	= false;
		private bool				m_used_free_coin	= false;
		/// <summary>
		/// Passed to PanelCoin.PlayAnim. It is 3, 5 or 7 for one, two or three newly earned stars,
		/// and 0 when none were earned.
		/// </summary>
		private int					m_split_move_coin	= 0;

		private void Awake()
		{
			// Subscribed for the object's lifetime rather than per enable, so the event still
			// arrives while the panel is hidden. OnCoinChanged ignores it in that case.
			GameSystem.AddGameEvent("OnCoinChanged",			OnCoinChanged);

			// Both reward buttons start dimmed until OnEnable passes the current ad availability
			// to OnRewardAdStateChange.
			m_unable_double_coin.SetActive(true);
			m_unable_free_gift.SetActive(true);
			m_image_double_coin.SetActive(false);
			m_image_free_gift.SetActive(false);

			for (int ii = 0; ii < m_star_vfxs.Length; ++ii)
			{
				m_star_vfxs[ii].SetActive(false);
			}

			// Both countdowns are copied once here and then carry across results.
			m_interstitial_ad_wait_stage = Setting.m_interstitial_ad_wait_stage;
			m_world_time_line_wait_stage = Setting.m_world_time_line_change_wait_stage;
		}

		private void OnDestroy()
		{
			GameSystem.RemoveGameEvent("OnCoinChanged",			OnCoinChanged);
		}

		private void OnRewardAdStateChange(bool ready)
		{
			// Double coin needs ads ready, no earlier use this result, and a nonzero reward,
			// because the reward only re-adds m_reward_coin. Free gift needs only readiness and no
			// earlier use.
			m_unable_double_coin.SetActive(!ready || m_used_double_coin || m_reward_coin.Get() == 0);
			m_unable_free_gift.SetActive(!ready || m_used_free_coin);
		}

		private void OnEnable()
		{
			PanelStar.Get().Deactive();
			PanelCoin.Get().Active();
			PanelCoin.Get().Refresh(true);
			PanelCoin.Get().ActivedPanel = gameObject;

			PanelInitialize.Get().ActiveBackgroundUI(true);

			if (Setting.m_use_music)
				GameSystem.Get().Sound.PlayMusic("gameplay");

			// The card button is dimmed when the gashapon has no actors ready to draw.
			m_unable_character_card.SetActive(m_panel_cardgasha.GetReadyGashaponActors(false) == 0);

			// Everything in this block runs once per game id. Later enables for the same result
			// only refresh the button states at the end of OnEnable.
			if (GameProperty.Get().GameID != m_stamp_game_id)
			{
				m_interstitial_ad_wait_stage--;
				m_world_time_line_wait_stage--;
				if (0 >= m_world_time_line_wait_stage)
				{
					BackgroundManager.Get().ChangeBackground(-1);
					m_world_time_line_wait_stage = Setting.m_world_time_line_change_wait_stage;
				}

				m_stamp_game_id = GameProperty.Get().GameID;
				m_used_double_coin = false;
				m_used_free_coin = false;

				int max_stage = GameSystem.Get().Stage.NumOfStage;
				byte[] ratings = GameData.Get().StageRatings();

				m_text_stage.text = string.Format(GameSystem.Get().L10n.GetText(Setting.m_language, 64), GameProperty.Get().m_stage.Get() + 1);

				// Saved ratings hold stars plus one, with 0 meaning never cleared. A saved 3
				// becomes 2 earned stars, capped at 3, and a saved 0 stays 0.
				int old_rating = ratings[GameProperty.Get().m_stage.Get()];
				if (0 < old_rating)
					old_rating = Mathf.Min(old_rating - 1, 3);
				m_reward_coin.Set(0);
				int count = 0;

				// Only stars above the previous best pay out. With old_rating 1 and a new rating
				// of 3, ii 2 and 3 add m_star_reward_coins[1] and [2], and count ends at 2.
				for (int ii = 1; ii <= GameProperty.Get().m_rating.Get(); ++ii)
				{
					if (old_rating < ii)
					{
						++count;
						m_reward_coin.Set(m_reward_coin.Get() + Setting.m_star_reward_coins[ii - 1].Get());
					}
				}

				m_split_move_coin = 0;
				switch (count)
				{ 
					case 1: m_split_move_coin = 3; break;
					case 2: m_split_move_coin = 5; break;
					case 3: m_split_move_coin = 7; break;
				}

				// The lock state is read before the save below, so the code can later detect
				// whether this clear unlocked time attack.
				var stamp_locked = GameData.Get().IsLockedTimeAttackMode();
				m_text_coin.text = "+ " + m_reward_coin.Get().ToString();

				// Hide everything that _PlayAnim reveals step by step.
				m_text_stage.gameObject.SetActive(false);
				m_panel_clear.SetActive(false);
				m_panel_coin.SetActive(false);
				m_panel_reward_ad.SetActive(false);

				// When three or more stars are gained at once, the screen switches to whichever of
				// double coin and free gift was not shown last time. Any smaller gain shows free
				// gift.
				if (3 <= GameProperty.Get().m_rating.Get() - old_rating)
				{
					if (m_image_free_gift.activeSelf)
					{
						m_image_double_coin.SetActive(true);
						m_image_free_gift.SetActive(false);
					}
					else
					{
						m_image_double_coin.SetActive(false);
						m_image_free_gift.SetActive(true);
					}
				}
				else
				{
					m_image_double_coin.SetActive(false);
					m_image_free_gift.SetActive(true);
				}

				m_image_character_card.SetActive(false);
				m_image_character_reward.SetActive(false);
				m_image_shop.SetActive(false);
				m_image_chapter_select.SetActive(false);
				m_image_next_stage.SetActive(false);

				for (int ii = 0; ii < m_star_backs.Length; ++ii)
				{
					m_star_backs[ii].SetActive(false);
				}

				// Stars held before this run appear at once, and the rest are animated in by
				// _PlayAnim. Effects show only on slots from old_rating onward.
				for (int ii = 0; ii < m_anim_stars.Length; ++ii)
				{
					m_anim_stars[ii].gameObject.SetActive(ii < old_rating);
				}

				for (int ii = 0; ii < m_star_vfxs.Length; ++ii)
				{
					m_star_vfxs[ii].SetActive(ii >= old_rating);
				}

				// The stored rating (stars plus one) is only raised, never lowered.
				if (ratings[GameProperty.Get().m_stage.Get()] < GameProperty.Get().m_rating.Get() + 1)
					ratings[GameProperty.Get().m_stage.Get()] = (byte)(GameProperty.Get().m_rating.Get() + 1);

				// This must run before UnlockedStage advances, because StageUnlockCharacter
				// compares UnlockedStage with the stage just played.
				Type.EActor unlock_actor = StageUnlockCharacter();

				// Only clearing the furthest unlocked stage unlocks the next one. Replaying
				// earlier stages leaves it unchanged.
				if (GameData.Get().UnlockedStage().Get() <= GameProperty.Get().m_stage.Get())
					GameData.Get().UnlockedStage().Set(GameProperty.Get().m_stage.Get() + 1);

				// Marking the actor used stops StageUnlockCharacter from offering it again.
				if (Type.EActor.Unknown != unlock_actor)
					GameData.Get().m_actor_used[(int)unlock_actor] = true;

				// OnClick_NextStage reads this. If NextStage returned the stage just played, it
				// goes to chapter select instead.
				GameData.Get().SelectedStage().Set(GameData.Get().NextStage());
				GameData.Get().m_stage_clear_count.Set(GameData.Get().m_stage_clear_count.Get() + 1);
				// Coins are credited and saved here, before the animation. PlayAnim in _PlayAnim
				// is only visual.
				GameData.Get().m_coin.Set(GameData.Get().m_coin.Get() + m_reward_coin.Get());
				GameData.Get().SaveToFile();
				GameSystem.OnGameEvent("OnCoinChanged");

				var show_timeattack_popup = false;
				// The popup is shown only when this clear changed time attack from locked to
				// unlocked.
				if (stamp_locked && !GameData.Get().IsLockedTimeAttackMode())
				{
					show_timeattack_popup = true;
				}

				// Every button handler returns early while this lock is on. _PlayAnim releases it
				// just before its popups.
				PanelUILock.SetActive(true);
				// Both popup checks run after m_stage_clear_count was incremented, so
				// IsRequestIAPSpecialPack compares against the new count.
				StartCoroutine(_PlayAnim(unlock_actor, show_timeattack_popup, IsRequestIAPSpecialPack(), IsRequestRateUs(), old_rating, GameProperty.Get().m_rating.Get()));

				// Social Record Score
				if (old_rating < GameProperty.Get().m_rating.Get())
				{
					// The score reported is the total of stage ratings for the selected mode. It
					// is sent only when this run improved the stage's rating.
					SocialIntergration social = GameSystem.Get().Social;
					if (null != social && social.IsInitialized && social.IsLoggedIn)
					{
						// For a mode other than Normal or TimeAttack the board id stays empty.
						string leader_board_id = "";
						if (GameData.Get().m_selected_game_mode == Type.EGameMode.Normal)
							leader_board_id = "PocketJump_Normal";
						else if (GameData.Get().m_selected_game_mode == Type.EGameMode.TimeAttack)
							leader_board_id = "PocketJump_TimeAttack";

						social.ReportScore(leader_board_id, GameData.Get().NumOfStageRatings(GameData.Get().m_selected_game_mode),
							(bool result) =>
							{
								if (!result) Debug.LogWarning("PanelResult.OnEnable ( ReportScore Failed )");
							});
					}
				}

				// Groups stages into chapter ranges. If m_chapter_stage_num were 10 and the stage
				// index 23 with 2 stars in Normal mode, the name would be Normal_021-030_Star_2.
				string event_name = string.Format("{0}_{1:D3}-{2:D3}_Star_{3}",
					GameData.Get().m_selected_game_mode.ToString(),
					Setting.m_chapter_stage_num * (GameProperty.Get().m_stage.Get() / Setting.m_chapter_stage_num) + 1,
					Setting.m_chapter_stage_num * (GameProperty.Get().m_stage.Get() / Setting.m_chapter_stage_num + 1),
					GameProperty.Get().m_rating.Get());
				GameSystem.Get().AnalyticsEvent(event_name, new System.Collections.Generic.Dictionary<string, object>() { { "Stage", (GameProperty.Get().m_stage.Get() + 1).ToString() } });
			}

			// These run on every enable, including returns from the shop or gift panel, so
			// highlights and ad buttons match the current balance and used flags.
			OnCoinChanged(null);
			GameSystem.OnGameEvent("RefreshRewardAdState");
			OnRewardAdStateChange(GameSystem.Get().Apptutti.AdsEnabled);
		}

		private void OnDisable()
		{
			// Effects are switched off on exit. On a re-enable for an already handled result they
			// stay off, since only a new result turns them on.
			for (int ii = 0; ii < m_star_vfxs.Length; ++ii)
			{
				m_star_vfxs[ii].SetActive(false);
			}
		}

		private void Update()
		{
			// Each frame while the result screen is active, the player actor receives an Idle user
			// event.
			Player player = GameSystem.Get().Actor.Player;
			if (null != player)
			{
				player.OnUserEvent(Type.EUserEvent.Idle);
			}
		}

		/// <summary>
		/// param is not read. This is also called directly from OnEnable with null.
		/// </summary>
		private void OnCoinChanged(Object param)
		{
			if (!gameObject.activeSelf)
				return;

			// The card button glows when a draw is ready and the balance covers the card cost.
			m_able_character_card.SetActive(0 < m_panel_cardgasha.GetReadyGashaponActors(false) &&
											!(GameData.Get().m_coin.Get() < Setting.m_actor_card_open_coin.Get()));

			// Owning an actor that has never been used highlights the shop on its own and skips
			// the affordability scan.
			if (GameData.Get().GetUsedActorNum() < GameData.Get().GetOwnedActorNum())
			{
				m_shop_focus.SetActive(true);
				return;
			}

			bool focus = false;
			for (int ii = 0; ii < (int)Type.EActor.Num; ++ii)
			{
				// Otherwise the shop is highlighted when any actor with a positive coin price, not
				// yet bought with coins, is affordable.
				if (0 < Setting.m_actor_unlock_coin[ii].Get() && !GameData.Get().m_actor_unlock_with_coin[ii] && GameData.Get().m_coin.Get() >= Setting.m_actor_unlock_coin[ii].Get())
				{
					focus = true;
					break;
				}
			}

			m_shop_focus.SetActive(focus);
		}

		/// <summary>
		/// The waits use real time, so the sequence advances even when Time.timeScale is zero.
		/// m_star_backs needs at least three entries, revealed as index 1, then 0, then 2.
		/// </summary>
		private System.Collections.IEnumerator _PlayAnim(Type.EActor unlock_actor, bool unlock_timeattack_popup, bool iap_special_pack_popup, bool rate_us_popup, int old_rating, int new_rating)
		{
			yield return new WaitForSecondsRealtime(0.1f);

			m_text_stage.gameObject.SetActive(true);

			yield return new WaitForSecondsRealtime(0.1f);

			m_panel_clear.SetActive(true);

			yield return new WaitForSecondsRealtime(0.1f);

			m_star_backs[1].SetActive(true);

			yield return new WaitForSecondsRealtime(0.1f);

			m_star_backs[0].SetActive(true);

			yield return new WaitForSecondsRealtime(0.1f);

			m_star_backs[2].SetActive(true);

			if (old_rating < new_rating)
			{
				for (int ii = 0; ii < m_anim_stars.Length && ii < new_rating; ++ii)
				{
					// Stars already active (those below old_rating) are skipped. Each new star
					// waits 0.2 s, starts its animation, waits one frame, then plays the sound.
					if (!m_anim_stars[ii].gameObject.activeSelf)
					{
						yield return new WaitForSecondsRealtime(0.2f);

						m_anim_stars[ii].gameObject.SetActive(true);
						m_anim_stars[ii].Play("Common_Logo_In");
						yield return null;

						GameSystem.Get().Sound.UI.OnEvent("ui_star_get");
					}
				}
			}

			yield return new WaitForSecondsRealtime(0.2f);

			// With no coin reward, the coin panel stays hidden and only the reward-ad panel
			// appears.
			if (0 < m_reward_coin.Get())
			{
				m_panel_coin.SetActive(true);

				yield return new WaitForSecondsRealtime(0.1f);

				m_panel_reward_ad.SetActive(true);

				yield return new WaitForSecondsRealtime(0.15f);

				PanelCoin.Get().PlayAnim(m_text_coin.gameObject, m_reward_coin.Get(), m_split_move_coin);

				yield return new WaitForSecondsRealtime(0.25f);
			}
			else
			{
				m_panel_reward_ad.SetActive(true);
			}

			yield return new WaitForSecondsRealtime(0.2f);

			bool card_gasha_focus = m_able_character_card.activeSelf;
			m_image_shop.SetActive(true);
			m_image_chapter_select.SetActive(true);

			yield return new WaitForSecondsRealtime(0.05f);

			m_image_next_stage.SetActive(true);

			yield return new WaitForSecondsRealtime(0.5f);

			// The lock is released before any popup, so the message boxes and buttons respond.
			PanelUILock.SetActive(false);

			// Only the first applicable popup opens here. Each popup's callback opens the next one
			// in the same order: actor unlock, time attack, special pack, rate us.
			if (Type.EActor.Unknown != unlock_actor)
			{
				ShowActorUnlockMessage(unlock_actor, unlock_timeattack_popup, iap_special_pack_popup, rate_us_popup);
			}
			else if (unlock_timeattack_popup)
			{
				ShowTimeAttackUnlockMessage(iap_special_pack_popup, rate_us_popup);
			}
			else if (iap_special_pack_popup)
			{
				ShowIAPSpecialPackMessage();
			}
			else if (rate_us_popup)
			{
				ShowRateUsMessage();
			}
		}

		/// <summary>
		/// Picks the unowned actor with the lowest positive unlock level, with the lower index
		/// winning ties. Both out values stay at int.MaxValue and Unknown when none qualifies.
		/// </summary>
		private void GetNextRewardActor(out int out_stage, out Type.EActor out_actor)
		{
			out_stage = int.MaxValue;
			out_actor = Type.EActor.Unknown;

			for (int ii = 0; ii < Setting.ACTOR_NUM; ++ii)
			{
				if (!GameData.Get().IsOwnedActor((Type.EActor)ii) && (0 < Setting.m_actor_unlock_level[ii].Get()) && (Setting.m_actor_unlock_level[ii].Get() < out_stage))
				{
					out_stage = Setting.m_actor_unlock_level[ii].Get();
					out_actor = (Type.EActor)ii;
				}
			}
		}

		private void ShowActorUnlockMessage(Type.EActor unlock_actor, bool unlock_timeattack_popup, bool iap_special_pack_popup, bool rate_us_popup)
		{
			// Continues the chain whichever button closed the actor dialog. Each later popup opens
			// after a 0.5 s UILock.
			System.Action next_action = () =>
			{
				if (unlock_timeattack_popup)
				{
					GameSystem.Get().UILock(0.5f, () =>
					{
						ShowTimeAttackUnlockMessage(iap_special_pack_popup, rate_us_popup);
					});
				}
				else if (iap_special_pack_popup)
				{
					GameSystem.Get().UILock(0.5f, () =>
					{
						ShowIAPSpecialPackMessage();
					});
				}
				else if (rate_us_popup)
				{
					GameSystem.Get().UILock(0.5f, () =>
					{
						ShowRateUsMessage();
					});
				}
			};

			// Integer division groups actor values in tens, so an actor whose value is 23 logs
			// 5_Character_Unlock_2.
			string event_name = string.Format("5_Character_Unlock_{0}", (int)unlock_actor / 10);
			GameSystem.Get().AnalyticsEvent(event_name, new System.Collections.Generic.Dictionary<string, object>() { { "Type", unlock_actor.ToString() } });

			string title_message = string.Format(GameSystem.Get().L10n.GetText(Setting.m_language, 64), GameProperty.Get().m_stage.Get() + 1);
			PanelMessageBox.Get().ShowActor(title_message, GameSystem.Get().L10n.GetText(Setting.m_language, 47), GameSystem.Get().L10n.GetText(Setting.m_language, 71), unlock_actor,
				(bool result) =>
				{
					// Confirming selects the unlocked actor, saves, and broadcasts PlayerChanged
					// before the chain continues.
					if (result)
					{
						GameData.Get().m_selected_actor = unlock_actor;
						GameData.Get().SaveToFile();
						GameSystem.OnGameEvent("PlayerChanged");
					}

					next_action();
				}
			);
		}

		private void ShowTimeAttackUnlockMessage(bool iap_special_pack_popup, bool rate_us_popup)
		{
			// The clear count is bucketed by tens, so 37 clears log Type 3.
			GameSystem.Get().AnalyticsEvent("4_TimeAttack_Unlock", new System.Collections.Generic.Dictionary<string, object>() { { "Type", (GameData.Get().m_stage_clear_count.Get() / 10).ToString() } });
			PanelMessageBox.Get().ShowTimeAttackUnlock(GameSystem.Get().L10n.GetText(Setting.m_language, 59),
				(bool result) =>
				{
					if (iap_special_pack_popup)
					{
						GameSystem.Get().UILock(0.5f, () =>
						{
							ShowIAPSpecialPackMessage();
						});
					}
					else if (rate_us_popup)
					{
						GameSystem.Get().UILock(0.5f, () =>
						{
							ShowRateUsMessage();
						});
					}
				}
			);
		}

		private void ShowIAPSpecialPackMessage()
		{
			PanelMessageBox.Get().ShowIAPSpecialPack(
				(bool result) =>
				{
					string event_name = string.Format("3_IAP_{0}_{1}", Type.EProductID.special_pack_pj.ToString(), result ? "Ok" : "Cancel");
					GameSystem.Get().AnalyticsEvent(event_name, new System.Collections.Generic.Dictionary<string, object>() { { "Type", GameData.Get().m_stage_clear_count.Get().ToString() } });

					if (result)
					{
						// Confirming hands the purchase to the IAP shop panel's product handler.
						m_panel_shop_iap.OnClick_ProductID(Type.EProductID.special_pack_pj, false);
					}
				}
			);
		}

		private void ShowRateUsMessage()
		{
			PanelMessageBox.Get().ShowRateUs(GameSystem.Get().L10n.GetText(Setting.m_language, 30),
				(bool result) =>
				{
					string event_name = string.Format("2_RateUs_{0}", result ? "Ok" : "Cancel");
					GameSystem.Get().AnalyticsEvent(event_name, new System.Collections.Generic.Dictionary<string, object>() { { "Type", GameData.Get().m_stage_clear_count.Get().ToString() } });

					if (result)
					{
						// Rate-us is marked done and saved before the store URL opens, after the
						// click-sound delay.
						GameData.Get().m_rate_us_done = true;
						GameData.Get().SaveToFile();

						GameSystem.Get().UILock(Setting.m_click_sound_wait_time, () =>
						{
							Application.OpenURL(Setting.m_app_url);
						});
					}
				}
			);
		}

		private Type.EActor StageUnlockCharacter()
		{
			// Applies only when the stage just played is the furthest unlocked one. The first
			// actor whose unlock level minus one equals it is returned, so unlock level 5 matches
			// stage index 4. Unknown is returned if that actor was already used.
			if (GameData.Get().UnlockedStage().Get() == GameProperty.Get().m_stage.Get())
			{
				for (int ii = 0; ii < Setting.ACTOR_NUM; ++ii)
				{
					int unlock_stage = Setting.m_actor_unlock_level[ii].Get();

					if (0 < unlock_stage && (GameData.Get().UnlockedStage().Get() == (unlock_stage - 1)))
					{
						if (GameData.Get().m_actor_used[ii])
							return Type.EActor.Unknown;

						return (Type.EActor)ii;
					}
				}
			}

			return Type.EActor.Unknown;
		}

		private bool IsRequestRateUs()
		{
			return false;
		}

		/// <summary>
		/// Offered only when the pack is unowned, IAP is initialized, the product is valid, and the
		/// clear count exactly matches one of the listed counts.
		/// </summary>
		private bool IsRequestIAPSpecialPack()
		{
			if (GameData.Get().m_iap_special_pack)
				return false;

			IAPIntergration iap = GameSystem.Get().IAP;
			if (null == iap || !iap.IsInitialized)
				return false;

			if (!iap.IsValid(Type.EProductID.special_pack_pj.ToString()))
				return false;

			int stage_clear_count = GameData.Get().m_stage_clear_count.Get();
			for (int ii = 0; ii < Setting.m_iap_special_pack_popup_stages.Length; ++ii)
			{
				if (Setting.m_iap_special_pack_popup_stages[ii] == stage_clear_count)
					return true;
			}

			return false;
		}

		/// <summary>
		/// An ad is requested only when the countdown has reached zero or below and GameData allows
		/// ads.
		/// </summary>
		private bool IsRequestInterstitialAd()
		{
			Debug.Log("m_interstitial_ad_wait_stage: " + m_interstitial_ad_wait_stage);
			if (0 < m_interstitial_ad_wait_stage)
				return false;

			Debug.Log("IsRequestInterstitialAd: " + GameData.Get().IsAllowAds().ToString());
			return GameData.Get().IsAllowAds();
		}

		/// <summary>
		/// Logs the ad, fades to the eyecatch color, and waits the fade time plus 0.5 s of real
		/// time. If ads are still allowed, it then shows the interstitial and reports true.
		/// </summary>
		private System.Collections.IEnumerator _ShowInterstitialAd(System.Action<bool> done)
		{
			GameSystem.Get().AnalyticsEvent("1_VideoAd", new System.Collections.Generic.Dictionary<string, object>() { { "Type", "Interstitial" } });
			GameSystem.Get().EyeCatchFade(true, Setting.m_scene_fade_time, Setting.m_eyecatch_color);

			yield return new WaitForSecondsRealtime(Setting.m_scene_fade_time + 0.5f);

			if (GameData.Get().IsAllowAds())
			{
				Debug.Log("Apptutti.InterstitialAd()");
				GameSystem.Get().Apptutti.InterstitialAd();
				done(true);
			}
		}

		/// <summary>
		/// Button Event Handle
		/// </summary>
		public void OnClick_Home()
		{
			// Every handler below returns early while PanelUILock is on, for example during
			// _PlayAnim, an ad transition or a purchase.
			if (PanelUILock.IsActived()) 
				return;
			
			GameSystem.Get().Sound.UI.OnEvent("ui_click");

			if (IsRequestInterstitialAd())
			{
				PanelUILock.SetActive(true);
				GameSystem.Get().Sound.StopMusic();

				// The coroutine runs on GameSystem, so it does not depend on this panel staying
				// active.
				GameSystem.Get().StartCoroutine(_ShowInterstitialAd((bool b) =>
				{
					PanelUILock.SetActive(false);
					// The ad countdown restarts only when the ad callback reports success.
					if (b) m_interstitial_ad_wait_stage = Setting.m_interstitial_ad_wait_stage;

					// Fades back from the eyecatch with a clear color before swapping panels.
					GameSystem.Get().EyeCatchFade(true, Setting.m_scene_fade_time, Color.clear, () =>
					{
						GameSystem.Get().ChangeUI(m_ui_anim, m_panel_title.m_ui_anim, () => { });
					});
				}));
			}
			else
			{
				GameSystem.Get().ChangeUI(m_ui_anim, m_panel_title.m_ui_anim, () => { });
			}
		}

		public void OnClick_RetryStage()
		{
			if (PanelUILock.IsActived()) 
				return;

			GameSystem.Get().Sound.UI.OnEvent("ui_gamestart");

			if (IsRequestInterstitialAd())
			{
				PanelUILock.SetActive(true);
				GameSystem.Get().Sound.StopMusic();

				GameSystem.Get().StartCoroutine(_ShowInterstitialAd((bool b) =>
				{
					PanelUILock.SetActive(false);
					if (b) m_interstitial_ad_wait_stage = Setting.m_interstitial_ad_wait_stage;

					GameSystem.Get().EyeCatchFade(true, Setting.m_scene_fade_time, Color.clear, () =>
					{
						GameSystem.Get().ChangeUI(m_ui_anim, m_panel_gameplay.gameObject, () =>
						{
							PanelInitialize.Get().ActiveBackgroundUI(false);
							// Retry sets SelectedStage back to the stage just played, undoing the
							// NextStage choice made in OnEnable.
							GameData.Get().SelectedStage().Set(GameProperty.Get().m_stage.Get());
							GameSystem.Get().IngameStart();
						});
					});
				}));
			}
			else
			{
				GameSystem.Get().ChangeUI(m_ui_anim, m_panel_gameplay.gameObject, () =>
				{
					PanelInitialize.Get().ActiveBackgroundUI(false);
					GameData.Get().SelectedStage().Set(GameProperty.Get().m_stage.Get());
					GameSystem.Get().IngameStart();
				});
			}
		}

		public void OnClick_Rateus()
		{
			if (PanelUILock.IsActived()) 
				return;

			GameSystem.Get().Sound.UI.OnEvent("ui_click");

			GameData.Get().m_rate_us_done = true;
			GameData.Get().SaveToFile();

			GameSystem.Get().UILock(Setting.m_click_sound_wait_time, () =>
			{
				Application.OpenURL(Setting.m_app_url);
			});
		}

		public void OnClick_NextStage()
		{
			if (PanelUILock.IsActived()) 
				return;

			// SelectedStage equal to the played stage means NextStage found nothing further, so
			// this goes to chapter select instead.
			if (GameData.Get().SelectedStage().Get() == GameProperty.Get().m_stage.Get())
			{
				OnClick_ChapterSelect();
				return;
			}

			GameSystem.Get().Sound.UI.OnEvent("ui_gamestart");

			if (IsRequestInterstitialAd())
			{
				PanelUILock.SetActive(true);
				GameSystem.Get().Sound.StopMusic();

				GameSystem.Get().StartCoroutine(_ShowInterstitialAd((bool b) =>
				{
					PanelUILock.SetActive(false);
					if (b) m_interstitial_ad_wait_stage = Setting.m_interstitial_ad_wait_stage;

					GameSystem.Get().EyeCatchFade(true, Setting.m_scene_fade_time, Color.clear, () =>
					{
						GameSystem.Get().ChangeUI(m_ui_anim, m_panel_gameplay.gameObject, () =>
						{
							PanelInitialize.Get().ActiveBackgroundUI(false);
							// SelectedStage is left as OnEnable set it from NextStage, so
							// IngameStart plays the following stage.
							GameSystem.Get().IngameStart();
						});
					});
				}));
			}
			else
			{
				GameSystem.Get().ChangeUI(m_ui_anim, m_panel_gameplay.gameObject, () =>
				{
					PanelInitialize.Get().ActiveBackgroundUI(false);
					GameSystem.Get().IngameStart();
				});
			}
		}

		public void OnClick_ChapterSelect()
		{
			if (PanelUILock.IsActived()) 
				return;

			GameSystem.Get().Sound.UI.OnEvent("ui_click");

			if (IsRequestInterstitialAd())
			{
				PanelUILock.SetActive(true);
				GameSystem.Get().Sound.StopMusic();

				GameSystem.Get().StartCoroutine(_ShowInterstitialAd((bool b) =>
				{
					PanelUILock.SetActive(false);
					if (b) m_interstitial_ad_wait_stage = Setting.m_interstitial_ad_wait_stage;

					GameSystem.Get().EyeCatchFade(true, Setting.m_scene_fade_time, Color.clear, () =>
					{
						GameSystem.Get().ChangeUI(m_ui_anim, m_panel_chapter_select.m_ui_anim, () =>
						{
							m_panel_chapter_select.Refresh();
						});
					});
				}));
			}
			else
			{
				GameSystem.Get().ChangeUI(m_ui_anim, m_panel_chapter_select.m_ui_anim, () =>
				{
					m_panel_chapter_select.Refresh();
				});
			}
		}

		public void OnClick_CharacterCard()
		{
			if (PanelUILock.IsActived()) 
				return;

			GameSystem.Get().Sound.UI.OnEvent("ui_click");

			GameSystem.Get().ChangeUI(m_ui_anim, m_panel_cardgasha.m_ui_anim, () =>
			{
				// Registers this panel as the return target for both the gashapon and the shop.
				m_panel_cardgasha.From(gameObject, false);
				m_panel_shop.From = gameObject;
			});
		}

		public void OnClick_DoubleCoin()
		{
			if (PanelUILock.IsActived()) 
				return;

			// The dimmed overlay doubles as the availability state set by OnRewardAdStateChange.
			if (m_unable_double_coin.activeSelf) 
				return;

			// The reward comes from the listener's second callback. The first one only logs.
			GameSystem.Get().Apptutti.VideoAd(new com.apptutti.sdk.IAdsListener(() =>
				{
					Debug.Log("double coin video ad load");
				}, () =>
				{
					OnClick_DoubleCoin_Callback(true);
				}));
		}

		private void OnClick_DoubleCoin_Callback(bool result)
		{
			if (result)
			{
				GameSystem.Get().AnalyticsEvent("1_VideoAd", new System.Collections.Generic.Dictionary<string, object>() { { "Type", "DoubleCoin" } });

				m_used_double_coin = true;
				m_unable_double_coin.SetActive(true);

				// Adding m_reward_coin a second time doubles this result's payout.
				GameData.Get().m_coin.Set(GameData.Get().m_coin.Get() + m_reward_coin.Get());
				GameData.Get().SaveToFile();
				GameSystem.OnGameEvent("OnCoinChanged");

				GameSystem.Get().UILock(0.25f, () =>
				{
					PanelCoin.Get().PlayAnim(m_image_double_coin.gameObject, m_reward_coin.Get(), m_split_move_coin);
				});
			}
		}

		public void OnClick_FreeGift()
		{
			if (PanelUILock.IsActived()) 
				return;

			if (m_unable_free_gift.activeSelf) 
				return;

			GameSystem.Get().Apptutti.VideoAd(new com.apptutti.sdk.IAdsListener(() =>
				{
					Debug.Log("free gift video ad load");
				}, () =>
				{
					OnClick_FreeGift_Callback(true);
				}));
		}

		private void OnClick_FreeGift_Callback(bool result)
		{
			if (result)
			{
				GameSystem.Get().AnalyticsEvent("1_VideoAd", new System.Collections.Generic.Dictionary<string, object>() { { "Type", "Spin" } });

				// Because OnEnable keeps the flags for the same game id, the free-gift button
				// stays dimmed when the panel returns from the gift screen.
				m_used_free_coin = true;
				GameSystem.Get().ChangeUI(m_ui_anim, m_panel_freegift.m_ui_anim, () => { });
			}
		}

		public void OnClick_RemoveAds()
		{
			if (PanelUILock.IsActived()) 
				return;

			GameSystem.Get().Sound.UI.OnEvent("ui_click");

			// The purchase starts after the click-sound delay. PanelUILock stays on until
			// OnPurchased clears it.
			GameSystem.Get().UILock(Setting.m_click_sound_wait_time, () =>
			{
				IAPIntergration iap = GameSystem.Get().IAP;
				if (null != iap && iap.IsInitialized)
				{
					PanelUILock.SetActive(true);
					iap.Purchase(Type.EProductID.noads_pj.ToString(), OnPurchased);
				}
			});
		}

		public void OnClick_Shop()
		{
			if (PanelUILock.IsActived()) 
				return;
			
			GameSystem.Get().Sound.UI.OnEvent("ui_click");
			GameSystem.Get().ChangeUI(m_ui_anim, m_panel_shop.m_ui_anim, () =>
			{
				m_panel_shop.From = gameObject;
			});
		}

		public void OnEscKey()
		{
			// Escape behaves like the Home button.
			OnClick_Home();
		}

		public void OnEnterKey()
		{
			// Enter behaves like the Next Stage button.
			OnClick_NextStage();
		}

		private void OnPurchased(bool result, string product_id)
		{
			// Releases the lock set in OnClick_RemoveAds whatever the outcome.
			PanelUILock.SetActive(false);
			GameSystem.Get().AnalyticsEvent(string.Format("3_IAP_{0}", result ? "Success" : "Failed"), new System.Collections.Generic.Dictionary<string, object>() { { "Type", product_id } });

			// Any product id other than no-ads shows the generic message and stops.
			if (!Type.EProductID.noads_pj.ToString().Equals(product_id))
			{
				PanelMessageBox.Get().Show(Type.EMessageBox.Ok, GameSystem.Get().L10n.GetText(Setting.m_language, 23), null);
				return;
			}

			if (result)
			{
				GameData.Get().m_iap_no_ads = true;
				GameData.Get().SaveToFile();

				// Other listeners react to RemoveAds once the flag is saved.
				GameSystem.OnGameEvent("RemoveAds");
			}
			else
			{
				PanelMessageBox.Get().Show(Type.EMessageBox.Ok, GameSystem.Get().L10n.GetText(Setting.m_language, 23), null);
			}
		}
	}
}
