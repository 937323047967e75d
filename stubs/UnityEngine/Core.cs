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
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public class Object
	{
		private static int ms_next_id = 1;
		internal int m_instance_id = ms_next_id++;
		internal bool m_destroyed;
		private string m_name = "";

		public virtual string name { get { return m_name; } set { m_name = value ?? ""; } }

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
		/// <summary>
		/// allowDestroyingAssets is ignored here, so an asset object is marked destroyed as well;
		/// Unity refuses to destroy an asset unless that flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) obj.DestroyNow(); }
		internal virtual void DestroyNow() { m_destroyed = true; }

		/// <summary>
		/// This stub marks the root of the target's hierarchy, whatever object is passed; Unity
		/// acts only on a root GameObject or a component on one, and for a child it logs a warning
		/// and keeps nothing.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			go.transform.root.gameObject.m_dont_destroy = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static Object Instantiate(Object original) { return Clone(original); }

		private static Object Clone(Object original)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) return original.MemberwiseCloneAsset();
			GameObject copy = Serializer.CloneHierarchy(src, out Dictionary<object, object> map);
			copy.name = src.name + "(Clone)";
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
		private Transform m_transform;

		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params System.Type[] components) : this(name, false, Array.IndexOf(components, typeof(RectTransform)) >= 0)
		{
			foreach (System.Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asset, bool rect = false)
		{
			this.name = name;
			m_asset = asset;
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
		/// <summary>
		/// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for others.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return m_active_self; } }
		public bool activeInHierarchy
		{
			get {
				if (m_asset || m_destroyed) return false;
				for (Transform t = m_transform; null != t; t = t.m_parent) if (!t.m_game_object.m_active_self) return false;
				return true;
			}
		}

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
			// Only the asked type is added: RequireComponent and DisallowMultipleComponent
			// attributes are not read here, unlike Unity, which adds the required components first
			// and refuses a second disallowed one.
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
		public Component[] GetComponents(System.Type type) { return m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() { return m_components.Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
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
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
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
		public override string name { get { return null == m_game_object ? base.name : m_game_object.name; } set { if (null == m_game_object) base.name = value; else m_game_object.name = value; } }

		public T GetComponent<T>() { return m_game_object.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_game_object.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_game_object.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_game_object.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_game_object.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_game_object.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_game_object.GetComponentInParent<T>(); }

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
				Debug.LogError(e.InnerException);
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
		public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in m_coroutines.ToList()) c.Stop(); }
		internal void RemoveCoroutine(Coroutine c) { m_coroutines.Remove(c); }
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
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

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		private object m_wait;
		internal bool m_done;
		internal bool m_end_of_frame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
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
					Debug.LogError(e);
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
				else if (y is Coroutine c) { if (c.m_done) continue; m_wait = c; }
				else if (y is AsyncOperation op) { if (op.isDone) continue; m_wait = op; }
				else m_wait = null;
				return;
			}
		}
	}

	public class Transform : Component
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
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = m_local_position + m_local_rotation * Mul(m_local_scale, p);
			return null == m_parent ? local : m_parent.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 in_parent = null == m_parent ? p : m_parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_local_rotation) * (in_parent - m_local_position);
			return new Vector3(Div(v.x, m_local_scale.x), Div(v.y, m_local_scale.y), Div(v.z, m_local_scale.z));
		}
		private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
		internal static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

		// hierarchy
		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (null != t.m_parent) t = t.m_parent; return t; } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }

		public void SetParent(Transform p) { SetParent(p, true); }
		/// <summary>
		/// No OnTransformParentChanged or OnTransformChildrenChanged message is sent here, while
		/// Unity sends them when the parent changes.
		/// </summary>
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
	}

	public class RectTransform : Transform
	{
		private static Vector2 Mul2(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
		/// <summary>
		/// Here anchoredPosition is simply localPosition's x and y whatever the anchors; in Unity
		/// it is measured from the anchors' reference point, so it equals localPosition only when
		/// that point sits at the parent's pivot.
		/// </summary>
		public Vector2 anchoredPosition { get { return new Vector2(localPosition.x, localPosition.y); } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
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
	}
}
