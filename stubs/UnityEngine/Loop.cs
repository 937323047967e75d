// Stand-in for Unity's player loop and serializer (Unity cannot run here). Time is Unity's; EngineLoop is the
// stand-in's own class (not a Unity name) that the host and the tests call to run frames at a fixed 1/60 s.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>
		/// Time.deltaTime here always comes from the loop's fixed 1/60 s frames scaled by
		/// timeScale, while Unity measures real frame time and caps it with Time.maximumDeltaTime.
		/// </summary>
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float fixedTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
		/// <summary>
		/// This stub always gives the same number as frameCount; in Unity the rendered-frame count
		/// is kept apart from frameCount and the two can differ.
		/// </summary>
		public static int renderedFrameCount { get { return frameCount; } }

		internal static void Reset()
		{
			deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = fixedTime = 0f;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
			frameCount = 0;
		}
	}

	/// The stand-in's player loop (not a Unity class): the host and the tests run frames with it.
	public static class EngineLoop
	{
		public const float FrameTime = 1f / 60f;

		internal static readonly List<MonoBehaviour> ms_pending_start = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> ms_coroutines = new List<Coroutine>();
		private static readonly List<(Object, float)> ms_destroys = new List<(Object, float)>();
		internal static readonly List<Action> ms_frame_actions = new List<Action>();

		/// Set by Application.Quit.
		public static bool QuitRequested { get; internal set; }
		/// The URLs Application.OpenURL was given.
		public static readonly List<string> OpenedUrls = new List<string>();
		/// Every error and exception that Debug logged.
		public static readonly List<string> Errors = new List<string>();
		/// Print Debug.Log* to the console.
		public static bool PrintLog { get; set; } = true;

		/// Destroys every object, clears scenes, time, PlayerPrefs and input, and points Resources and
		/// Application.persistentDataPath at their folders.
		public static void Reset(string resources_folder, string persistent_data_path)
		{
			foreach (GameObject g in EngineRegistry.ms_objects.ToList()) if (!g.m_destroyed && null == g.transform.parent) g.DestroyNow();
			EngineRegistry.ms_objects.Clear();
			ms_pending_start.Clear();
			ms_coroutines.Clear();
			ms_destroys.Clear();
			ms_frame_actions.Clear();
			QuitRequested = false;
			OpenedUrls.Clear();
			Errors.Clear();
			Time.Reset();
			PlayerPrefs.Reset();
			Input.Reset();
			Physics.queriesHitTriggers = true;
			Physics.ResetStep();
			Application.targetFrameRate = -1;
			Resources.RootFolder = resources_folder;
			Resources.ClearCache();
			Application.persistentDataPath = persistent_data_path;
			SceneManagement.SceneManager.Reset();
			Social.Reset();
			Screen.SetResolution(1080, 1920, true);
		}

		public static void Run(int frames) { for (int n = 0; n < frames; ++n) Frame(); }
		public static void RunSeconds(float seconds) { Run((int)Math.Ceiling(seconds / FrameTime - 1e-4)); }
		public static bool RunUntil(Func<bool> condition, int max_frames)
		{
			for (int n = 0; n < max_frames; ++n) {
				if (condition()) return true;
				Frame();
			}
			return condition();
		}

		internal static void ScheduleDestroy(Object obj, float delay) { ms_destroys.Add((obj, Time.time + delay)); }

		private static IEnumerable<MonoBehaviour> Live()
		{
			return EngineRegistry.AllComponents().OfType<MonoBehaviour>().Where(b => b.m_started && b.isActiveAndEnabled && b.m_enabled_called).ToList();
		}
		private static void Message(string name)
		{
			foreach (MonoBehaviour b in Live()) if (!b.m_destroyed && b.isActiveAndEnabled && b.HasMessage(name)) b.Call(name);
		}

		/// One frame at 1/60 s.
		public static void Frame()
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = FrameTime;
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.unscaledTime += FrameTime;
			// This advances by exactly FrameTime per frame, so it tracks simulated time; Unity's
			// realtimeSinceStartup follows the real clock.
			Time.realtimeSinceStartup += FrameTime;
			Time.time += Time.deltaTime;

			RunStarts();

			// fixed steps
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f) {
				Time.fixedTime += Time.fixedDeltaTime;
				float dt = Time.deltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				// deltaTime is switched to fixedDeltaTime as Unity does, but Time.time keeps the
				// frame's value, while Unity's Time.time gives fixedTime inside FixedUpdate.
				Message("FixedUpdate");
				Physics.Step();
				Time.deltaTime = dt;
			}

			Message("Update");
			RunCoroutines(false);
			foreach (Action a in ms_frame_actions.ToList()) a();
			Animation.TickAll(Time.deltaTime);
			AudioSource.TickAll(Time.deltaTime);
			ParticleSystem.TickAll(Time.deltaTime);
			Message("LateUpdate");
			Message("OnGUI");
			RunCoroutines(true);
			Input.EndFrame();

			foreach (var d in ms_destroys.ToList()) {
				if (d.Item2 > Time.time) continue;
				ms_destroys.Remove(d);
				if (!Object.IsNull(d.Item1)) d.Item1.DestroyNow();
			}
		}

		private static void RunStarts()
		{
			while (ms_pending_start.Count > 0) {
				List<MonoBehaviour> list = ms_pending_start.ToList();
				ms_pending_start.Clear();
				foreach (MonoBehaviour b in list) {
					if (b.m_destroyed || b.m_started) continue;
					if (!b.isActiveAndEnabled) { continue; }
					b.m_started = true;
					b.Call("Start");
				}
			}
		}

		private static void RunCoroutines(bool end_of_frame)
		{
			foreach (Coroutine c in ms_coroutines.ToList()) {
				if (c.m_done) { ms_coroutines.Remove(c); continue; }
				if (c.m_owner.m_destroyed) { c.Stop(); ms_coroutines.Remove(c); continue; }
				if (c.Ready(end_of_frame)) c.Step();
			}
		}

		/// Sends OnApplicationPause(pause) to every active script, as Unity does when the app loses or gets focus.
		public static void Pause(bool pause)
		{
			foreach (MonoBehaviour b in EngineRegistry.AllComponents().OfType<MonoBehaviour>().Where(x => x.isActiveAndEnabled).ToList())
				if (b.HasMessage("OnApplicationPause")) b.Call("OnApplicationPause", pause);
		}

		/// Sends OnApplicationQuit to every active script, then destroys every object, as Unity does when it quits.
		public static void Quit()
		{
			Message("OnApplicationQuit");
			foreach (GameObject g in EngineRegistry.Objects().Where(x => null == x.transform.parent).ToList()) g.DestroyNow();
		}
	}

	/// Unity's serializer as the stand-in needs it: empty defaults for serialized fields, and Instantiate's deep copy.
	internal static class Serializer
	{
		private static readonly Assembly ms_engine = typeof(Object).Assembly;
		private static readonly HashSet<string> ms_bookkeeping = new HashSet<string> {
			"m_instance_id", "m_destroyed", "m_game_object", "m_awoken", "m_started", "m_enabled_called",
			"m_coroutines", "m_parent", "m_children",
		};

		private static IEnumerable<FieldInfo> Fields(System.Type type)
		{
			for (System.Type t = type; null != t && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || 0 != (f.Attributes & FieldAttributes.NotSerialized)) return false;
			if (f.DeclaringType.Assembly == ms_engine) return !ms_bookkeeping.Contains(f.Name);
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		private static bool IsSerializableClass(System.Type t)
		{
			if (t.IsAbstract || t.IsInterface || t.IsArray || t == typeof(string) || !t.IsClass) return false;
			if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsGenericType) return false;
			return 0 != (t.Attributes & TypeAttributes.Serializable) || (t.Assembly == ms_engine && t.Namespace == "UnityEngine.Events");
		}

		/// Unity's serializer leaves no serialized array, list, string or [Serializable] class null.
		internal static void InitSerializedFields(object target, int depth = 0)
		{
			// Nested [Serializable] objects are filled only down to depth 7 here, while Unity's
			// serializer goes down to its depth limit of 10.
			if (depth > 7) return;
			foreach (FieldInfo f in Fields(target.GetType())) {
				if (f.DeclaringType.Assembly == ms_engine && !f.DeclaringType.Namespace.StartsWith("UnityEngine.Events")) continue;
				if (!IsSerialized(f) || null != f.GetValue(target)) continue;
				System.Type t = f.FieldType;
				object v = null;
				if (t == typeof(string)) v = "";
				else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
				else if (IsSerializableClass(t) && null != t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)) {
					v = Activator.CreateInstance(t, true);
					InitSerializedFields(v, depth + 1);
				}
				if (null != v) f.SetValue(target, v);
			}
		}

		internal static GameObject CloneHierarchy(GameObject src, out Dictionary<object, object> map)
		{
			map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<(Component, Component)> pairs = new List<(Component, Component)>();
			GameObject copy = CopyObject(src, null, map, pairs);
			foreach (var p in pairs) CopyFields(p.Item1, p.Item2, map);
			foreach (var p in pairs) p.Item2.OnCloned(p.Item1);
			return copy;
		}

		private static GameObject CopyObject(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			GameObject g = new GameObject(src.name, true, src.transform is RectTransform);
			g.layer = src.layer;
			g.m_active_self = src.m_active_self;
			map[src] = g;
			map[src.transform] = g.transform;
			pairs.Add((src.transform, g.transform));
			if (null != parent) {
				g.transform.m_parent = parent;
				parent.m_children.Add(g.transform);
			}
			foreach (Component c in src.m_components) {
				if (c is Transform || c.m_destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_game_object = g;
				g.m_components.Add(n);
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach (Transform child in src.transform.m_children) CopyObject(child.m_game_object, g.transform, map, pairs);
			g.m_asset = false;
			return g;
		}

		private static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(src.GetType())) {
				if (f.IsStatic || f.IsLiteral || ms_bookkeeping.Contains(f.Name) && f.DeclaringType.Assembly == ms_engine) continue;
				bool engine = f.DeclaringType.Assembly == ms_engine;
				if (!engine && !IsSerialized(f)) continue;
				if (f.IsInitOnly && !engine) continue;
				object v = f.GetValue(src);
				object c = CopyValue(v, f.FieldType, map, engine);
				if (f.IsInitOnly && engine && ReferenceEquals(c, v) && v is ICollection) continue;
				f.SetValue(dst, c);
			}
		}

		private static object CopyValue(object v, System.Type declared, Dictionary<object, object> map, bool engine)
		{
			if (null == v) return null;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			System.Type t = v.GetType();
			if (t.IsValueType || v is string || v is Delegate) return v;
			// Reusing a copy already made keeps two fields that share one plain object shared, and
			// keeps cycles, in the clone; Unity serializes plain [Serializable] objects inline, so
			// each field gets its own copy.
			if (map.TryGetValue(v, out object seen)) return seen;
			if (v is Array a) {
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = n;
				for (int i = 0; i < a.Length; ++i) n.SetValue(CopyValue(a.GetValue(i), t.GetElementType(), map, engine), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList n = (IList)Activator.CreateInstance(t);
				map[v] = n;
				foreach (object e in (IList)v) n.Add(CopyValue(e, t.GetGenericArguments()[0], map, engine));
				return n;
			}
			if (IsSerializableClass(t) || (engine && t.Assembly == ms_engine && t.IsClass && !(v is IEnumerable))) {
				object n = null != t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)
					? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
				map[v] = n;
				CopyFields(v, n, map);
				return n;
			}
			// A serialized field of a type Unity can't serialize, such as a Dictionary, becomes
			// null in the clone here; Unity leaves such a field at the value the new instance's
			// own initializer gave it.
			return engine ? v : null;
		}
	}
}
