/*
 * Boots and runs the game as one persistent singleton. Awake loads saved data, applies global
 * engine settings, builds the localization, object-pool, stage, sound, effect and actor
 * subsystems, and later drives their per-frame updates. Load starts each subsystem loader as a
 * parallel coroutine and waits on a shared counter before warming up effects, while UnloadAsync
 * and ReleaseAll tear the subsystems down in a fixed order. A full-screen colour overlay drawn in
 * OnGUI is faded by EyeCatchFade, and the ChangeUI overloads chain that fade with a lock panel to
 * swap UI panels. A static registry of callbacks keyed by string lets any code raise and subscribe
 * to named game events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace CylaNo
{
	public class GameSystem : MonoBehaviour
	{
		// -------------------------------------------------------------------------
		// delegate
		// -------------------------------------------------------------------------
		public delegate void Callback(UnityEngine.Object param);

		// -------------------------------------------------------------------------
		// private instance
		// -------------------------------------------------------------------------
		private static GameSystem ms_instance = null;
		/// <summary>
		/// Static, so registrations live apart from any instance and AddGameEvent works even before
		/// a GameSystem exists.
		/// </summary>
		private static Dictionary<string, List<Callback>> m_callbacks = new Dictionary<string, List<Callback>>();
		private SocialIntergration m_social = null;
		private IAPIntergration m_iap = null;
		private ApptuttiSystem m_at_system = null;
		private L10NSystem m_l10n_system = null;
		private ObjectPoolSystem m_object_pool_system = null;
		private StageSystem m_stage_system = null;
		private SoundSystem m_sound_system = null;
		private EffectSystem m_effect_system = null;
		private ActorSystem m_actor_system = null;

		/// <summary>
		/// Overlay colour drawn by OnGUI. It starts as opaque black, so the screen stays covered
		/// until something fades it to clear.
		/// </summary>
		private Color m_eyecatch_rgba = Color.black;
		/// <summary>
		/// Handle of the running fade, kept so a new EyeCatchFade can stop it.
		/// </summary>
		private Coroutine m_eyecatch_async = null;
		/// <summary>
		/// True only while Load waits for its loaders and warms up effects.
		/// </summary>
		private bool m_loading_progress = false;
		private Rect m_fill_rect;

		// Scene 객체들 초기화하기.
		private string m_selected_scene = "ingame";
		private Preload m_preload = new Preload();
		private Exiting m_exit = new Exiting();

		// -------------------------------------------------------------------------
		// public instance
		// -------------------------------------------------------------------------
		public GameData m_game_data = null;
		public GameProperty m_game_property = null;

		public bool LoadingProgress { get { return m_loading_progress; } }
		public GameData GameData { get { return m_game_data; } }
		public GameProperty GameProperty { get { return m_game_property; } }
		public SocialIntergration Social { get { return m_social; } }
		public IAPIntergration IAP { get { return m_iap; } }
		public ApptuttiSystem Apptutti { get { return m_at_system; } }
		public L10NSystem L10n { get { return m_l10n_system; } }
		public ObjectPoolSystem ObjectPool { get { return m_object_pool_system; } }
		public StageSystem Stage { get { return m_stage_system; } }
		public SoundSystem Sound { get { return m_sound_system; } }
		public EffectSystem Effect { get { return m_effect_system; } }
		public ActorSystem Actor { get { return m_actor_system; } }
		public string SelectedScene { get { return m_selected_scene; } }

		// -------------------------------------------------------------------------
		// public static method
		// -------------------------------------------------------------------------
		public static GameSystem Get()
		{
			// Returns null before the first Awake and after the registered instance is destroyed.
			return ms_instance;
		}

		// -------------------------------------------------------------------------
		// unity routines
		// -------------------------------------------------------------------------
		private void Awake()
		{
			// A second copy destroys its whole GameObject before it registers anything, so only
			// the first instance keeps running.
			if (null != ms_instance) {
				DestroyImmediate(gameObject);
				return;
			}
			ms_instance = this;
			DontDestroyOnLoad(this);

			// Runs before the lines below read Setting values such as the fixed time step and the
			// frame rates.
			Setting.Initialize();

			// Awake_Dev later adds a second handler to the same key, and dispatch calls both in
			// registration order.
			AddGameEvent("IngameSceneLoaded", OnIngameSceneLoaded);
			AddGameEvent("GraphicOptionChanged", OnGraphicOptionChanged);

			m_game_property = new GameProperty();
			m_game_data = new GameData();
			m_game_data.LoadFromFile();

			Notification.Init();
			Notification.Clear();

			// 전역설정.
			QualitySettings.vSyncCount = 0;
			// Applies the frame-rate choice once at startup. The same handler runs again whenever
			// "GraphicOptionChanged" is raised.
			OnGraphicOptionChanged(null);
			Application.runInBackground = false;
			Physics.queriesHitTriggers = false;
			// Setting holds steps per second. A value of 50 gives a 0.02 s physics step.
			Time.fixedDeltaTime = 1.0f / Setting.m_fixed_time_delta;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			// 블로킹 높지않음. 없으면 FrequencyTable 등에서 이상한 랜덤이 나옴.
			UnityEngine.Random.InitState(DateTime.Now.Millisecond);

			// 개발 테스트 코드.
			Awake_Dev();

			// 컴포넌트.
			m_social = GetComponent<SocialIntergration>();
			// Both components must be on this same GameObject, or the Social and IAP properties
			// return null.
			m_iap = GetComponent<IAPIntergration>();

			// 시스템 초기화.
			m_at_system = new ApptuttiSystem();
			m_l10n_system = new L10NSystem();
			m_object_pool_system = new ObjectPoolSystem();
			m_stage_system = new StageSystem();
			m_sound_system = new SoundSystem();
			m_effect_system = new EffectSystem();
			m_actor_system = new ActorSystem();

			m_l10n_system.Initialize();
			m_object_pool_system.Initialize();
			m_stage_system.Initialize();
			m_sound_system.Initialize();
			m_effect_system.Initialize();
			m_actor_system.Initialize();

			// 현재 씬.
			if (false == SceneManager.GetActiveScene().name.Equals("booting")) {
				// Taken only when the game did not start from "booting", so in-editor play of
				// another scene loads that scene's data.
				m_selected_scene = SceneManager.GetActiveScene().name;
			}

			// 프리로드 초기화.
			m_preload.Load();
		}

		private void OnDestroy()
		{
			// The check keeps a destroyed duplicate from clearing the live instance.
			if (this == ms_instance) {
				ms_instance = null;
			}
		}

		/// <summary>
		/// Notifications are cleared on both pause and resume. On pause the data is saved and the
		/// free gift is rescheduled; on resume only a GC runs.
		/// </summary>
		private void OnApplicationPause(bool pause)
		{
			Notification.Clear();

			if (pause) {
				if (null != m_game_data) {
					// 응용프로그램 정지 시에 저장하지 않으면 상점 패킷 아이템 구매 후에 일부를 사용했을 경우, 보유량이 증가하는 경우가 발생함.
					m_game_data.SaveToFile();

					// 강제 종료를 방지하기 위해 여기서 한번 더 호출한다.
					m_game_data.ScheduleFreeGift();
				}
			}
			else {
				System.GC.Collect();
			}
		}

		private void OnApplicationQuit()
		{
		}

		/// <summary>
		/// Has the Callback signature so it can be registered as an event handler. The param is
		/// ignored.
		/// </summary>
		private void OnGraphicOptionChanged(UnityEngine.Object param)
		{
			Application.targetFrameRate = Setting.m_conserve_battery ? Setting.m_target_framerate_conserve_battery : Setting.m_target_framerate_default;
		}

		/// <summary>
		/// Saves before ReleaseAll so the stored data reflects the state just before teardown.
		/// After that, Setting.m_quick_quit chooses between quitting at once and the exit helper.
		/// </summary>
		public void Quit()
		{
			Notification.Clear();

			// 앱 종료 시에 저장하지 않으면 상점 패킷 아이템 구매 후에 일부를 사용했을 경우, 보유량이 증가하는 경우가 발생함.
			if (null != m_game_data) {
				m_game_data.SaveToFile();

				// 강제 종료를 방지하기 위해 여기서 한번 더 호출한다.
				m_game_data.ScheduleFreeGift();
			}

			ReleaseAll();

			// Spine 때문에 음악 Unload() !!!
			m_sound_system.Music.Unload();

			if (Setting.m_quick_quit) {
				Application.Quit();
			}
			else {
				m_exit.Exit();
			}
		}

		public void AnalyticsEvent(string event_name, Dictionary<string, object> event_data)
		{
			return;
		}

		/// <summary>
		/// Duration is in seconds and is sent in milliseconds, so the default 0.05 becomes 50 ms.
		/// Zero or negative durations, devices without vibration, and a disabled setting all do
		/// nothing.
		/// </summary>
		public void Vibrate(float duration = 0.05f)
		{
			if (SystemInfo.supportsVibration && Setting.m_use_vibration && 0.0f < duration) {
				Vibration.Vibrate((long)(duration * 1000.0f));
			}
		}

		/// <summary>
		/// Runs on this component's coroutines, so the action is lost if this GameObject is
		/// deactivated or destroyed first.
		/// </summary>
		public void ReserveAction(float wait_time, Action done)
		{
			StartCoroutine(_ReserveAction(wait_time, done));
		}

		private IEnumerator _ReserveAction(float wait_time, Action done)
		{
			// Real-time waiting ignores Time.timeScale. A zero wait still defers done to the end
			// of the frame instead of calling it at once.
			if (!Mathf.Approximately(0.0f, wait_time)) {
				yield return new WaitForSecondsRealtime(wait_time);
			}
			else {
				// delta time 에러 방지를 위해서 추가한것.
				yield return new WaitForEndOfFrame();
			}

			if (null != done) {
				done();
			}
		}

		/// <summary>
		/// total_loading is called once per category so the caller can add up a total. For example,
		/// pool 10, effect 5, sound 4, music 2 and actors not preloaded give 22, plus the stage
		/// files and EBlockCount outside the editor. progress_loading is handed to every loader.
		/// </summary>
		public IEnumerator Load(Action done, Action<int> total_loading = null, Action progress_loading = null)
		{
			Debug.Log("GameSystem.Load-----Begin" + string.Format(" [ {0:F1} ]", Time.unscaledTime));

			// Counts loaders still running. Each increment happens before StartCoroutine, because
			// a loader may call its done callback during that first synchronous step; counting
			// afterwards could let the wait loop see zero too early.
			int num_loading = 0;

			{
				x2bObjectPool x2b = new x2bObjectPool();
				if (m_selected_scene.Equals("editor")) {
					x2b.Load("Script/ObjectPool/Preload_Editor");
				}
				else {
					x2b.Load("Script/ObjectPool/Preload");
				}

				// 총 로딩 갯수 합산을 먼저 합니다.
				if (null != total_loading) {
					total_loading(x2b.m_pool.Count);
					total_loading(x2b.m_effect.Count);
					total_loading(x2b.m_sound.Count);
					total_loading(x2b.m_music.Count);

					if (Setting.m_all_actor_preload) {
						total_loading(x2b.m_actor.Count);
					}
					else {
						total_loading(1);
					}

					if (!m_selected_scene.Equals("editor")) {
						total_loading(x2b.m_stage_file_num + Type.EBlockCount);
					}
				}

				// 간혹 0으로 세팅되는 버그(?)가 발생한다.
				yield return null;

				// 로딩 시작.
				++num_loading;
				StartCoroutine(m_object_pool_system.Load(x2b, () => {
					--num_loading;
				}, progress_loading));

				++num_loading;
				StartCoroutine(m_sound_system.Load(x2b, () => {
					--num_loading;
				}, progress_loading));

				++num_loading;
				StartCoroutine(m_effect_system.Load(x2b, () => {
					--num_loading;
				}, progress_loading));

				++num_loading;
				StartCoroutine(m_actor_system.Load(x2b, () => {
					--num_loading;
				}, progress_loading));

				if (!m_selected_scene.Equals("editor")) {
					++num_loading;
					StartCoroutine(m_stage_system.Load(x2b, () => {
						--num_loading;
					}, progress_loading));
				}

				x2b = null;
			}

			// Set only after every loader has started. The loop then polls once per frame until
			// all completion callbacks have run.
			m_loading_progress = true;
			while (0 < num_loading) {
				yield return null;
			}

			// Warm-up begin and end are separated by one frame.
			VfxPlayer.WarmingUpBegin();
			yield return null;

			VfxPlayer.WarmingUpEnd();
			yield return null;

			m_loading_progress = false;

			if (null != done) {
				done();
			}

			yield return null;
		}

		/// <summary>
		/// Each subsystem finishes unloading before the next starts, the object pool goes last, and
		/// then unused assets are freed and a GC runs.
		/// </summary>
		public IEnumerator UnloadAsync()
		{
			yield return m_actor_system.UnloadAsync();
			yield return m_effect_system.UnloadAsync();
			yield return m_sound_system.UnloadAsync();
			yield return m_stage_system.UnloadAsync();
			yield return m_object_pool_system.UnloadAsync();
			yield return Resources.UnloadUnusedAssets();
			System.GC.Collect();
			yield return null;
		}

		/// <summary>
		/// The fade interpolates from whatever colour is showing, so an interrupted fade continues
		/// from mid-way. With duration 0.5, elapsed 0.25 gives the halfway colour. In scaled mode a
		/// time scale of zero stops progress.
		/// </summary>
		private IEnumerator EyeCatchFadeAsync(bool unscaledtime, float duration, Color to, Action done)
		{
			if (0.001f < duration) {
				// 처음에 duration 을 0.0으로 시작하는 버그에 대한 대처.
				yield return null;

				float elapsed = 0.0f;
				Color from = m_eyecatch_rgba;
				while (true) {
					m_eyecatch_rgba = Color.Lerp(from, to, elapsed / duration);

					if (unscaledtime) {
						elapsed += Time.unscaledDeltaTime;
					}
					else {
						elapsed += Time.deltaTime;
					}
					if (elapsed >= duration) {
						m_eyecatch_rgba = to;
						break;
					}

					yield return null;
				}
			}

			m_eyecatch_rgba = to;
			yield return null;

			// Cleared before done runs, so done can start a new fade (as ChangeUI does) without it
			// being stopped.
			m_eyecatch_async = null;

			if (null != done) {
				done();
			}

			yield return null;
		}

		public void EyeCatchFade(bool unscaledtime, float duration, Color to, Action done = null)
		{
			// Stopping the running fade drops its done callback; that callback never runs.
			if (null != m_eyecatch_async) {
				// 혹시 애니처럼 reverse 가 되지는 않을까? 에러검출을 위해 done 을 무시한다!!!
				StopCoroutine(m_eyecatch_async);
				m_eyecatch_async = null;
			}

			// Durations under 0.001 set the colour and call done immediately, in the same call.
			if (0.001f > duration) {
				m_eyecatch_rgba = to;

				if (null != done) {
					done();
				}
				return;
			}

			m_eyecatch_async = StartCoroutine(EyeCatchFadeAsync(unscaledtime, duration, to, done));
		}

		/// <summary>
		/// Shows the lock panel for wait_time real seconds, hides it, and only then calls done.
		/// </summary>
		public void UILock(float wait_time, Action done)
		{
			PanelUILock.SetActive(true);
			ReserveAction(wait_time, () => {
				PanelUILock.SetActive(false);

				if (null != done) {
					done();
				}
			});
		}

		/// <summary>
		/// Fades to the eyecatch colour, hides curr, runs done, shows next, then fades back to
		/// clear and unlocks. done runs while the screen is covered and before next is active. The
		/// star and coin panels are not reactivated here.
		/// </summary>
		public void ChangeUI(GameObject curr, GameObject next, Action done = null)
		{
			// 락 걸리는 순간 UI 를 비활성화한다.
			PanelStar.Get().Deactive();
			PanelCoin.Get().Deactive();
			PanelUILock.SetActive(true);

			EyeCatchFade(true, Setting.m_scene_fade_time, Setting.m_eyecatch_color, () => {
				curr.SetActive(false);
				if (null != done) {
					done();
				}

				if (null != next) {
					next.SetActive(true);
				}
				EyeCatchFade(true, Setting.m_scene_fade_time, Color.clear, () => {
					PanelUILock.SetActive(false);
				});
			});
		}

		/// <summary>
		/// Waits for curr's leave animation, then a 0.1 s lock, before the same fade-out, swap and
		/// fade-in sequence. next is shown only while the screen is covered.
		/// </summary>
		public void ChangeUI(UIAnimationPlayer curr, GameObject next, Action done = null)
		{
			PanelStar.Get().Deactive();
			PanelCoin.Get().Deactive();
			PanelUILock.SetActive(true);

			curr.OnLeave(() => {
				UILock(0.1f, () => {
					curr.gameObject.SetActive(false);
					if (null != done) {
						done();
					}

					EyeCatchFade(true, Setting.m_scene_fade_time, Setting.m_eyecatch_color, () => {
						if (null != next) {
							next.SetActive(true);
						}
						EyeCatchFade(true, Setting.m_scene_fade_time, Color.clear, () => {
							PanelUILock.SetActive(false);
						});
					});
				});
			});
		}

		/// <summary>
		/// When next exists, its enter animation, not the fade, releases the lock, and the fade to
		/// clear runs alongside it. When next is null, the lock lifts as the fade clears.
		/// </summary>
		public void ChangeUI(GameObject curr, UIAnimationPlayer next, Action done = null)
		{
			PanelStar.Get().Deactive();
			PanelCoin.Get().Deactive();
			PanelUILock.SetActive(true);

			EyeCatchFade(true, Setting.m_scene_fade_time, Setting.m_eyecatch_color, () => {
				curr.SetActive(false);
				if (null != done) {
					done();
				}

				if (null != next) {
					next.gameObject.SetActive(true);
					next.OnEnter(() => {
						PanelUILock.SetActive(false);
					});
					EyeCatchFade(true, Setting.m_scene_fade_time, Color.clear);
				}
				else {
					EyeCatchFade(true, Setting.m_scene_fade_time, Color.clear, () => {
						PanelUILock.SetActive(false);
					});
				}
			});
		}

		/// <summary>
		/// Uses no overlay fade. The lock lifts when next's enter animation finishes, or right
		/// after curr leaves if next is null.
		/// </summary>
		public void ChangeUI(UIAnimationPlayer curr, UIAnimationPlayer next, Action done = null)
		{
			PanelStar.Get().Deactive();
			PanelCoin.Get().Deactive();
			PanelUILock.SetActive(true);

			curr.OnLeave(() => {
				curr.gameObject.SetActive(false);
				if (null != done) {
					done();
				}

				if (null != next) {
					next.gameObject.SetActive(true);
					next.OnEnter(() => {
						PanelUILock.SetActive(false);
					});
				} else {
					PanelUILock.SetActive(false);
				}
			});
		}

		public void IngameStart()
		{
			m_game_property.Start();
			m_stage_system.IngameStart();

			// The selected actor must be a Player. Otherwise the cast gives null and the lines
			// below fail.
			Player player = m_actor_system.GetActor(m_game_data.m_selected_actor) as Player;
			m_actor_system.Player = player;

			Vector3 position = Vector3.zero;
			Type.EDirection look_at = Type.EDirection.Left;
			// GetSpawn overwrites both default values.
			m_stage_system.GetSpawn(out look_at, out position);

			player.Transform.position = position;
			player.LookAt = look_at;
			player.gameObject.SetActive(true);
			// Detached to the scene root after activation, so the player no longer follows its
			// former parent.
			player.Transform.SetParent(null);
			// The "arrow" effect is placed 2 units above the spawn point.
			m_effect_system.Play(Setting.m_base_path_vfx + "arrow", -1, position + new Vector3(0.0f, 2.0f, 0.0f), Quaternion.identity);

			GameCamera.Get().Initialize(m_actor_system.Player);

			// 스테이지 진입 시에 메모리 상태가 클린하도록 만듬.
			System.GC.Collect();
		}

		/// <summary>
		/// Releases the subsystems before ending the property and clearing the camera target with
		/// null.
		/// </summary>
		public void IngameEnd()
		{
			ReleaseAll();
			m_game_property.End();
			GameCamera.Get().Initialize(null);
		}

		public void ReleaseAll()
		{
			// 액터 소멸이 있을 수 있으니 UI 보다 먼저 Release !!!
			m_actor_system.ReleaseAll();
			m_effect_system.ReleaseAll();
			m_sound_system.ReleaseAll();
			m_stage_system.ReleaseAll();
		}

		/// <summary>
		/// Game property and sound always update. Stage, effect and actor updates stop while
		/// Time.timeScale is at or below 0.001, which freezes gameplay during a pause.
		/// </summary>
		private void Update()
		{
			m_game_property.Update();
			m_sound_system.Update();

			if (0.001f < Time.timeScale) {
				m_stage_system.Update();
				m_effect_system.Update();
				m_actor_system.Update();
			}

			// Dev
			Update_Dev();
		}

		private void FixedUpdate()
		{
			// FixedUpdate uses the same time-scale gate as Update.
			if (0.001f < Time.timeScale) {
				m_stage_system.FixedUpdate();
				m_actor_system.FixedUpdate();
			}
		}

		private void LateUpdate()
		{
			// Dev
			LateUpdate_Dev();
		}

		private void OnGUI()
		{
			// Draws only when the overlay is visible. On screens wider than the target aspect the
			// fill is narrowed and centred. For example, 1000x1000 (aspect 1.0) with a target of
			// 0.5 gives width 500 and offset 250. The 0.1 margin on each side covers edge gaps.
			if (0.001f < m_eyecatch_rgba.a) {
				float offset_x = 0;
				float offset_y = 0;
				float screen_width = Screen.width;
				float screen_height = Screen.height;
				float screen_aspect = (float)Screen.width / (float)Screen.height;
				if (UIAdjustTM_ScreenAspect.m_target_aspect < screen_aspect-0.001f) {
					screen_width *= UIAdjustTM_ScreenAspect.m_target_aspect / screen_aspect;
					offset_x = (Screen.width - screen_width) * 0.5f;
				}

				m_fill_rect.x = offset_x - 0.1f;
				m_fill_rect.y = offset_y - 0.1f;
				m_fill_rect.width = screen_width + 0.2f;
				m_fill_rect.height = screen_height + 0.2f;
				GUI.color = m_eyecatch_rgba;
				GUI.DrawTexture(m_fill_rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true);
			}

			Vibration.OnGUI();

			OnGUI_Dev();
		}

		// -------------------------------------------------------------------------
		// public method
		// -------------------------------------------------------------------------
		public static void OnGameEvent(string key, UnityEngine.Object param = null)
		{
			// An unknown key is a no-op. Handlers run in registration order, and Count is re-read
			// on each pass, so handlers added during dispatch also run.
			List<Callback> callbacks = null;
			if (!m_callbacks.TryGetValue(key, out callbacks)) {
				return;
			}

			for (int i = 0; i < callbacks.Count; ++i) { callbacks[i](param); }
		}

		/// <summary>
		/// Creates the key's list on first use. Returns false, and adds nothing, when the same
		/// delegate (same target and method) is already registered.
		/// </summary>
		public static bool AddGameEvent(string key, Callback param)
		{
			List<Callback> callbacks = null;
			if (m_callbacks.ContainsKey(key)) {
				callbacks = m_callbacks[key];
			}
			else {
				callbacks = new List<Callback>();
				m_callbacks.Add(key, callbacks);
			}

			if (callbacks.Contains(param)) {
				return false;
			}

			callbacks.Add(param);
			return true;
		}

		/// <summary>
		/// Returns false when the key or the delegate is missing. Otherwise it removes one
		/// occurrence; the key's list remains even when it becomes empty.
		/// </summary>
		public static bool RemoveGameEvent(string key, Callback param)
		{
			if (!m_callbacks.ContainsKey(key)) {
				return false;
			}

			List<Callback> callbacks = m_callbacks[key];

			int index = callbacks.IndexOf(param);
			if (0 > index) {
				return false;
			}

			callbacks.RemoveAt(index);
			return true;
		}

		// -------------------------------------------------------------------------
		// Callback
		// -------------------------------------------------------------------------
		private void OnIngameSceneLoaded(UnityEngine.Object param)
		{
		}

		// -------------------------------------------------------------------------
		// public method
		// -------------------------------------------------------------------------
		public void OnRestorePurchased(bool result, string product_id)
		{
			// Failed restores are ignored. Both products set their own flag and raise "RemoveAds".
			// The flag is not saved here, only on pause or Quit.
			if (result) {
				if (product_id.Equals(Type.EProductID.noads_pj.ToString())) {
					m_game_data.m_iap_no_ads = true;
					OnGameEvent("RemoveAds");
				}
				else if (product_id.Equals(Type.EProductID.special_pack_pj.ToString())) {
					m_game_data.m_iap_special_pack = true;
					OnGameEvent("RemoveAds");
				}
			}
		}

		// -------------------------------------------------------------------------
		// 개발 테스트 코드.
		// -------------------------------------------------------------------------
		private void Awake_Dev()
		{
			// Adds a second handler to the same event that OnIngameSceneLoaded already uses.
			AddGameEvent("IngameSceneLoaded", OnIngameSceneLoaded_Dev);
		}

		private void OnIngameSceneLoaded_Dev(UnityEngine.Object param)
		{
			// 스테이지 카운트 검출.
			if (GameData.m_stage_rating_array_size < m_stage_system.NumOfStage) {
				Debug.LogError("GameSystem.OnIngameSceneLoaded_Dev ( GameData.m_stage_rating_array_size < m_stage_system.NumOfStage ) : " + m_stage_system.NumOfStage);
			}
		}

		private void Update_Dev()
		{
		}

		private void LateUpdate_Dev()
		{
		}

		private void OnGUI_Dev()
		{
		}
	} // class GameSystem
} //namespace CylaNo
