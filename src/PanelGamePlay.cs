/*
 * Runs the in-game HUD for one stage attempt. It turns keyboard arrows or the on-screen left and
 * right triggers into a direction event that Update forwards to the player each frame. In
 * time-attack mode it also counts down the clock and forces a death when time runs out. Handlers
 * registered in Awake respond to star pickups, reaching the goal, death animations and behaviour
 * changes. They swap the move, fire and stop keys, restart the stage, or hand off to the result
 * panel. PanelUILock acts as a shared gate: once the goal locks it, most input and trigger
 * handlers return early.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using UnityEngine.EventSystems;
using UnityEngine.UI;
using static CylaNo.Type;


namespace CylaNo
{
public class PanelGamePlay : MonoBehaviour
{
// editor properties
public UIAnimationPlayer m_ui_anim;
public UIAnimationPlayer m_ui_anim_panel_message;

public PanelTitle m_panel_title = null;
public PanelResult m_panel_result = null;
public Image m_image_curtain = null;
public UITrigger m_trigger_left;
public UITrigger m_trigger_right;
public Text m_text_stage;
public Text m_text_message;
public Image m_image_stage_skip = null;
public GameObject m_unable_stage_skip = null;
public GameObject m_time_attack_clock = null;
public Text m_text_time_left_u;
public Text m_text_time_left_l;
public Image m_image_time_left;
public GameObject m_move_key;
public GameObject m_fire_key;
public GameObject m_stop_key;
public UITrigger m_trigger_move_left;
public UITrigger m_trigger_move_right;
public GameObject[] m_stars = null;
public UIMove[] m_stars_move = null;
public GameObject[] m_star_vfxs = null;

// private properties
EUserEvent m_user_input = EUserEvent.Idle;
/// <summary>
/// World point that the clear curtain is centred on. OnTriggerGoal sets it halfway between the goal
/// block and the player in z, at the block's height.
/// </summary>
Vector3 m_curtain_focus_pos = Vector3.zero;

UITrigger m_trigger;
/// <summary>
/// Original delay of each enable event on this panel's UITrigger, so OnEnable can restore it before
/// any quick-start shortening.
/// </summary>
float[] m_trigger_delays;
bool m_quick_start;
/// <summary>
/// Ends up as the smallest enable-event delay, capped at 0.5. For delays 0.8 and 1.5 it stays 0.5,
/// and a quick start runs them at 0.3 and 1.0.
/// </summary>
float m_quick_start_delay = 0.5f;

/// <summary>
/// Seconds left in time attack. It is float.MaxValue in other modes, so it never runs out, and a
/// negative value means the time is over.
/// </summary>
float m_left_time = 0f;


/// <summary>
/// Compared against the player's active behaviour NameHash in OnPlayerBehaviourChange to choose
/// which action key is shown.
/// </summary>
int ms_fire_ready_behaviour_hash = "fire_ready".GetHashCode();
int ms_fire_behaviour_hash = "fire".GetHashCode();
int ms_zipline_a_behaviour_hash = "zipline_a".GetHashCode();

/// <summary>
/// While true, every call that sets m_unable_stage_skip hides that object.
/// </summary>
bool m_always_stage_skip = true;


/// <summary>
/// Awake runs once, so the delays it captures are the untouched values that every later OnEnable
/// restores.
/// </summary>
void Awake()
{
	m_trigger = GetComponent<UITrigger>();
	m_trigger_delays = new float[m_trigger.m_enable_events.Count];

	for(int i = 0; i < m_trigger_delays.Length; ++i)
	{
		m_trigger_delays[i] = m_trigger.m_enable_events[i].m_delay;

		if(m_quick_start_delay > m_trigger.m_enable_events[i].m_delay)
		{
			m_quick_start_delay = m_trigger.m_enable_events[i].m_delay;
		}
	}

	GameSystem.AddGameEvent("TriggerStar", OnTriggerStar);
	GameSystem.AddGameEvent("TriggerGoal", OnTriggerGoal);
	GameSystem.AddGameEvent("PlayerDeadAnimBegin", OnPlayerDeadAnimBegin);
	GameSystem.AddGameEvent("PlayerDeadAnimEnd", OnPlayerDeadAnimEnd);
	GameSystem.AddGameEvent("PlayerGoalAnimEnd", OnPlayerGoalAnimEnd);
	GameSystem.AddGameEvent("PlayerBehaviourChange", OnPlayerBehaviourChange);
}


void OnDestroy()
{
	GameSystem.RemoveGameEvent("TriggerStar", OnTriggerStar);
	GameSystem.RemoveGameEvent("TriggerGoal", OnTriggerGoal);
	GameSystem.RemoveGameEvent("PlayerDeadAnimBegin", OnPlayerDeadAnimBegin);
	GameSystem.RemoveGameEvent("PlayerDeadAnimEnd", OnPlayerDeadAnimEnd);
	GameSystem.RemoveGameEvent("PlayerGoalAnimEnd", OnPlayerGoalAnimEnd);
	GameSystem.RemoveGameEvent("PlayerBehaviourChange", OnPlayerBehaviourChange);
}


void OnEnable()
{
	GameCamera.Get().Render(true);

	if(false == m_quick_start)
		GameCamera.Get().OnGamePlayEnter();

	BackgroundManager.Get().SetActiveLight(true);
	PanelStar.Get().Deactive();
	PanelCoin.Get().Deactive();
	PanelCoin.Get().ActivedPanel = null;
	PanelInitialize.Get().ActiveBackgroundUI(false);

	if(true == Setting.m_use_music)
		GameSystem.Get().Sound.PlayMusic("gameplay", true, false, 1f);

	// Each delay is first reset from the cached copy, so repeated quick starts never subtract
	// twice. The quick-start flag is used once here and then cleared.
	for(int i = 0; i < m_trigger_delays.Length; ++i)
	{
		m_trigger.m_enable_events[i].m_delay = m_trigger_delays[i];

		if(true == m_quick_start)
			m_trigger.m_enable_events[i].m_delay -= m_quick_start_delay;
	}

	m_quick_start = false;

	m_user_input = EUserEvent.Idle;
	m_text_stage.text = string.Format(GameSystem.Get().L10n.GetText(Setting.m_language, LocalTextKey.StageNumberTitle), GameProperty.Get().m_stage.Get() + 1);
	// The skip button appears only when the current stage has no rating yet.
	m_image_stage_skip.gameObject.SetActive((0 == GameData.Get().StageRatings()[GameProperty.Get().m_stage.Get()]));
	m_unable_stage_skip.SetActive(!m_always_stage_skip);

	m_image_curtain.gameObject.SetActive(false);
	m_text_message.gameObject.SetActive(false);
	m_ui_anim_panel_message.gameObject.SetActive(false);

	if(EGameMode.TimeAttack == GameData.Get().m_selected_game_mode)
	{
		m_left_time = GameSystem.Get().Stage.ActivedStage.m_time_limit;

		m_time_attack_clock.SetActive(true);
		m_text_time_left_u.gameObject.SetActive(true);
		m_text_time_left_l.gameObject.SetActive(true);
		m_image_time_left.fillAmount = 1f;
		// Splits the time into whole seconds and hundredths. For example, 12.345 shows as "12" and
		// ".34".
		int s = (int)(m_left_time);
		int c = (int)((m_left_time - (float)s) * 100f);
		m_text_time_left_u.text = string.Format("{0:D2}", Mathf.Max(0, s));
		m_text_time_left_l.text = string.Format(".{0:D2}", Mathf.Max(0, c));
	}
	else
	{
		m_left_time = float.MaxValue;

		m_time_attack_clock.SetActive(false);
		m_text_time_left_u.gameObject.SetActive(false);
		m_text_time_left_l.gameObject.SetActive(false);
	}

	m_move_key.SetActive(true);
	m_fire_key.SetActive(false);
	m_stop_key.SetActive(false);

	int rating = GameData.Get().NumOfStageRating(GameProperty.Get().m_stage.Get());

	for(int i = 0; i < m_stars.Length; ++i)
	{
		bool state = i < rating;

		m_stars[i].SetActive(state);
	}


	for(int i = 0; i < m_stars_move.Length; ++i)
	{
		m_stars_move[i].gameObject.SetActive(false);
	}

	for(int i = 0; i < m_star_vfxs.Length; ++i)
	{
		m_star_vfxs[i].SetActive(false);
	}

	Debug.Log ("GameData.Get().IsAllowAds(): " + GameData.Get().IsAllowAds());

	if(GameData.Get().IsAllowAds())
	{
		Debug.Log("Apptutti.BannerAd()");
		GameSystem.Get().Apptutti.BannerAd();
	}
}


void OnDisable()
{
	if(null != GameCamera.Get())
		GameCamera.Get().Render(false);

	if(null != BackgroundManager.Get())
		BackgroundManager.Get().SetActiveLight(false);
}


void Update()
{
	// While a message box is open, the input is set to None and not forwarded, so the player gets
	// no direction that frame.
	if(true == PanelMessageBox.Get().IsActived())
	{
		m_user_input = EUserEvent.None;
		return;
	}

	GameProperty prop = GameProperty.Get();

	if(false == prop.IsPlaying || prop.IsGoal || prop.IsDead)
	{
		return;
	}

	{
		Player player = GameSystem.Get().Actor.Player;

		// The countdown stops being decremented once it has gone negative, so the time-over branch
		// below fires on one frame only.
		if(EGameMode.TimeAttack == GameData.Get().m_selected_game_mode && 0f <= m_left_time)
		{
			m_left_time -= Time.deltaTime;

			// Ticks when a whole second from 5 down to 1 was crossed this frame. For example,
			// going from 3.02 to 2.98, seconds 1 and 2 are still below the remaining time, and 3
			// lies between the new and old values, so it ticks and stops.
			for(int time = 1; time <= 5; ++time)
			{
				if(time < m_left_time)
				{
				}
				else if(time < (m_left_time + Time.deltaTime))
				{
					GameSystem.Get().Sound.UI.OnEvent("ui_tick");
					break;
				}
				else
				{
					break;
				}
			}

			// Time over kills the player and shows the TimeOver text once the message panel's
			// enter animation finishes.
			if(0 > m_left_time)
			{
				player.ForceDead();

				m_ui_anim_panel_message.gameObject.SetActive(true);
				m_ui_anim_panel_message.OnEnter(() =>
				{
					m_text_message.gameObject.SetActive(false);
					m_text_message.text = GameSystem.Get().L10n.GetText(Setting.m_language, LocalTextKey.TimeOver);
					m_text_message.gameObject.SetActive(true);
				});
			}

			// Both parts are clamped so a negative time shows 00.00. For example, -0.02 gives s =
			// 0 and c = -2, which becomes ".00".
			int s = (int)(m_left_time);
			int c = (int)((m_left_time - (float)s) * 100f);
			m_text_time_left_u.text = string.Format("{0:D2}", Mathf.Max(0, s));
			m_text_time_left_l.text = string.Format(".{0:D2}", Mathf.Max(0, c));
			m_image_time_left.fillAmount = Mathf.Max(0f, m_left_time) / GameSystem.Get().Stage.ActivedStage.m_time_limit;
		}

		// While the fire key is shown, it is rotated to match the firing block's up direction,
		// using the block's sub-transform when it has one.
		if(true == m_fire_key.activeSelf)
		{
			TriggerBlockFire tg_block_fire = TriggerBlockFire.FireTrigger();

			if(null != tg_block_fire)
			{
				Transform tm = tg_block_fire.m_block.SubTransform;

				if(null == tm)
					tm = tg_block_fire.m_block.Transform;

				Vector3 dir = tm.up;
				// Vector3.Angle is unsigned, so the sign of the cross product's x decides which
				// way the key turns.
				float rot_z = Vector3.Angle(Vector3.up, dir);

				if(0f > Vector3.Cross(Vector3.up, dir).x)
					rot_z = -rot_z;

				m_fire_key.transform.localRotation = Quaternion.Euler(0f, 0f, -rot_z);
			}
		}

		if(null != player)
		{
			if(true == GameProperty.Get().IsGoal)
			{
				player.OnUserEvent(EUserEvent.Idle, false);
				return;
			}

			// Any arrow key activity this frame takes priority, and the on-screen triggers are
			// polled only when no arrow key is involved.
			bool key_input = Input.GetKeyDown(KeyCode.LeftArrow) ||
				Input.GetKeyDown(KeyCode.RightArrow) ||
				Input.GetKeyUp(KeyCode.LeftArrow) ||
				Input.GetKeyUp(KeyCode.RightArrow) ||
				Input.GetKey(KeyCode.LeftArrow) ||
				Input.GetKey(KeyCode.RightArrow);

			if(true == key_input)
			{
				if(true == Input.GetKeyDown(KeyCode.LeftArrow))
					OnKeyDown(-1);

				if(true == Input.GetKeyDown(KeyCode.RightArrow))
					OnKeyDown(1);

				if(true == Input.GetKeyUp(KeyCode.LeftArrow))
					OnKeyUp(-1);

				if(true == Input.GetKeyUp(KeyCode.RightArrow))
					OnKeyUp(1);

				if(true == Input.GetKey(KeyCode.LeftArrow))
					OnKey(-1);

				if(true == Input.GetKey(KeyCode.RightArrow))
					OnKey(1);
			}
			else
			{
				if(true == m_trigger_left.IsPressing)
					OnKey(-1);

				if(true == m_trigger_right.IsPressing)
					OnKey(1);
			}

			// m_user_input is sent every frame, Idle included, unless the UI lock is active.
			if(false == PanelUILock.IsActived())
				player.OnUserEvent(m_user_input, false);
		}
	}
}


/// <summary>
/// Shared by keyboard key-down and presumably on-screen presses. It also animates the matching move
/// trigger so keyboard presses look like touches.
/// </summary>
public void OnKeyDown(int dir)
{
	GameProperty prop = GameProperty.Get();

	if(false == prop.IsPlaying || prop.IsGoal || prop.IsDead)
	{
		return;
	}

	Player player = GameSystem.Get().Actor.Player;

	if(null == player)
		return;

	if(true == m_move_key.activeSelf)
	{
		if(0 > dir)
		{
			m_trigger_move_left.OnPointerDown(null);
		}
		else
		{
			m_trigger_move_right.OnPointerDown(null);
		}
	}

	// A press always sends Fire first and then records the direction that Update forwards on
	// following frames.
	player.OnUserEvent(EUserEvent.Fire, true);
	m_user_input = (0 > dir ? EUserEvent.Left : EUserEvent.Right);
}


public void OnKeyUp(int dir)
{
	if(true == m_move_key.activeSelf)
	{
		if(0 > dir)
		{
			m_trigger_move_left.OnPointerUp(null);
		}
		else
		{
			m_trigger_move_right.OnPointerUp(null);
		}
	}

	// Clears only if the released side matches the current direction. If left is held, then right
	// is pressed and left released, Right stays active.
	if((0 > dir && EUserEvent.Left == m_user_input) || (0 < dir && EUserEvent.Right == m_user_input))
		m_user_input = EUserEvent.Idle;
}


public void OnKey(int dir)
{
	GameProperty prop = GameProperty.Get();

	if(false == prop.IsPlaying || prop.IsGoal || prop.IsDead)
	{
		return;
	}

	// Held keys only set a direction when none is active, so the most recent key-down keeps
	// priority over a key held earlier.
	if(EUserEvent.Idle == m_user_input)
	{
		m_user_input = (0 > dir ? EUserEvent.Left : EUserEvent.Right);
	}
}


/// <summary>
/// Closes a circular curtain on the goal point, then swaps this panel for the result panel. The
/// waits use real time, so they ignore any time-scale change.
/// </summary>
IEnumerator _StageClearAnim()
{
	yield return new WaitForSecondsRealtime(0.1f);

	m_image_curtain.gameObject.SetActive(true);

	float curtain_start_size = 1296f;

	Vector4 anim_prop = Vector4.zero;
	Vector3 screen_pos = GameCamera.Get().Camera.WorldToScreenPoint(m_curtain_focus_pos);
	// The shader property carries the focus offset from screen centre in x and y and the curtain
	// size in z.
	anim_prop.x = screen_pos.x - Screen.width * 0.5f;
	anim_prop.y = screen_pos.y - Screen.height * 0.5f;
	anim_prop.z = curtain_start_size;

	m_image_curtain.material.SetVector("_Property", anim_prop);

	yield return null;

	while(true)
	{
		// The size shrinks by twice its start value per real second, so it closes in about half a
		// second regardless of frame rate.
		anim_prop.z -= (curtain_start_size * Time.unscaledDeltaTime * 2f);
		anim_prop.z = Mathf.Max(0f, anim_prop.z);

		m_image_curtain.material.SetVector("_Property", anim_prop);

		if(0.001f >= anim_prop.z)
			break;
	
		yield return null;
	}

	yield return new WaitForSecondsRealtime(0.25f);

	gameObject.SetActive(false);

	GameSystem.Get().IngameEnd();

	m_panel_result.gameObject.SetActive(true);
	m_panel_result.m_ui_anim_clear.OnEnter();
}


void OnTriggerStar(UnityEngine.Object param)
{
	if(true == PanelUILock.IsActived())
		return;

	Block block = (Block)param;
	block.gameObject.SetActive(false);

	// The rating is raised before indexing, so the first star collected animates m_stars_move[0].
	GameProperty.Get().m_rating.Set(GameProperty.Get().m_rating.Get() + 1);

	m_stars_move[GameProperty.Get().m_rating.Get() - 1].MoveFromWorld(block.Transform.position, 0.2f);

	GameSystem.Get().Effect.Play(Setting.m_base_path_vfx + "get_star", -1, false, block.RootTransform, Vector3.zero);

	if(Setting.m_use_sfx)
		GameSystem.Get().Sound.Play(Setting.m_base_path_sfx + "point_get", -1, false, false, block.RootTransform);

	GameSystem.Get().Vibrate(0.025f);
}


void OnTriggerGoal(UnityEngine.Object param)
{
	if(true == PanelUILock.IsActived())
		return;

	Block block = (Block)param;
	Player player = GameSystem.Get().Actor.Player;
	player.OnUserEvent(EUserEvent.Goal, true);

	Vector3 tmp_pos = Vector3.zero;
	EDirection tmp_dir = EDirection.Left;
	// Snaps the player to the result position and direction from the stage, and zeroes every
	// motion value so the goal pose is not disturbed.
	GameSystem.Get().Stage.GetResult(out tmp_dir, out tmp_pos, player.Transform.position);
	player.Transform.position = tmp_pos;

	player.Movement.Bounce = 0f;
	player.Movement.Force = Vector3.zero;
	player.Movement.Velocity = Vector3.zero;
	player.RigidBody.velocity = Vector3.zero;

	player.LookAt = tmp_dir;
	// IsGoal stops Update from forwarding input and makes the death handlers ignore later events.
	// The UI lock set at the end blocks further star, goal and button handling.
	GameProperty.Get().IsGoal = true;
	m_unable_stage_skip.SetActive(!m_always_stage_skip);

	GameSystem.Get().Effect.RemoveUniqueEffect(Block.m_goal_vfx_unique_id);

	m_curtain_focus_pos = Vector3.zero;
	m_curtain_focus_pos.y = block.Transform.position.y;
	m_curtain_focus_pos.z = (block.Transform.position.z + player.Transform.position.z) * 0.5f;
	GameSystem.Get().Effect.Play(Setting.m_base_path_vfx + "heart", -1, m_curtain_focus_pos, Quaternion.identity);

	if(true == Setting.m_use_music)
		GameSystem.Get().Sound.PlayMusic("gameplay", true, false, 0.2f);

	GameSystem.Get().Sound.UI.OnEvent("ui_clear");
	GameSystem.Get().Vibrate(0.05f);

	GameCamera.Get().OnTriggerGoal();
	PanelUILock.SetActive(true);
}


void OnPlayerDeadAnimBegin(UnityEngine.Object param)
{
	if(true == PanelUILock.IsActived())
		return;

	if(true == GameProperty.Get().IsGoal)
		return;

	GameProperty.Get().IsDead = true;
	m_unable_stage_skip.SetActive(!m_always_stage_skip);

	if(true == Setting.m_use_music)
		GameSystem.Get().Sound.PlayMusic("gameplay", true, false, 0.2f);

	GameSystem.Get().Vibrate(0.05f);


	// Builds an analytics id naming the chapter's stage range. For example, with 20 stages per
	// chapter and stage index 25, it gives "<mode>_021-040_Damage", or TimeOver when the clock
	// went negative.
	string event_id = string.Format("{0}_{1:D3}-{2:D3}_{3}",
		GameData.Get().m_selected_game_mode.ToString(),
		Setting.m_chapter_stage_num * (GameProperty.Get().m_stage.Get() / Setting.m_chapter_stage_num) + 1,
		Setting.m_chapter_stage_num * (GameProperty.Get().m_stage.Get() / Setting.m_chapter_stage_num + 1),
		m_left_time < 0f ? "TimeOver" : "Damage");

	GameSystem.Get().AnalyticsEvent(event_id, new Dictionary<string, object>()
	{
		{ "Stage", (GameProperty.Get().m_stage.Get() + 1).ToString() },
	});
}


void OnPlayerDeadAnimEnd(UnityEngine.Object param)
{
	if(true == PanelUILock.IsActived())
		return;

	if(true == GameProperty.Get().IsGoal)
		return;

	GameProperty.Get().IsDead = true;
	m_unable_stage_skip.SetActive(!m_always_stage_skip);

	// Restarts the same stage through a UI transition, setting m_quick_start so that OnEnable
	// shortens the intro delays.
	GameSystem.Get().ChangeUI(gameObject, gameObject, () =>
	{
		m_quick_start = true;

		GameSystem.Get().IngameEnd();
		GameSystem.Get().IngameStart();
	});
}


void OnPlayerGoalAnimEnd(UnityEngine.Object param)
{
	// Fades to the eye-catch colour, switches to the result panel behind it, then fades back to
	// clear.
	GameSystem.Get().EyeCatchFade(true, Setting.m_scene_fade_time, Setting.m_eyecatch_color, () =>
	{
		gameObject.SetActive(false);

		GameSystem.Get().IngameEnd();

		m_panel_result.gameObject.SetActive(true);
		m_panel_result.m_ui_anim_clear.OnEnter();

		GameSystem.Get().EyeCatchFade(true, Setting.m_scene_fade_time, Color.clear);
	});
}


void OnPlayerBehaviourChange(UnityEngine.Object param)
{
	// The handler stays registered while the panel is disabled, so it does nothing then.
	if(false == gameObject.activeSelf)
		return;

	int hash = GameSystem.Get().Actor.Player.BehaviourController.ActivedBehaviour.NameHash;

	// fire_ready shows the fire key, fire and zipline_a show the stop key, and any other behaviour
	// shows the move key.
	if(ms_fire_ready_behaviour_hash == hash)
	{
		m_move_key.SetActive(false);
		m_fire_key.SetActive(true);
		m_stop_key.SetActive(false);
	}
	else if(ms_fire_behaviour_hash == hash || ms_zipline_a_behaviour_hash == hash)
	{
		m_move_key.SetActive(false);
		m_fire_key.SetActive(false);
		m_stop_key.SetActive(true);
	}
	else
	{
		m_move_key.SetActive(true);
		m_fire_key.SetActive(false);
		m_stop_key.SetActive(false);
	}
}


public void ShowMessagePanel(bool show)
{
	if(true == show)
	{
		m_ui_anim_panel_message.gameObject.SetActive(true);
		m_ui_anim_panel_message.OnEnter();
	}
	else
	{
		m_ui_anim_panel_message.OnLeave(() =>
		{
			m_text_message.gameObject.SetActive(false);
			m_ui_anim_panel_message.gameObject.SetActive(false);
		});
	}
}


public void OnReady()
{
	GameSystem.Get().Sound.UI.OnEvent("ui_ready");

	m_text_message.gameObject.SetActive(false);
	m_text_message.text = GameSystem.Get().L10n.GetText(Setting.m_language, LocalTextKey.Ready);
	m_text_message.gameObject.SetActive(true);
}


public void OnPreStart()
{
	if(true == PanelUILock.IsActived())
		return;

	GameSystem.Get().Sound.UI.OnEvent("ui_go");

	m_text_message.gameObject.SetActive(false);
	m_text_message.text = GameSystem.Get().L10n.GetText(Setting.m_language, LocalTextKey.GameStart);
	m_text_message.gameObject.SetActive(true);
}


public void OnStart()
{
	if(true == PanelUILock.IsActived())
		return;

	GameProperty.Get().IsPlaying = true;
	m_unable_stage_skip.SetActive(false);

	Player player = GameSystem.Get().Actor.Player;
	
	if(null != player)
	{
		player.OnUserEvent(EUserEvent.Fire, false);
	}
}


public void OnClick_Home()
{
	if(true == PanelUILock.IsActived())
		return;

	GameSystem.Get().Sound.UI.OnEvent("ui_click");

	GameSystem.Get().ChangeUI(gameObject, m_panel_title.m_ui_anim, () =>
	{
		GameSystem.Get().IngameEnd();
	});
}


public void OnClick_Retry()
{
	if(true == PanelUILock.IsActived())
		return;

	GameSystem.Get().Sound.UI.OnEvent("ui_gamestart");

	GameSystem.Get().ChangeUI(gameObject, gameObject, () =>
	{
		m_quick_start = true;

		GameSystem.Get().IngameEnd();
		GameSystem.Get().IngameStart();
	});
}


public void OnClick_Skip()
{
	if(true == PanelUILock.IsActived())
		return;

	// Reduces the time scale while the purchase box is open. Every branch below adds it back once,
	// either right away or after the fade.
	TimeScale.Get().SubScale(1f);
	PanelMessageBox.Get().ShowBuy(GameSystem.Get().L10n.GetText(Setting.m_language, LocalTextKey.StageSkip), Setting.m_stage_skip_coin.Get(), (bool result) =>
	{
		// The coin balance is checked again on confirm, so a failed or cancelled purchase only
		// restores the time scale.
		if(true == result && GameData.Get().m_coin.Get() >= Setting.m_stage_skip_coin.Get())
		{
			GameData.Get().m_coin.Set(GameData.Get().m_coin.Get() - Setting.m_stage_skip_coin.Get());
			GameSystem.OnGameEvent("OnCoinChanged", null);
			PanelCoin.Get().Refresh(true);

			GameSystem.Get().AnalyticsEvent("6_UseCoin", new Dictionary<string, object>()
			{
				{ "Type", string.Format("StageSkip_{0}", GameData.Get().m_selected_game_mode.ToString()) },
			});

			PanelUILock.SetActive(true);

			GameSystem.Get().EyeCatchFade(true, Setting.m_scene_fade_time, Setting.m_eyecatch_color, () =>
			{
				TimeScale.Get().AddScale(1f);
				PanelUILock.SetActive(false);

				gameObject.SetActive(false);

				// A skip is recorded as a full three-star rating before IngameEnd and the result
				// panel run.
				GameProperty.Get().m_rating.Set(3);
				GameSystem.Get().IngameEnd();

				m_panel_result.gameObject.SetActive(true);
				m_panel_result.m_ui_anim_clear.OnEnter();

				GameSystem.Get().EyeCatchFade(true, Setting.m_scene_fade_time, Color.clear);
			});
		}
		else
		{
			TimeScale.Get().AddScale(1f);
		}
	});
}


public void OnEscKey()
{
	OnClick_Home();
}


public void OnEnterKey()
{
	OnClick_Retry();
}

}
}
