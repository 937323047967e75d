/*
 * Runs a seven-sector free-gift roulette. A click starts a timed spin that speeds up, holds full
 * speed, then slows down, and it lands on a sector chosen before the spin starts. When it stops,
 * that sector's coin reward is added and saved. OnClick_Spin picks the goal and sizes the hold
 * phase, and FixedUpdate advances the three TimeProgress phases and pays out when the last one
 * ends. OnClick_SpinAgain plays a video ad, and its result either resets the wheel for another
 * spin or restores the post-spin buttons. PanelUILock and which buttons are active decide which
 * clicks are accepted.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CylaNo
{
	public class PanelFreeGift : MonoBehaviour
	{
		private const bool m_force_reset_roulette = true;

		public const int m_num_of_item = 7;
		public const int m_spin_speed_max = 720;
		public const int m_spin_keep_count = 1;
		public const int m_spin_in_time = 2;
		public const int m_spin_out_time = 3;

		public UIAnimationPlayer m_ui_anim;
		public UIAnimationPlayer m_ui_anim_spin;
		public UIAnimationPlayer m_ui_anim_spin_again;
		public UIAnimationPlayer m_ui_anim_roulette;

		public PanelResult m_panel_result;

		public Transform m_roulette_tm;
		public Image[] m_image_back;
		public Image m_image_spin;
		public Image m_image_spin_again;
		public GameObject m_unable_spin_again;
		public Text[] m_text_rewards;

		private TimeProgress m_spin_in_tp = new TimeProgress();
		private TimeProgress m_spin_keep_tp = new TimeProgress();
		private TimeProgress m_spin_out_tp = new TimeProgress();

		/// <summary>
		/// Sector the wheel rests on before a spin; a spin turns it clockwise by a whole number of
		/// sectors to reach m_goal_item_id.
		/// </summary>
		private int m_start_item_id;
		private int m_goal_item_id;

		private bool m_spin = false;

		private string[] m_sfx_spin_name = new string[]
		{
			"ui_freegift_spin_0",
			"ui_freegift_spin_1",
			"ui_freegift_spin_2",
		};

		/// <summary>
		/// Cycles 0, 1, 2 so successive sector ticks rotate through the three spin sounds.
		/// </summary>
		private int m_sfx_spin_name_index;

		private void Awake ()
		{
			m_unable_spin_again.SetActive(true);
			// Labels are filled by index from Setting.m_free_gift_reward_coin, so label i shows
			// the coins awarded when the wheel stops on sector i.
			if (m_num_of_item != m_text_rewards.Length)
			{
				Debug.LogError("PanelFreeGift.Awake ( m_num_of_item != m_text_rewards.Length ) : " + m_text_rewards.Length);
			}
			for (int i = 0; i < m_text_rewards.Length; i++)
			{
				m_text_rewards[i].text = Setting.m_free_gift_reward_coin[i].Get().ToString();
			}
		}

		private void OnDestroy ()
		{
		}

		private void OnRewardAdStateChange (bool ready)
		{
			// While this object is active OnClick_SpinAgain ignores clicks, so spin-again needs
			// ads reported as enabled.
			m_unable_spin_again.SetActive(!ready);
		}

		private void OnEnable ()
		{
			PanelStar.Get().Deactive();
			PanelCoin.Get().Active();
			PanelCoin.Get().Refresh(true);
			PanelCoin.Get().ActivedPanel = null;

			PanelInitialize.Get().ActiveBackgroundUI(true);
			GameSystem.Get().Sound.StopMusic();
			GameSystem.OnGameEvent("RefreshRewardAdState", null);
			OnRewardAdStateChange(GameSystem.Get().Apptutti.AdsEnabled);

			// Back buttons stay hidden until a spin finishes; OnClick_Back checks them to refuse
			// leaving before then.
			for (int i =0; i < m_image_back.Length; i++)
			{
				m_image_back[i].gameObject.SetActive(false);
			}

			m_image_spin.gameObject.SetActive(true);
			m_image_spin_again.gameObject.SetActive(false);

			m_spin = false;

			ResetRoulette();
		}

		private void FixedUpdate ()
		{
			if (false == m_spin) { return; }

			// The fixed step is spent across the in, keep and out phases in order, and each
			// phase's overrun (GetOverTime) feeds the next, so one step can cross a phase
			// boundary; leftovers under 0.001 are dropped.
			float angle = 0.0f;
			float left_time = Time.fixedDeltaTime;
			{
				if (0.001f < left_time && m_spin_in_tp.IsValid())
				{
					// Wheel position during spin-in follows speed_max times rate squared, so the
					// angle added is that curve's difference before and after the update; once the
					// phase ends the curve is taken as its full value, so the ramp adds speed_max
					// (720) degrees if the rate starts at 0.
					var current_rate = m_spin_speed_max * (m_spin_in_tp.GetProgressRate() * m_spin_in_tp.GetProgressRate());
					m_spin_in_tp.Update(left_time);

					var after_rate = 0.0f;
					if (m_spin_in_tp.IsValid())
					{
						after_rate = m_spin_speed_max * (m_spin_in_tp.GetProgressRate() * m_spin_in_tp.GetProgressRate());
					}
					else
					{
						after_rate = m_spin_speed_max;
					}
					left_time = m_spin_in_tp.GetOverTime();
					angle += after_rate - current_rate;
				}
				if (0.001f < left_time && m_spin_keep_tp.IsValid())
				{
					m_spin_keep_tp.Update(left_time);
					if (m_spin_keep_tp.IsValid())
					{
						angle += left_time * m_spin_speed_max;
					}
					else
					{
						// Only the part of the step that fell inside the keep phase turns at full
						// speed; the overrun is left for spin-out.
						angle += (left_time - m_spin_keep_tp.GetOverTime()) * m_spin_speed_max;
					}
					left_time = m_spin_keep_tp.GetOverTime();
				}
				if (0.001f < left_time && m_spin_out_tp.IsValid())
				{
					// Mirror of spin-in using the left rate, so the wheel slows and the ramp adds
					// speed_max degrees as the left rate goes from 1 to 0.
					var current_rate = m_spin_speed_max * (m_spin_out_tp.GetLeftRate() * m_spin_out_tp.GetLeftRate());
					{
						m_spin_out_tp.Update(left_time);
						var after_rate = m_spin_speed_max * (m_spin_out_tp.GetLeftRate() * m_spin_out_tp.GetLeftRate());
						angle += current_rate - after_rate;
					}
				}

				var euler = m_roulette_tm.localEulerAngles;
				float item_area = 360.0f / m_num_of_item;
				// Adding half a sector then truncating rounds the angle to the nearest sector:
				// item_area is 360/7 ≈ 51.43, so z = 30 gives (30 + 25.71) / 51.43 ≈ 1.08, sector
				// 1. A change of sector plays one tick sound.
				int old_item_id = (int)((euler.z + item_area * 0.5f) / item_area);
				// Subtracting turns the wheel clockwise, lowering the sector index.
				euler.z -= angle;
				int new_item_id = (int)((euler.z + item_area * 0.5f) / item_area);
				if (old_item_id != new_item_id)
				{
					GameSystem.Get().Sound.UI.OnEvent(m_sfx_spin_name[m_sfx_spin_name_index]);
					m_sfx_spin_name_index = (m_sfx_spin_name_index + 1) % m_sfx_spin_name.Length;
				}
				m_roulette_tm.localEulerAngles = euler;
			}

			if (false == m_spin_out_tp.IsValid())
			{
				const float item_area = 360.0f / m_num_of_item;
				// The modulo folds angles near 360 back to sector 0: z = 350 gives (350 + 25.71) /
				// 51.43 ≈ 7.3, and 7 % 7 = 0.
				int item_index = (int)((m_roulette_tm.localEulerAngles.z + item_area * 0.5f) / item_area) % m_num_of_item;
				GameData.Get().m_coin.Set(GameData.Get().m_coin.Get() + Setting.m_free_gift_reward_coin[item_index].Get());
				// Coins are saved at once, before any animation, so the reward is stored even if
				// the panel is left right away.
				GameData.Get().SaveToFile();
				GameSystem.OnGameEvent("OnCoinChanged", null);
				GameSystem.Get().Sound.UI.OnEvent("ui_freegift_get");
				PanelCoin.Get().PlayAnim(m_roulette_tm.gameObject, Setting.m_free_gift_reward_coin[item_index].Get(), 0);

				m_spin = false;

				// The landed sector becomes the start for counting sectors on a further spin.
				m_start_item_id = m_goal_item_id = item_index;

				// The lock is held until the spin-again button's enter animation ends; back and
				// spin-again become usable then.
				PanelUILock.SetActive(true);
				for (int i = 0; i < m_image_back.Length; i++)
				{
					m_image_back[i].gameObject.SetActive(true);
				}
				m_image_spin_again.gameObject.SetActive(true);

				m_ui_anim_spin_again.OnEnter(()=>
				{
					PanelUILock.SetActive(false);
				});
			}
		}

		private void ResetRoulette ()
		{
			// Start and goal are set to the same random sector and the wheel is snapped to that
			// sector's angle.
			m_start_item_id = m_goal_item_id = Random.Range(0, m_num_of_item);
			var euler = m_roulette_tm.localEulerAngles;
			euler.z = (360.0f / m_num_of_item) * (m_start_item_id);
			m_roulette_tm.localEulerAngles = euler;

		}

		public void OnClick_Back ()
		{
			if (PanelUILock.IsActived()) { return; }
			for (int i =0; i < m_image_back.Length; i++)
			{
				// Leaving is allowed only when every back image is shown, which happens after a
				// spin ends or after a failed ad.
				if (false == m_image_back[i].gameObject.activeSelf) { return; }
			}

			GameSystem.Get().Sound.UI.OnEvent("ui_click");
			GameSystem.Get().ChangeUI(m_ui_anim, m_panel_result.m_ui_anim, ()=>
			{
			});
		}

		public void OnClick_Spin ()
		{
			if (PanelUILock.IsActived()) { return; }

			// The spin button's visibility doubles as the can-spin state; it is hidden once the
			// spin begins.
			if (false == m_image_spin.gameObject.activeSelf) { return; }

			GameSystem.Get().Sound.UI.OnEvent("ui_freegift_click");
			PanelUILock.SetActive(true);
			m_ui_anim_spin.OnLeave(()=>
			{
				m_image_spin.gameObject.SetActive(false);

				m_spin = true;

				m_spin_in_tp.Init(m_spin_in_time);
				m_spin_out_tp.Init(m_spin_out_time);

				// The first free gift ever lands on a fixed sector from Setting; later ones come
				// from Setting.GetFreeGiftReward.
				if (false == GameData.Get().m_freegift_get)
				{
					GameData.Get().m_freegift_get = true;
					m_goal_item_id = Setting.m_free_gift_reward_first_spin.Get();
				}
				else
				{
					m_goal_item_id = Setting.GetFreeGiftReward();
				}

				var need_time = 0.5f;

				// keep_item_num is (start − goal) mod 7, the clockwise steps from start to goal;
				// the do-while finds it when goal is above start. Example: start 2, goal 5 gives 5
				// + 4 = 9, 9 % 7 = 2, so 4.
				int keep_item_num=0;
				{
					if (m_goal_item_id < m_start_item_id)
					{
						keep_item_num = m_start_item_id - m_goal_item_id;
					}
					else if ( m_goal_item_id > m_start_item_id )
					{
						do
						{
							keep_item_num++;
						}
						while (((m_goal_item_id + keep_item_num) % m_num_of_item) != m_start_item_id);
					}
				}
				// At 720°/s, 0.5 s is one full turn and 0.5·k/7 s is exactly k sectors. With both
				// ramps adding 720° each, the total is five turns plus k sectors, so the wheel
				// stops on the goal. The jitter is at most 0.5·0.4/7 s ≈ 20.6°, under the 25.7°
				// half sector, so it shifts the stop point without changing the sector.
				need_time += 0.5f * (keep_item_num/7.0f);
				need_time += 0.5f * (Random.Range(-0.4f, 0.4f) / m_num_of_item);

				m_spin_keep_tp.Init(need_time);
			});
		}

		public void OnClick_SpinAgain ()
		{
			if (PanelUILock.IsActived()) { return; }

			if (false == m_image_spin_again.gameObject.activeSelf) { return; }

			if (m_unable_spin_again.activeSelf) { return; }

			PanelUILock.SetActive(true);
			m_ui_anim_spin_again.OnLeave(()=>
			{
				PanelUILock.SetActive(false);
				// The post-spin buttons are hidden while the ad plays; OnClick_SpinAgain_Callback
				// restores them if the ad fails.
				for (int i =0; i < m_image_back.Length; i++)
				{
					m_image_back[i].gameObject.SetActive(false);
				}
				m_image_spin_again.gameObject.SetActive(false);

				// The listener's first callback only logs; the second reports success and the
				// third failure to OnClick_SpinAgain_Callback.
				GameSystem.Get().Apptutti.VideoAd(new com.apptutti.sdk.IAdsListener(()=>
				{
					{
						Debug.Log("spin again coin video ad load");
					}
				},
				()=>
				{
					OnClick_SpinAgain_Callback(true);
				},
				()=>
				{
					OnClick_SpinAgain_Callback(false);
				})
				);
			});
		}

		private void OnClick_SpinAgain_Callback (bool result)
		{
			PanelUILock.SetActive(false);
			if (result)
			{
				GameSystem.Get().AnalyticsEvent("1_VideoAd", new Dictionary<string, object>{
					{"Type", "SpinAgain"}
				});

				// After a 0.5 s GameSystem lock, the roulette animates out, is reset to a new
				// random sector while hidden, animates back in, and the spin button returns;
				// PanelUILock stays on through the whole chain.
				GameSystem.Get().UILock(0.5f, ()=>
				{
					PanelUILock.SetActive(true);

					m_ui_anim_roulette.OnLeave(()=>
					{
						ResetRoulette();
						m_ui_anim_roulette.OnEnter(()=>
						{
							m_image_spin.gameObject.SetActive(true);
							m_ui_anim_spin.OnEnter(()=>
							{
								PanelUILock.SetActive(false);
							});
						});
					});
				});
			}
			else
			{
				// Failure restores the post-spin state, so the player can still leave or try
				// spin-again.
				PanelUILock.SetActive(true);
				for (int i =0; i < m_image_back.Length; i++)
				{
					m_image_back[i].gameObject.SetActive(true);
				}
				m_image_spin_again.gameObject.SetActive(true);
				m_ui_anim_spin_again.OnEnter(()=>
				{
					PanelUILock.SetActive(false);
				});
			}
		}

		public void OnEscKey ()
		{
			OnClick_Back();
		}

		public void OnEnterKey ()
		{
			// Enter presses whichever of the spin or spin-again buttons is visible; spin takes
			// precedence.
			if (m_image_spin.gameObject.activeSelf) { OnClick_Spin(); }

			else if (m_image_spin_again.gameObject.activeSelf) { OnClick_SpinAgain(); }

		}
	}
}
