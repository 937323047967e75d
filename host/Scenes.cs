// The host's part of Unity's player: it creates the objects of each scene that the game's code finds or
// reaches, wired to each other as the scene would wire them (there are no scene files here). Engine objects
// the panels hold (Text, Image, Button ...) are blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace CylaNo.Host
{
	public static class Scenes
	{
		/// The game scene's panels and managers, each on its own object; false: the object starts hidden.
		private static readonly (System.Type, bool)[] ms_ingame = {
			(typeof(PanelInitialize), true),
			(typeof(UIResources), true),
			(typeof(PanelUILock), true),
			(typeof(PanelCoin), false),
			(typeof(PanelStar), false),
			(typeof(PanelTitle), false),
			(typeof(PanelGameMode), false),
			(typeof(PanelChapterSelect), false),
			(typeof(PanelLevelSelect), false),
			(typeof(PanelGamePlay), false),
			(typeof(PanelResult), false),
			(typeof(PanelFreeGift), false),
			(typeof(PanelOption), false),
			(typeof(PanelCloudSave), false),
			(typeof(PanelCharacter), false),
			(typeof(PanelCardGashapon), false),
			(typeof(PanelShop), false),
			(typeof(PanelShop_IAP), false),
			(typeof(PanelDailyReward), false),
			(typeof(PanelMessageBox), false),
		};

		private static Dictionary<System.Type, Component> ms_scene = new Dictionary<System.Type, Component>();

		public static bool IngameLoaded { get; private set; }

		/// Points Resources and persistentDataPath at their folders, listens for scene loads and creates the
		/// booting scene's GameSystem object.
		public static GameObject Start(string resources_folder, string persistent_data_path)
		{
			EngineLoop.Reset(resources_folder, persistent_data_path);
			IngameLoaded = false;
			SceneManager.sceneLoaded += OnSceneLoaded;
			return CreateBooting();
		}

		/// Starts as Play in the "editor" scene does: that scene holds its own GameSystem object, the StageEditor and its camera.
		public static void StartEditor(string resources_folder, string persistent_data_path)
		{
			EngineLoop.Reset(resources_folder, persistent_data_path);
			IngameLoaded = false;
			SceneManager.sceneLoaded += OnSceneLoaded;
			SceneManager.LoadScene("editor");
			EngineLoop.Frame();
		}

		public static GameObject CreateBooting()
		{
			GameObject go = new GameObject("GameSystem");
			go.SetActive(false);
			go.AddComponent<SocialIntergration>();
			go.AddComponent<IAPIntergration>();
			go.AddComponent<GameSystem>();
			go.SetActive(true);
			GameSystem.AddGameEvent("IngameSceneLoaded", (param) => { IngameLoaded = true; });
			return go;
		}

		private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			Debug.Log("Host: scene " + scene.name);
			switch (scene.name) {
				case "loading": CreateLoading(); break;
				case "ingame": CreateIngame(); break;
				case "editor": CreateBooting(); CreateEditor(); break;
			}
		}

		public static void CreateLoading()
		{
			GameObject camera = new GameObject("LoadingCamera");
			camera.AddComponent<Camera>();
			GameObject canvas = new GameObject("LoadingCanvas", typeof(RectTransform));
			canvas.SetActive(false);
			Add(canvas.transform, typeof(PanelLoading), true, new Dictionary<System.Type, Component>());
			canvas.SetActive(true);
		}

		public static void CreateIngame()
		{
			Dictionary<System.Type, Component> scene = ms_scene = new Dictionary<System.Type, Component>();
			GameObject root = new GameObject("Ingame");
			root.SetActive(false);

			CreateObjects(root, scene, typeof(GameCamera), typeof(BackgroundManager));

			GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
			canvas.transform.SetParent(root.transform);
			// the back and enter keys go to the panel in front.
			canvas.AddComponent<UIKeyInput>();
			foreach (var panel in ms_ingame) {
				GameObject go = new GameObject(panel.Item1.Name, typeof(RectTransform));
				go.transform.SetParent(canvas.transform);
				scene[panel.Item1] = AddWithCompanion(go, panel.Item1);
			}
			// the shop's coin tab is the in-app products panel, under the shop.
			PanelShop shop = (PanelShop)scene[typeof(PanelShop)];
			shop.m_tab_coin = scene[typeof(PanelShop_IAP)].gameObject;
			shop.m_tab_coin.transform.SetParent(shop.transform);
			// the actor and world pictures: blank placeholder art.
			UIResources resources = (UIResources)scene[typeof(UIResources)];
			resources.m_sprite_actor = Enumerable.Range(0, Type.EActorCount).Select(n => Resources.Load<Sprite>("UI/Actor/" + (Type.EActor)n)).ToArray();
			resources.m_sprite_world = Enumerable.Range(0, Type.EWorldCount).Select(n => Resources.Load<Sprite>("UI/World/" + (Type.EWorld)n)).ToArray();
			foreach (Component c in scene.Values.ToList()) Wire(c, scene, 0);
			foreach (var panel in ms_ingame) scene[panel.Item1].gameObject.SetActive(panel.Item2);

			// the scene's events: once the game is initialized, the chapter and level lists are built and the title comes up.
			UnityEngine.Events.UnityEvent initialize = ((PanelInitialize)scene[typeof(PanelInitialize)]).m_event_initialize;
			initialize.AddListener(((PanelChapterSelect)scene[typeof(PanelChapterSelect)]).Initialize);
			initialize.AddListener(((PanelLevelSelect)scene[typeof(PanelLevelSelect)]).Initialize);
			initialize.AddListener(() => {
				// the title comes in with its enter animation (after which it offers the daily reward).
				PanelTitle title = (PanelTitle)scene[typeof(PanelTitle)];
				PanelUILock.SetActive(true);
				title.gameObject.SetActive(true);
				title.m_ui_anim.OnEnter(() => PanelUILock.SetActive(false));
			});
			// the gameplay panel's count-down (its UITrigger's enable events): the message panel comes in with ready, go,
			// then the play starts and the message panel leaves.
			PanelGamePlay gameplay = (PanelGamePlay)scene[typeof(PanelGamePlay)];
			foreach (var (delay, actions) in new (float, UnityEngine.Events.UnityAction[])[] {
				(0.5f, new UnityEngine.Events.UnityAction[] { () => gameplay.ShowMessagePanel(true), gameplay.OnReady }),
				(1.5f, new UnityEngine.Events.UnityAction[] { gameplay.OnPreStart }),
				(2f, new UnityEngine.Events.UnityAction[] { gameplay.OnStart, () => gameplay.ShowMessagePanel(false) }) }) {
				DelayEvent evt = new DelayEvent { m_delay = delay, m_event = new UnityEngine.Events.UnityEvent() };
				foreach (UnityEngine.Events.UnityAction action in actions) evt.m_event.AddListener(action);
				gameplay.GetComponent<UITrigger>().m_enable_events.Add(evt);
			}
			// a star that lands in its place in the bar shows its effect.
			for (int i = 0; i < gameplay.m_stars_move.Length; ++i) {
				GameObject vfx = gameplay.m_star_vfxs[i];
				gameplay.m_stars_move[i].m_done_event.AddListener(() => vfx.SetActive(true));
			}

			// each flying coin's arrival plays the coin counter's landing sound and counts the counter on to the new total.
			PanelCoin coin = (PanelCoin)scene[typeof(PanelCoin)];
			foreach (UIMove move in coin.m_coin_moves) {
				move.m_done_event.AddListener(coin.OnAnimEnd);
				move.m_done_event.AddListener(() => coin.Refresh(false));
			}

			// the touch areas' EventTriggers: a finger down and up on either half of the screen is the panel's key.
			foreach (var (trigger, dir) in new[] { (gameplay.m_trigger_left, -1), (gameplay.m_trigger_right, 1) }) {
				EventTrigger events = trigger.gameObject.AddComponent<EventTrigger>();
				foreach (var (id, key) in new (EventTriggerType, Action<int>)[] { (EventTriggerType.PointerDown, gameplay.OnKeyDown), (EventTriggerType.PointerUp, gameplay.OnKeyUp) }) {
					EventTrigger.Entry entry = new EventTrigger.Entry { eventID = id };
					entry.callback.AddListener((data) => key(dir));
					events.triggers.Add(entry);
				}
			}

			root.SetActive(true);
		}

		/// The editor scene: the StageEditor and its StageEditorCamera, the game camera and the background.
		public static void CreateEditor()
		{
			Dictionary<System.Type, Component> scene = ms_scene = new Dictionary<System.Type, Component>();
			GameObject root = new GameObject("Editor");
			root.SetActive(false);
			CreateObjects(root, scene, typeof(GameCamera), typeof(BackgroundManager), typeof(StageEditor), typeof(StageEditorCamera));
			foreach (Component c in scene.Values.ToList()) Wire(c, scene, 0);
			// the editor camera looks at the grid (the y-z plane) from +x; its pick panel is what the mouse's ray hits (layer 0).
			StageEditorCamera editor_camera = (StageEditorCamera)scene[typeof(StageEditorCamera)];
			editor_camera.transform.position = new Vector3(10f, 0f, 0f);
			editor_camera.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
			editor_camera.GetComponent<Camera>().orthographic = true;
			editor_camera.m_pick_panel.transform.localPosition = new Vector3(0f, 0f, 10f);
			editor_camera.m_pick_panel.AddComponent<BoxCollider>().size = new Vector3(1000f, 1000f, 0.01f);
			root.SetActive(true);
		}

		/// The scene's managers, each on its own object.
		private static void CreateObjects(GameObject root, Dictionary<System.Type, Component> scene, params System.Type[] types)
		{
			foreach (System.Type type in types) {
				GameObject go = new GameObject(type.Name);
				go.transform.SetParent(root.transform);
				scene[type] = AddWithCompanion(go, type);
				// the camera's shake clip and its place, looking at the grid from +x tilted down, orthographic, as the scene
				// holds them; the top and bottom UI areas' edges are fixed UI objects (the UI camera's screen spans y -1 to 1).
				if (scene[type] is GameCamera camera) {
					camera.m_shake_clip = new[] { Resources.Load<AnimationClip>("Camera/shake") };
					camera.transform.position = new Vector3(10f, 0f, 0f);
					camera.transform.rotation = Quaternion.Euler(10f, -90f, 0f);
					camera.GetComponent<Camera>().orthographic = true;
					camera.m_area_top = Child(root.transform, "AreaTop").transform;
					camera.m_area_top.localPosition = new Vector3(0f, 0.8f, 0f);
					camera.m_area_bottom = Child(root.transform, "AreaBottom").transform;
					camera.m_area_bottom.localPosition = new Vector3(0f, -0.8f, 0f);
				}
			}
		}

		private static Component Add(Transform parent, System.Type type, bool active, Dictionary<System.Type, Component> scene)
		{
			GameObject go = new GameObject(type.Name, typeof(RectTransform));
			go.transform.SetParent(parent);
			Component c = go.AddComponent(type);
			Wire(c, scene, 0);
			go.SetActive(active);
			return c;
		}

		/// The components a script finds beside itself on its object.
		private static readonly Dictionary<System.Type, System.Type> ms_companions = new Dictionary<System.Type, System.Type> {
			{ typeof(UIAnimationColor), typeof(UnityEngine.UI.Image) },
			{ typeof(PanelGamePlay), typeof(UITrigger) },
			{ typeof(GameCamera), typeof(Camera) },
			{ typeof(StageEditorCamera), typeof(Camera) },
		};

		private static Component AddWithCompanion(GameObject go, System.Type type)
		{
			if (ms_companions.TryGetValue(type, out System.Type companion)) go.AddComponent(companion);
			return go.AddComponent(type);
		}

		/// How many objects the scene holds in an array, by "Class.field"; other arrays hold three (the stars).
		private static readonly Dictionary<string, Func<int>> ms_slots = new Dictionary<string, Func<int>> {
			{ "PanelLevelSelect.m_slots", () => Setting.m_chapter_stage_num },
			{ "StageEditor.m_grids", () => 0 },
			{ "PanelFreeGift.m_image_back", () => PanelFreeGift.m_num_of_item },
			{ "PanelFreeGift.m_text_rewards", () => PanelFreeGift.m_num_of_item },
			{ "PanelShop.m_panel_characters", () => Type.EActorCount },
			{ "PanelCardGashapon.m_panel_characters", () => Type.EActorCount },
			{ "PanelShop_IAP.m_text_prices", () => Type.EProductCount },
			{ "PanelShop_IAP.m_unable_products", () => Type.EProductCount },
			{ "PanelInitialize.m_safe_area_tm", () => 0 },
			{ "PanelInitialize.m_safe_area_tm_2", () => 0 },
			{ "PanelInitialize.m_android_only", () => 0 },
			{ "PanelInitialize.m_ios_only", () => 0 },
			{ "PanelInitialize.m_editor_only", () => 0 },
			{ "PanelInitialize.m_devbuild_only", () => 0 },
		};

		private static GameObject Child(Component c, string name)
		{
			GameObject child = new GameObject(name, typeof(RectTransform));
			child.transform.SetParent(c.transform, false);
			return child;
		}

		/// Fills the serialized references the scene would hold: the scene's own panels and managers where the
		/// field asks for one, else a blank child object with the asked component.
		private static void Wire(Component c, Dictionary<System.Type, Component> scene, int depth)
		{
			for (System.Type t = c.GetType(); null != t && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsStatic || 0 != (f.Attributes & FieldAttributes.NotSerialized) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
					System.Type ft = f.FieldType;
					if (ft.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(ft.GetElementType()) && depth <= 2) {
						System.Type et = ft.GetElementType();
						if (!(et == typeof(GameObject) || typeof(Component).IsAssignableFrom(et)) || ((Array)f.GetValue(c)).Length > 0) continue;
						int count = ms_slots.TryGetValue(t.Name + "." + f.Name, out Func<int> slots) ? slots() : 3;
						Array items = Array.CreateInstance(et, count);
						for (int n = 0; n < count; ++n) items.SetValue(Placeholder(c, f.Name + n, et, scene, depth), n);
						f.SetValue(c, items);
						continue;
					}
					if (!typeof(UnityEngine.Object).IsAssignableFrom(ft) || null != (UnityEngine.Object)f.GetValue(c)) continue;
					if (scene.TryGetValue(ft, out Component found)) { f.SetValue(c, found); continue; }
					if (ft == typeof(UIAnimationPlayer) && f.Name == "m_ui_anim") {
						// a panel's own show and hide animation sits on the panel's object.
						f.SetValue(c, c.GetComponent<UIAnimationPlayer>() ?? c.gameObject.AddComponent<UIAnimationPlayer>());
						continue;
					}
					if (depth > 2 || ft.IsAbstract || !(ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))) continue;
					f.SetValue(c, Placeholder(c, f.Name, ft, scene, depth));
				}
			}
		}

		/// A blank child object for a field of that type: the object itself, its transform, or the asked
		/// component (wired in turn).
		private static object Placeholder(Component c, string name, System.Type type, Dictionary<System.Type, Component> scene, int depth)
		{
			GameObject child = Child(c, name);
			if (type == typeof(GameObject)) return child;
			if (type == typeof(Transform) || type == typeof(RectTransform)) return child.transform;
			Component added = AddWithCompanion(child, type);
			Wire(added, scene, depth + 1);
			return added;
		}

		/// The game scene's panel or manager of that type (shown or hidden).
		public static T Get<T>() where T : Component { return ms_scene.TryGetValue(typeof(T), out Component c) ? (T)c : null; }

		/// Starts the selected stage the way the title's start button does: the title's start, the game mode's
		/// normal mode, then (when the mode asks for it) the chapter select's first chapter and the level select's
		/// selected stage. True once the player is in the stage.
		public static bool StartStage(int max_frames)
		{
			if (!WaitUnlocked(Get<PanelTitle>(), max_frames)) return false;
			Get<PanelTitle>().OnClick_Start();
			if (!WaitUnlocked(Get<PanelGameMode>(), max_frames)) return false;
			Get<PanelGameMode>().OnClick_Normal();
			EngineLoop.RunUntil(() => null != GameSystem.Get().Actor.Player || (Get<PanelChapterSelect>().isActiveAndEnabled && !PanelUILock.IsActived()), max_frames);
			if (null == GameSystem.Get().Actor.Player) {
				// the event system's click on the first chapter.
				PanelChapterSelect chapter_select = Get<PanelChapterSelect>();
				Vector2 chapter = chapter_select.m_drag_item_root.transform.GetChild(0).localPosition;
				Vector2 screen = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f + (chapter.y + chapter_select.m_trigger_drag_tm.anchoredPosition.y) * Screen.height / 1920f);
				UnityEngine.EventSystems.PointerEventData pointer = new UnityEngine.EventSystems.PointerEventData(null) { position = screen };
				chapter_select.m_trigger_drag.OnPointerDown(pointer);
				chapter_select.m_trigger_drag.OnPointerUp(pointer);
				if (!WaitUnlocked(Get<PanelLevelSelect>(), max_frames)) return false;
				// the level button of the selected stage.
				int stage = GameData.Get().SelectedStage().Get() % Setting.m_chapter_stage_num;
				Get<PanelLevelSelect>().m_slots[stage].GetComponentInChildren<PanelLevel>().OnClick();
			}
			return WaitUnlocked(Get<PanelGamePlay>(), max_frames) && null != GameSystem.Get().Actor.Player;
		}

		/// A key pressed for one frame and released the next.
		public static void PressKey(KeyCode key)
		{
			Input.SetKey(key, true);
			EngineLoop.Frame();
			Input.SetKey(key, false);
			EngineLoop.Frame();
		}

		/// Runs frames until the panel is shown and the UI is unlocked.
		public static bool WaitUnlocked(MonoBehaviour panel, int max_frames)
		{
			return EngineLoop.RunUntil(() => panel.isActiveAndEnabled && !PanelUILock.IsActived(), max_frames);
		}
	}
}
