/*
 * Runs a paid card draw: a start click spends coins, plays a capsule machine animation, then draws
 * up to three distinct ready actor types weighted by configured chances and reveals one card panel
 * per draw. When From sets the daily-reward flag before the panel is enabled, OnEnable starts the
 * same draw at once, without charging, and a random coin bonus is added. OnClick_Start and the
 * daily-reward path hold PanelUILock during the sequence, and the coroutine releases it once the
 * close button is shown. GetReadyGashaponActors fills and shuffles the shared chance table, and
 * OpenCard then draws from it in place.
 */
namespace CylaNo {
	using UnityEngine;
	using UnityEngine.UI;
	
	public class PanelCardGashapon : MonoBehaviour {
		public UIAnimationPlayer m_ui_anim;
		public UIAnimationPlayer m_ui_anim_start;
		public PanelShop m_panel_shop;
		public Text m_text_coin;
		public Image m_image_back;
		public Image m_image_close;
		public Image m_image_start;
		public GameObject m_unable_start;
		public GameObject m_panel_gashapon;
		public GameObject m_panel_card;
		public GameObject m_panel_coin;
		public Text m_text_daily_reward_coin;
		public Animation m_anim_gashapon;
		public GameObject m_vfx_gashapon;
		public PanelCharacter[] m_panel_characters;
		
		private GameObject m_from_panel;
		private bool m_from_daily_reward = false;
		/// <summary>
		/// Maximum cards per draw; it sizes every per-card array and selects the x-offset layout in
		/// _GashaponStart.
		/// </summary>
		private const int m_open_card_kind = 3;
		private int[] m_card_offset_pos = new int[m_open_card_kind];
		/// <summary>
		/// Pairs an actor type with its draw weight; only the front entries of m_card_chance_prop,
		/// one per ready actor, are meaningful after a fill.
		/// </summary>
		public class CardChanceProp {
			public Type.EActor m_type = Type.EActor.Unknown;
			public int m_chance = 0;
		}
		private CardChanceProp[] m_card_chance_prop = new CardChanceProp[Type.EActorCount];
		/// <summary>
		/// Gives every slot an instance, so later field writes and swaps never meet a null entry.
		/// </summary>
		public PanelCardGashapon() {
			for (int ii = 0; ii < m_card_chance_prop.Length; ++ii) {
				m_card_chance_prop[ii] = new CardChanceProp();
			}
		}
		private Type.EActor[] m_open_type = new Type.EActor[m_open_card_kind] { 
			Type.EActor.Unknown, Type.EActor.Unknown, Type.EActor.Unknown 
		};
		/// <summary>
		/// Cards credited per drawn slot; OpenCard sets each to 1.
		/// </summary>
		private int[] m_open_card = new int[m_open_card_kind];
		/// <summary>
		/// Per-card reveal delay, used to stagger card activation.
		/// </summary>
		private float[] m_open_card_wait_time = new float[m_open_card_kind];
		/// <summary>
		/// Captured in Awake and restored when cards were drawn; with no cards the coin panel is
		/// centered at zero instead.
		/// </summary>
		private Vector3 m_panel_coin_origin_pos = Vector3.zero;
		
