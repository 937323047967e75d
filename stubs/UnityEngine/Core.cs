// Stand-in for Unity's engine core (Unity cannot run here): objects, the GameObject/Component/Transform
// hierarchy, MonoBehaviour messages and coroutines, Instantiate, Destroy and the serialized-field defaults,
// as Unity does them. EngineLoop (below Time) is the stand-in's own player loop; it is not a Unity name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 61, DontSave = 52 }
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public class Object
	{
		private static int ms_next_id = 1;
		internal int m_instance_id = ms_next_id++;
		internal bool m_destroyed;
		private string m_name = "";

		public virtual string name { get { return m_name; } set { m_name = value ?? ""; } }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return m_instance_id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return other is Object o ? this == o : (other == null && IsNull(this)); }
		public override int GetHashCode() { return m_instance_id; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineLoop.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) obj.DestroyNow(); }
		internal virtual void DestroyNow() { m_destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			go.transform.root.gameObject.m_dont_destroy = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Clone(original, parent, worldPositionStays, null, null);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Clone(original, null, false, position, rotation);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Clone(original, parent, false, position, rotation);
		}
		public static Object Instantiate(Object original) { return Clone(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, position, rotation); }

		private static Object Clone(Object original, Transform parent, bool stays, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) return original.MemberwiseCloneAsset();
			GameObject copy = Serializer.CloneHierarchy(src, out Dictionary<object, object> map);
			copy.name = src.name + "(Clone)";
			copy.m_scene = SceneManagement.SceneManager.ActiveSceneIndex;
			if (null != parent) copy.transform.SetParent(parent, stays);
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			copy.Register();
			copy.ActivateHierarchyIfNeeded();
			return original is GameObject ? copy : (Object)map[original];
		}
		internal virtual Object MemberwiseCloneAsset()
		{
			Object o = (Object)MemberwiseClone();
			o.m_instance_id = ms_next_id++;
			return o;
		}

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			if (typeof(GameObject) == typeof(T)) return EngineRegistry.Objects().Where(g => g.activeInHierarchy).Cast<T>().ToArray();
			return EngineRegistry.AllComponents().Where(c => c is T && c.gameObject.activeInHierarchy).Cast<T>().ToArray();
		}
		public static Object FindObjectOfType(System.Type type)
		{
			return EngineRegistry.AllComponents().FirstOrDefault(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy);
		}
	}

	/// Every live object of the loaded scenes (prefab assets are not among them).
	internal static class EngineRegistry
	{
		internal static readonly List<GameObject> ms_objects = new List<GameObject>();

		public static IEnumerable<GameObject> Objects() { return ms_objects.Where(g => !g.m_destroyed).ToList(); }
		public static IEnumerable<Component> AllComponents()
		{
			return Objects().SelectMany(g => g.m_components).Where(c => !c.m_destroyed).ToList();
		}
		public static IEnumerable<T> All<T>() where T : Component { return AllComponents().OfType<T>(); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_active_self = true;
		internal bool m_asset;
		internal bool m_registered;
		internal bool m_dont_destroy;
		internal int m_scene;
		private Transform m_transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params System.Type[] components) : this(name, false, Array.IndexOf(components, typeof(RectTransform)) >= 0)
		{
			foreach (System.Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asset, bool rect = false)
		{
			this.name = name;
			m_asset = asset;
			m_scene = SceneManagement.SceneManager.ActiveSceneIndex;
			m_transform = rect ? new RectTransform() : new Transform();
			m_transform.m_game_object = this;
			m_components.Add(m_transform);
			if (!asset) Register();
		}
		internal void Register()
		{
			foreach (GameObject g in SelfAndDescendants()) {
				if (g.m_registered || g.m_asset) continue;
				g.m_registered = true;
				EngineRegistry.ms_objects.Add(g);
			}
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool isStatic { get; set; }
		public bool activeSelf { get { return m_active_self; } }
		public bool activeInHierarchy
		{
			get {
				if (m_asset || m_destroyed) return false;
				for (Transform t = m_transform; null != t; t = t.m_parent) if (!t.m_game_object.m_active_self) return false;
				return true;
			}
		}
		public SceneManagement.Scene scene { get { return SceneManagement.SceneManager.GetSceneAt(m_dont_destroy ? -1 : m_scene); } }
		public bool CompareTag(string t) { return tag == t; }

		internal IEnumerable<GameObject> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform c in m_transform.m_children.ToList())
				foreach (GameObject g in c.m_game_object.SelfAndDescendants()) yield return g;
		}

		public void SetActive(bool value)
		{
			if (m_active_self == value) return;
			if (value) {
				m_active_self = true;
				ActivateHierarchyIfNeeded();
			}
			else {
				List<GameObject> was_active = SelfAndDescendants().Where(g => g.activeInHierarchy).ToList();
				m_active_self = false;
				foreach (GameObject g in was_active) g.OnBecameInactive();
			}
		}

		internal void ActivateHierarchyIfNeeded()
		{
			if (!activeInHierarchy) return;
			foreach (GameObject g in SelfAndDescendants().ToList()) {
				if (!g.activeInHierarchy) continue;
				foreach (Component c in g.m_components.ToList()) c.OnObjectActivated();
			}
		}

		private void OnBecameInactive()
		{
			foreach (Component c in m_components.ToList()) c.OnObjectDeactivated();
		}

		// components
		public Component AddComponent(System.Type type)
		{
			if (type == typeof(Transform) || type == typeof(RectTransform)) return m_transform;
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_game_object = this;
			Serializer.InitSerializedFields(c);
			m_components.Add(c);
			if (activeInHierarchy) c.OnObjectActivated();
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(System.Type type) { return m_components.FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c)); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { return m_components.FirstOrDefault(c => !c.m_destroyed && c.GetType().Name == type); }
		public Component[] GetComponents(System.Type type) { return m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() { return m_components.Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public Component GetComponentInChildren(System.Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public Component[] GetComponentsInChildren(System.Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			Collect(this, type, includeInactive, list);
			return list.ToArray();
		}
		private static void Collect(GameObject g, System.Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !g.m_active_self) return;
			list.AddRange(g.GetComponents(type));
			foreach (Transform c in g.m_transform.m_children) Collect(c.m_game_object, type, includeInactive, list);
		}
		public T GetComponentInParent<T>() { return GetComponentsInParent<T>(false).FirstOrDefault(); }
		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			for (Transform t = m_transform; null != t; t = t.m_parent)
				if (includeInactive || t.m_game_object.activeInHierarchy || m_asset) list.AddRange(t.m_game_object.GetComponents<T>());
			return list.ToArray();
		}

		// messages
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_components.ToList()) {
				if (!(c is MonoBehaviour mb) || c.m_destroyed) continue;
				received |= mb.Call(methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (GameObject g in SelfAndDescendants().ToList()) if (g.activeInHierarchy) g.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/")) {
				string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
				GameObject root = EngineRegistry.Objects().FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy);
				Transform t = root == null ? null : root.transform.Find(parts[1]);
				return (t != null && t.gameObject.activeInHierarchy) ? t.gameObject : null;
			}
			return EngineRegistry.Objects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) { return EngineRegistry.Objects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			bool was_active = activeInHierarchy;
			foreach (Transform child in m_transform.m_children.ToList()) child.m_game_object.DestroyNow();
			foreach (Component c in m_components.ToList()) c.DestroyComponent(was_active);
			if (null != m_transform.m_parent) m_transform.m_parent.m_children.Remove(m_transform);
			m_transform.m_parent = null;
			m_destroyed = true;
			EngineRegistry.ms_objects.Remove(this);
		}
	}

	public class Component : Object
	{
		internal GameObject m_game_object;
		internal bool m_awoken;

		public GameObject gameObject { get { return m_game_object; } }
		public Transform transform { get { return m_game_object?.transform; } }
		public string tag { get { return m_game_object.tag; } set { m_game_object.tag = value; } }
		public override string name { get { return null == m_game_object ? base.name : m_game_object.name; } set { if (null == m_game_object) base.name = value; else m_game_object.name = value; } }
		public bool CompareTag(string t) { return m_game_object.CompareTag(t); }

		public Component GetComponent(System.Type type) { return m_game_object.GetComponent(type); }
		public T GetComponent<T>() { return m_game_object.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_game_object.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { m_game_object.GetComponents(results); }
		public T GetComponentInChildren<T>() { return m_game_object.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_game_object.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_game_object.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_game_object.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_game_object.GetComponentsInChildren(includeInactive, results); }
		public T GetComponentInParent<T>() { return m_game_object.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return m_game_object.GetComponentsInParent<T>(includeInactive); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_game_object.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_game_object.BroadcastMessage(methodName, value, options); }

		/// Called on an Instantiate copy once its fields are copied from the source.
		internal virtual void OnCloned(Component source) { }
		internal virtual void OnObjectActivated() { }
		internal virtual void OnObjectDeactivated() { }
		internal virtual void DestroyComponent(bool was_active)
		{
			m_destroyed = true;
			m_game_object?.m_components.Remove(this);
		}
		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			if (this is Transform) { m_game_object.DestroyNow(); return; }
			DestroyComponent(m_game_object.activeInHierarchy);
		}
	}

	public class Behaviour : Component
	{
		private bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set {
				if (m_enabled == value) return;
				m_enabled = value;
				if (null == m_game_object || !m_game_object.activeInHierarchy || !m_awoken) return;
				if (value) EnableNow(); else DisableNow();
			}
		}
		public bool isActiveAndEnabled { get { return m_enabled && null != m_game_object && m_game_object.activeInHierarchy; } }

		internal virtual void EnableNow() { }
		internal virtual void DisableNow() { }
	}

	public class MonoBehaviour : Behaviour
	{
		private static readonly Dictionary<(System.Type, string), MethodInfo> ms_methods = new Dictionary<(System.Type, string), MethodInfo>();
		internal bool m_started;
		internal bool m_enabled_called;
		private readonly List<Coroutine> m_coroutines = new List<Coroutine>();
		private readonly List<(string, float, float)> m_invokes = new List<(string, float, float)>();

		public bool useGUILayout { get; set; } = true;

		internal static MethodInfo FindMethod(System.Type type, string name)
		{
			if (ms_methods.TryGetValue((type, name), out MethodInfo m)) return m;
			for (System.Type t = type; null != t && t != typeof(MonoBehaviour); t = t.BaseType) {
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
				if (null != m) break;
			}
			ms_methods[(type, name)] = m;
			return m;
		}

		/// Calls a message by name (private too); true when the script has it.
		internal bool Call(string name, object arg = null)
		{
			MethodInfo m = FindMethod(GetType(), name);
			if (null == m) return false;
			object result;
			try {
				result = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { arg } : null);
			}
			catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
				return true;
			}
			if (result is IEnumerator routine && m.ReturnType == typeof(IEnumerator)) StartCoroutine(routine);
			return true;
		}
		internal bool HasMessage(string name) { return null != FindMethod(GetType(), name); }

		internal override void OnObjectActivated()
		{
			if (!m_awoken) {
				m_awoken = true;
				Call("Awake");
				if (m_destroyed || !m_game_object.activeInHierarchy) return;
			}
			if (enabled) EnableNow();
		}
		internal override void OnObjectDeactivated()
		{
			if (m_awoken && enabled) DisableNow();
			StopAllCoroutines();
		}
		internal override void EnableNow()
		{
			if (m_enabled_called) return;
			m_enabled_called = true;
			if (!m_started) EngineLoop.ms_pending_start.Add(this);
			Call("OnEnable");
		}
		internal override void DisableNow()
		{
			if (!m_enabled_called) return;
			m_enabled_called = false;
			Call("OnDisable");
		}
		internal override void DestroyComponent(bool was_active)
		{
			if (m_destroyed) return;
			if (was_active && m_enabled_called) DisableNow();
			StopAllCoroutines();
			m_destroyed = true;
			if (m_awoken) {
				m_destroyed = false;
				Call("OnDestroy");
				m_destroyed = true;
			}
			m_game_object?.m_components.Remove(this);
		}

		// coroutines
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (null == routine) throw new NullReferenceException("routine is null");
			Coroutine c = new Coroutine(this, routine);
			m_coroutines.Add(c);
			EngineLoop.ms_coroutines.Add(c);
			c.Step();
			return c;
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = FindMethod(GetType(), methodName);
			return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null));
		}
		public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in m_coroutines.ToList()) if (c.m_root == routine) c.Stop(); }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in m_coroutines.ToList()) if (c.m_root.GetType().Name.Contains("<" + methodName + ">")) c.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in m_coroutines.ToList()) c.Stop(); }
		internal void RemoveCoroutine(Coroutine c) { m_coroutines.Remove(c); }

		// invoke
		public void Invoke(string methodName, float time) { m_invokes.Add((methodName, Time.time + time, -1f)); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { m_invokes.Add((methodName, Time.time + time, repeatRate)); }
		public void CancelInvoke() { m_invokes.Clear(); }
		public void CancelInvoke(string methodName) { m_invokes.RemoveAll(i => i.Item1 == methodName); }
		public bool IsInvoking(string methodName) { return m_invokes.Any(i => i.Item1 == methodName); }
		public bool IsInvoking() { return m_invokes.Count > 0; }
		internal void RunInvokes()
		{
			for (int n = 0; n < m_invokes.Count; ++n) {
				var inv = m_invokes[n];
				if (inv.Item2 > Time.time) continue;
				if (inv.Item3 < 0f) m_invokes.RemoveAt(n--);
				else m_invokes[n] = (inv.Item1, inv.Item2 + Mathf.Max(inv.Item3, 0.0001f), inv.Item3);
				Call(inv.Item1);
			}
		}

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private float m_until;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; m_until = -1f; }
		public override bool keepWaiting
		{
			get {
				if (m_until < 0f) m_until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < m_until) return true;
				m_until = -1f;
				return false;
			}
		}
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> m_predicate;
		public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting { get { return !m_predicate(); } }
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> m_predicate;
		public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting { get { return m_predicate(); } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_root;
		private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		private object m_wait;
		private float m_wait_until;
		internal bool m_done;
		internal bool m_end_of_frame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_root = routine;
			m_stack.Push(routine);
		}

		internal void Stop()
		{
			m_done = true;
			m_owner.RemoveCoroutine(this);
		}

		internal bool Ready(bool end_of_frame)
		{
			if (m_done) return false;
			if (m_end_of_frame) return end_of_frame;
			if (end_of_frame) return false;
			switch (m_wait) {
				case null: return true;
				case WaitForSeconds _: return Time.time >= m_wait_until;
				case Coroutine c: return c.m_done;
				case AsyncOperation op: return op.isDone;
				case IEnumerator e: return !e.MoveNext();
				default: return true;
			}
		}

		/// Runs the routine to its next yield.
		internal void Step()
		{
			m_wait = null;
			m_end_of_frame = false;
			while (!m_done) {
				IEnumerator top = m_stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				}
				catch (Exception e) {
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!more) {
					m_stack.Pop();
					if (m_stack.Count == 0) { Stop(); return; }
					continue;
				}
				object y = top.Current;
				if (y is CustomYieldInstruction cy) {
					if (!cy.keepWaiting) continue;
					m_wait = cy;
				}
				else if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
				else if (y is WaitForEndOfFrame) m_end_of_frame = true;
				else if (y is WaitForSeconds w) { m_wait = w; m_wait_until = Time.time + w.m_seconds; }
				else if (y is Coroutine c) { if (c.m_done) continue; m_wait = c; }
				else if (y is AsyncOperation op) { if (op.isDone) continue; m_wait = op; }
				else m_wait = null;
				return;
			}
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		private Vector3 m_local_position = Vector3.zero;
		private Quaternion m_local_rotation = Quaternion.identity;
		private Vector3 m_local_scale = Vector3.one;

		public Vector3 localPosition { get { return m_local_position; } set { m_local_position = value; } }
		public Quaternion localRotation { get { return m_local_rotation; } set { m_local_rotation = value; } }
		public Vector3 localScale { get { return m_local_scale; } set { m_local_scale = value; } }
		public Vector3 localEulerAngles { get { return m_local_rotation.eulerAngles; } set { m_local_rotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return null == m_parent ? m_local_position : m_parent.TransformPoint(m_local_position); }
			set { m_local_position = null == m_parent ? value : m_parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return null == m_parent ? m_local_rotation : m_parent.rotation * m_local_rotation; }
			set { m_local_rotation = null == m_parent ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale
		{
			get { return null == m_parent ? m_local_scale : Mul(m_parent.lossyScale, m_local_scale); }
		}
		public Vector3 forward { get { return rotation * new Vector3(0f, 0f, 1f); } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * new Vector3(1f, 0f, 0f); } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = m_local_position + m_local_rotation * Mul(m_local_scale, p);
			return null == m_parent ? local : m_parent.TransformPoint(local);
		}
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 in_parent = null == m_parent ? p : m_parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_local_rotation) * (in_parent - m_local_position);
			return new Vector3(Div(v.x, m_local_scale.x), Div(v.y, m_local_scale.y), Div(v.z, m_local_scale.z));
		}
		private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
		internal static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 TransformVector(Vector3 v) { return TransformPoint(v) - TransformPoint(Vector3.zero); }

		public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
		public void Translate(Vector3 t) { position += rotation * t; }
		public void Translate(Vector3 t, Space relativeTo) { position += relativeTo == Space.World ? t : rotation * t; }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler); }
		public void Rotate(Vector3 euler, Space relativeTo)
		{
			if (relativeTo == Space.Self) Rotate(euler);
			else rotation = Quaternion.Euler(euler) * rotation;
		}
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.x * dir.x + dir.y * dir.y + dir.z * dir.z > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		// hierarchy
		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (null != t.m_parent) t = t.m_parent; return t; } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		public IEnumerator GetEnumerator() { return m_children.ToList().GetEnumerator(); }
		public bool IsChildOf(Transform p) { for (Transform t = this; null != t; t = t.m_parent) if (t == p) return true; return false; }
		public int GetSiblingIndex() { return null == m_parent ? 0 : m_parent.m_children.IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			if (null == m_parent) return;
			m_parent.m_children.Remove(this);
			m_parent.m_children.Insert(Mathf.Clamp(index, 0, m_parent.m_children.Count), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public void DetachChildren() { foreach (Transform c in m_children.ToList()) c.SetParent(null); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_parent) return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool was_active = m_game_object.activeInHierarchy;
			m_parent?.m_children.Remove(this);
			m_parent = p;
			p?.m_children.Add(this);
			if (null != p) {
				if (!p.m_game_object.m_asset && m_game_object.m_asset) foreach (GameObject g in m_game_object.SelfAndDescendants()) g.m_asset = false;
				m_game_object.Register();
			}
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = null == p ? Vector3.one : p.lossyScale;
				m_local_scale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			bool now_active = m_game_object.activeInHierarchy;
			if (!was_active && now_active) m_game_object.ActivateHierarchyIfNeeded();
			else if (was_active && !now_active)
				foreach (GameObject g in m_game_object.SelfAndDescendants().ToList())
					if (g.m_active_self) foreach (Component c in g.m_components.ToList()) c.OnObjectDeactivated();
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/')) {
				if (part.Length == 0) continue;
				t = t.m_children.FirstOrDefault(c => c.m_game_object.name == part);
				if (null == t) return null;
			}
			return t;
		}
		public Transform FindChild(string n) { return Find(n); }
	}

	public enum Space { World = 0, Self = 1 }

	public class RectTransform : Transform
	{
		private static Vector2 Mul2(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
		public Vector2 anchoredPosition { get { return new Vector2(localPosition.x, localPosition.y); } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Mul2(sizeDelta, pivot); }
			set {
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += Mul2(d, new Vector2(1f, 1f) - pivot);
			}
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Mul2(sizeDelta, new Vector2(1f, 1f) - pivot); }
			set {
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += Mul2(d, pivot);
			}
		}
		public Rect rect
		{
			get {
				Vector2 size = sizeDelta;
				if (null != m_parent && m_parent is RectTransform pr) size += Mul2(new Vector2(pr.rect.width, pr.rect.height), anchorMax - anchorMin);
				else size += Mul2(new Vector2(Screen.width, Screen.height), anchorMax - anchorMin);
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 s = sizeDelta;
			if (axis == Axis.Horizontal) s.x = size; else s.y = size;
			sizeDelta = s;
		}
		public enum Axis { Horizontal = 0, Vertical = 1 }
	}
}
