// Stand-in for UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems (Unity cannot run here):
// the UI graphics keep what the code sets (text, font, sprite, colour, fill, value...) and draw nothing;
// UnityEvent holds its listeners and calls them; the pointer event data and the
// handler interfaces are the shapes the event system would deliver.
// Only the members the game's code calls.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[System.Serializable]
	public class UnityEvent
	{
		private readonly List<UnityAction> m_listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_listeners.Add(call); }

		// As Unity: the listeners of the moment of the call, in the order they were added.
		public void Invoke()
		{
			UnityAction[] calls = m_listeners.ToArray();
			for (int i = 0; i < calls.Length; ++i) {
				calls[i]();
			}
		}
	}

	public delegate void UnityAction<T0>(T0 arg0);

	[System.Serializable]
	public class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { m_listeners.Add(call); }

		public void Invoke(T0 arg0)
		{
			UnityAction<T0>[] calls = m_listeners.ToArray();
			for (int i = 0; i < calls.Length; ++i) {
				calls[i](arg0);
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}

	public class EventSystem : UIBehaviour
	{
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
	}

	public interface IEventSystemHandler { }

	public enum EventTriggerType { PointerDown = 2, PointerUp = 3, PointerClick = 4 }

	// As Unity's EventTrigger: the scene's listeners for the pointer events its object receives.
	public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[System.Serializable]
		public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

		[System.Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();

		private void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (Entry entry in triggers) {
				if (entry.eventID == id) entry.callback.Invoke(eventData);
			}
		}
		public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
	}

	// As Unity's ExecuteEvents: the event system hands an event to every handler on the target object.
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return (h, d) => h.OnPointerDown((PointerEventData)d); } }
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return (h, d) => h.OnPointerUp((PointerEventData)d); } }

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			bool handled = false;
			foreach (T handler in target.GetComponents<T>()) {
				if (handler is Behaviour b && !b.isActiveAndEnabled) continue;
				functor(handler, eventData);
				handled = true;
			}
			return handled;
		}
	}
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public abstract class Graphic : UIBehaviour
	{
		private Color m_color = Color.white;
		private Material m_material;
		private Material m_default_material;

		public virtual Color color { get { return m_color; } set { m_color = value; } }

		public bool raycastTarget { get; set; } = true;

		// As Unity: with no material set, the graphic answers its default UI material.
		public virtual Material material
		{
			get {
				if (null != m_material) {
					return m_material;
				}
				if (null == m_default_material) {
					m_default_material = new Material();
					m_default_material.name = "Default UI Material";
				}
				return m_default_material;
			}
			set { m_material = value; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		private string m_text = string.Empty;

		public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }

		public Font font { get; set; }

		public int fontSize { get; set; } = 14;

		public FontStyle fontStyle { get; set; } = FontStyle.Normal;
	}

	public class Image : MaskableGraphic
	{
		private float m_fill_amount = 1.0f;

		public Sprite sprite { get; set; }

		public float fillAmount { get { return m_fill_amount; } set { m_fill_amount = Mathf.Clamp01(value); } }
	}

	public class Selectable : UIBehaviour
	{
	}

	public class Button : Selectable
	{
	}

	public class Slider : Selectable
	{
		private float m_value = 0.0f;

		// Unity's default range is 0..1; the value is kept inside it.
		public virtual float value { get { return m_value; } set { m_value = Mathf.Clamp01(value); } }
	}

	public class InputField : Selectable
	{
	}
}