		private void Awake() {
			GameSystem.AddGameEvent("OnCoinChanged", OnCoinChanged);
			m_text_coin.text = Setting.m_actor_card_open_coin.Get().ToString();
			m_panel_coin_origin_pos = m_panel_coin.transform.localPosition;
		}
		private void OnDestroy() {
			GameSystem.RemoveGameEvent("OnCoinChanged", OnCoinChanged);
		}
		private void OnEnable() {
			PanelStar.Get().Deactive();
			PanelCoin.Get().Active();
			PanelCoin.Get().Refresh(true);
			PanelCoin.Get().ActivedPanel = this.gameObject;
			PanelInitialize.Get().ActiveBackgroundUI(true);
			GameSystem.Get().Sound.StopMusic();
			// The blocking overlay is shown whenever coins are below the price, and OnClick_Start
			// refuses to run while it is active.
			m_unable_start.SetActive(GameData.Get().m_coin.Get() < Setting.m_actor_card_open_coin.Get());
			m_panel_card.SetActive(false);
			m_panel_coin.SetActive(false);
			m_vfx_gashapon.SetActive(false);
			for (int ii=0; ii<m_panel_characters.Length; ++ii) {
				m_panel_characters[ii].gameObject.SetActive(false);
			}
			// Daily-reward entry hides the machine and all buttons and starts the draw with no
			// coin charge; input is locked once the enter animation finishes, and the coroutine
			// unlocks it at its end.
			if (m_from_daily_reward) {
				m_panel_gashapon.SetActive(false);
				m_image_back.gameObject.SetActive(false);
				m_image_close.gameObject.SetActive(false);
				m_image_start.gameObject.SetActive(false);
				StartCoroutine(_GashaponStart(0f));
				m_ui_anim.ExtraDoneAction(delegate() { PanelUILock.SetActive(true); });
			} else {
				m_panel_gashapon.SetActive(true);
				m_image_back.gameObject.SetActive(true);
				m_image_close.gameObject.SetActive(false);
				// Start is offered only if at least one actor is ready to draw.
				m_image_start.gameObject.SetActive((0 < GetReadyGashaponActors()));
				m_anim_gashapon.Play("Gasha_idle");
			}
		}
		/// <summary>
		/// Must be called before the panel is enabled, since OnEnable reads the flag and
		/// OnClick_Back returns to the stored panel.
		/// </summary>
		public void From(GameObject from, bool from_daily_reward) {
			m_from_panel = from;
			m_from_daily_reward = from_daily_reward;
		}
		/// <summary>
		/// Ignores changes while hidden; OnEnable recomputes the overlay anyway.
		/// </summary>
		private void OnCoinChanged(UnityEngine.Object param) {
			if (!this.gameObject.activeSelf) {
				return;
			}
			m_unable_start.SetActive(GameData.Get().m_coin.Get() < Setting.m_actor_card_open_coin.Get());
		}
		public void OnClick_Back() {
			if (PanelUILock.IsActived()) {
				return;
			}
			// Back is accepted only while the back or close button is visible, so it cannot
			// interrupt a draw in progress.
			if (!m_image_back.gameObject.activeSelf &&
				!m_image_close.gameObject.activeSelf) {
				return;
			}
			GameSystem.Get().Sound.UI.OnEvent("ui_click");
			if (m_from_panel == m_panel_shop.gameObject) {
				m_panel_shop.ActiveCharacterTab(false);
			}
			GameSystem.Get().ChangeUI(m_ui_anim, m_from_panel.GetComponent<UIAnimationPlayer>(), delegate() {
			});
		}
		public void OnClick_Start() {
			if (PanelUILock.IsActived()) {
				return;
			}
			if (!m_image_start.gameObject.activeSelf) {
				return;
			}
			if (m_unable_start.gameObject.activeSelf) {
				return;
			}
			if (GameData.Get().m_coin.Get() < Setting.m_actor_card_open_coin.Get()) {
				return;
			}
			GameSystem.Get().Sound.UI.OnEvent("ui_gashapon_click");
			PanelUILock.SetActive(true);
			// Once the start animation has left, the panel chooses its re-entry animation: the
			// start group's if the back button is still showing (first draw from idle), otherwise
			// the whole panel's (a repeat draw after close appeared).
			m_ui_anim_start.OnLeave(delegate() {
				UIAnimationPlayer ui_anim = null;
				if (m_image_back.gameObject.activeSelf) {
					ui_anim = m_ui_anim_start;
				} else {
					ui_anim = m_ui_anim;
				}
				for (int ii=0; ii<m_panel_characters.Length; ++ii) {
					m_panel_characters[ii].gameObject.SetActive(false);
				}
				m_image_back.gameObject.SetActive(false);
				m_image_close.gameObject.SetActive(false);
				m_image_start.gameObject.SetActive(false);
				m_panel_card.SetActive(false);
				m_vfx_gashapon.SetActive(false);
				ui_anim.OnEnter(delegate() {
					// Coins are deducted only after the enter animation, then saved and broadcast
					// so the overlay and coin display update.
					GameData.Get().m_coin.Set(GameData.Get().m_coin.Get() - Setting.m_actor_card_open_coin.Get());
					GameData.Get().SaveToFile();
					GameSystem.OnGameEvent("OnCoinChanged");
					PanelCoin.Get().Refresh(true);
					PanelUILock.SetActive(true);
					StartCoroutine(_GashaponStart(0f));
					GameSystem.Get().AnalyticsEvent("6_UseCoin", new System.Collections.Generic.Dictionary<string, object>() {
						{ "Type", "CardGrahspon" }
					});
				});
			});
		}
		/// <summary>
		/// Timeline: machine start, opening effect, white flash fade, then draw, credit and save,
		/// then staggered card reveals, then the coin bonus or start button, and finally close plus
		/// unlock. All waits use realtime, so time scale does not stretch them.
		/// </summary>
		private System.Collections.IEnumerator _GashaponStart(float wait_time) {
			yield return new WaitForSecondsRealtime(wait_time);
			m_panel_gashapon.SetActive(true);
			m_anim_gashapon.Play("Gasha_start");
			yield return null;
			GameSystem.Get().Sound.UI.OnEvent("ui_gashapon_start");
			yield return new WaitForSecondsRealtime(0.7f);
			m_vfx_gashapon.SetActive(true);
			yield return null;
			GameSystem.Get().Sound.UI.OnEvent("ui_gashapon_open");
			yield return new WaitForSecondsRealtime(0.8f);
			GameSystem.Get().EyeCatchFade(true, 0f, Color.white);
			yield return new WaitForSecondsRealtime(Setting.m_scene_fade_time);
			GameSystem.Get().EyeCatchFade(true, Setting.m_scene_fade_time, Color.clear);
			yield return null;
			GameSystem.Get().Sound.UI.OnEvent("ui_gashapon_get");
			GameSystem.Get().Vibrate(0.05f);
			int open_num = OpenCard();
			// Layout by count: three cards sit at x -300, 0 and 300, two at -200 and 200, and one
			// at 0.
			if (m_open_card_kind == open_num) {
				m_card_offset_pos[0] = -300;
				m_card_offset_pos[1] = 0;
				m_card_offset_pos[2] = 300;
			} else if (2 == open_num) {
				m_card_offset_pos[0] = -200;
				m_card_offset_pos[1] = 200;
				m_card_offset_pos[2] = 0;
			} else {
				m_card_offset_pos[0] = 0;
				m_card_offset_pos[1] = 0;
				m_card_offset_pos[2] = 0;
			}
			float ui_move_dur_time = 0.25f;
			for (int ii=0; ii<open_num; ++ii) {
				Vector3 pos = m_panel_characters[ii].transform.localPosition;
				pos.x = m_card_offset_pos[ii];
				m_panel_characters[ii].transform.localPosition = pos;
				m_panel_characters[ii].Actor = m_open_type[ii];
				m_panel_characters[ii].Refresh();
				if (Type.EActor.Unknown != m_open_type[ii]) {
					int actor_id = (int)m_open_type[ii];
					// Credit is capped at the unlock requirement; for example, with a cap of 10
					// and 9 held, adding 1 gives 10, and with 10 held it stays 10.
					GameData.Get().m_actor_card_num[actor_id].Set(Mathf.Min(Setting.m_actor_unlock_card_num[actor_id].Get(), GameData.Get().m_actor_card_num[actor_id].Get() + m_open_card[ii]));
				}
				// Each delay is the open animation's returned length plus the 0.25 s move time.
				m_open_card_wait_time[ii] = m_panel_characters[ii].PlayOpenAnim(ui_move_dur_time);
				m_open_card_wait_time[ii] += ui_move_dur_time;
			}
			int daily_reward_coin = 0;
			if (m_from_daily_reward) {
				// Bonus is a uniformly random entry of the daily table, added before the save so
				// it persists together with the cards.
				daily_reward_coin = Setting.m_daily_reward_coin[Random.Range(0, Setting.m_daily_reward_coin.Length)].Get();
				GameData.Get().m_coin.Set( GameData.Get().m_coin.Get() + daily_reward_coin );
			}
			GameData.Get().SaveToFile();
			m_unable_start.SetActive(GameData.Get().m_coin.Get() < Setting.m_actor_card_open_coin.Get());
			m_panel_gashapon.SetActive(false);
			m_panel_card.SetActive(true);
			// Each card is activated and then waited on for its own delay, so the reveals come one
			// after another.
			for (int ii=0; ii<open_num; ++ii) {
				m_panel_characters[ii].gameObject.SetActive(true);
				yield return new WaitForSecondsRealtime(m_open_card_wait_time[ii]);
			}
			yield return new WaitForSecondsRealtime(Setting.m_scene_fade_time);
			if (m_from_daily_reward) {
				m_text_daily_reward_coin.text = "+ " + daily_reward_coin.ToString();
				if (0 < open_num) {
					m_panel_coin.transform.localPosition = m_panel_coin_origin_pos;
				} else {
					m_panel_coin.transform.localPosition = Vector3.zero;
				}
				m_panel_coin.SetActive(true);
				yield return new WaitForSecondsRealtime(0.25f);
				PanelCoin.Get().PlayAnim(m_panel_coin, daily_reward_coin);
				yield return new WaitForSecondsRealtime(0.5f);
			} else {
				m_image_start.gameObject.SetActive((0 < GetReadyGashaponActors()));
			}
			m_image_close.gameObject.SetActive(true);
			PanelUILock.SetActive(false);
		}
		/// <summary>
		/// Counts actor types that report ready. With fill_chance_prop it also writes them
		/// compactly into the front of the chance table with their weights, then shuffles those
		/// entries by swapping each position with a random one in range.
		/// </summary>
		public int GetReadyGashaponActors(bool fill_chance_prop=false) {
			int num_of_actor = 0;
			for (int ii=0; ii<Type.EActorCount; ++ii) {
				if (GameData.Get().IsReadyGashapon((Type.EActor)ii)) {
					if (fill_chance_prop) {
						m_card_chance_prop[num_of_actor].m_type = (Type.EActor)ii;
						m_card_chance_prop[num_of_actor].m_chance = Setting.m_actor_card_gashapon_chance[ii].Get();
					}
					++num_of_actor;
				}
			}
			if (fill_chance_prop && 1 < num_of_actor) {
				for (int ii=0; ii<num_of_actor; ++ii) {
					int rand_id = UnityEngine.Random.Range(0, num_of_actor);
					CardChanceProp prop = m_card_chance_prop[ii];
					m_card_chance_prop[ii] = m_card_chance_prop[rand_id];
					m_card_chance_prop[rand_id] = prop;
				}
			}
			return num_of_actor;
		}
		private int OpenCard() {
			int num_of_actor = GetReadyGashaponActors(true);
			// Zero when nobody is ready, in which case no cards are shown.
			int open_num = Mathf.Min(m_open_card_kind, num_of_actor);
			// Weighted draw without replacement: sum the weights of entries ii onward, pick a
			// random value below the total, and walk subtracting weights. For weights 5, 3 and 2
			// with rand 6: 6 is not below 5, leaving 1; 1 is below 3, so the second entry wins.
			// Swapping it into slot ii removes it from later draws.
			for (int ii=0; ii<open_num; ++ii) {
				int total = 0;
				for (int jj=ii; jj<num_of_actor; ++jj) {
					total += m_card_chance_prop[jj].m_chance;
				}
				int rand = UnityEngine.Random.Range(0, total);
				// Fallback when the walk finds nothing, such as when every remaining weight is
				// zero.
				int pick = num_of_actor - 1;
				for (int jj=ii; jj<num_of_actor; ++jj) {
					if (rand < m_card_chance_prop[jj].m_chance) {
						pick = jj;
						break;
					}
					rand -= m_card_chance_prop[jj].m_chance;
				}
				CardChanceProp prop = m_card_chance_prop[ii];
				m_card_chance_prop[ii] = m_card_chance_prop[pick];
				m_card_chance_prop[pick] = prop;
				m_open_type[ii] = m_card_chance_prop[ii].m_type;
				m_open_card[ii] = 1;
			}
			return open_num;
		}
		/// <summary>
		/// Keys route through the click handlers, so the same lock and visibility guards apply.
		/// </summary>
		public void OnEscKey() {
			OnClick_Back();
		}
		public void OnEnterKey() {
			OnClick_Start();
		}
	}
}
