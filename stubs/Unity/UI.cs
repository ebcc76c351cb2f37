// Stand-in for the Unity engine (not the engine): UI components, UnityEvent and the pointer event interfaces.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public class UnityEvent
	{
		private readonly List<UnityAction> m_calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_calls.Add(call); }
		public void RemoveListener(UnityAction call) { m_calls.RemoveAll(c => c == call); }

		/// <summary>Calls the listeners present when it starts, in the order they were added.</summary>
		public void Invoke()
		{
			foreach (UnityAction call in m_calls.ToArray())
			{
				call();
			}
		}
	}

	public class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { m_calls.Add(call); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in m_calls.ToArray())
			{
				call(arg0);
			}
		}
	}
}

namespace UnityEngine.UI
{
	/// <summary>The host clicks a button by invoking onClick.</summary>
	public class Button : MonoBehaviour
	{
		public UnityEvent onClick { get; } = new UnityEvent();
		public bool interactable { get; set; } = true;
	}

	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;

		/// <summary>The first Canvas on this object or above it.</summary>
		public Canvas canvas
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Canvas found = t.gameObject.GetComponent<Canvas>();
					if (found != null)
					{
						return found;
					}
				}
				return null;
			}
		}
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}

	public class Toggle : MonoBehaviour
	{
		private bool m_isOn;

		public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

		/// <summary>Setting a new value raises onValueChanged, as in Unity.</summary>
		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				if (m_isOn == value)
				{
					return;
				}
				m_isOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		[SerializeField] private RectTransform m_Content;

		public RectTransform content
		{
			get { return m_Content; }
		}

		public bool vertical { get; set; } = true;
	}

	public class ContentSizeFitter : MonoBehaviour
	{
	}
}

namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

	/// <summary>Made by the host when it plays a pointer gesture.</summary>
	public class PointerEventData
	{
		public Vector2 position { get; set; }
		public bool dragging { get; set; }
	}
}
