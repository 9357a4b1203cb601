// Stand-in for Unity's UI, events and event-system types the project uses.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        /// <summary>Listeners wired in the scene (target, method name); Instantiate copies them, pointed at the clones.</summary>
        readonly List<KeyValuePair<Object, string>> persistent = new List<KeyValuePair<Object, string>>();
        protected readonly List<Delegate> calls = new List<Delegate>();

        /// <summary>Host side: wires a method as the scene file would.</summary>
        public void AddPersistentListener(Object target, string methodName) => persistent.Add(new KeyValuePair<Object, string>(target, methodName));

        public void RemoveAllListeners() => calls.Clear();

        internal UnityEventBase Clone(Dictionary<Object, Object> map)
        {
            var e = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (var p in persistent) e.persistent.Add(new KeyValuePair<Object, string>((Object)Object.Remap(p.Key, map), p.Value));
            return e;
        }

        protected void InvokeAll(object[] args)
        {
            foreach (var p in persistent)
            {
                var m = Host.Method(p.Key.GetType(), p.Value);
                m.Invoke(p.Key, m.GetParameters().Length == 0 ? null : args);
            }
            foreach (var d in calls.ToArray()) d.DynamicInvoke(args);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() => InvokeAll(new object[0]);
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic { }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        /// <summary>Setting a new value invokes onValueChanged.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// Setting it raises no event, unlike Unity's InputField, which invokes onValueChanged.
        /// </summary>
        public string text = "";
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// A plain field: unlike Unity's Slider, it is not clamped to a range and raises no change
        /// event.
        /// </summary>
        public float value;
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public float horizontalNormalizedPosition;
    }

    /// <summary>
    /// No layout happens here: padding, spacing and cellSize are stored but never place children,
    /// unlike Unity.
    /// </summary>
    public class GridLayoutGroup : Behaviour
    {
        public RectOffset padding = new RectOffset();
        public Vector2 spacing;
        public Vector2 cellSize;
    }

    public class ContentSizeFitter : Behaviour { }
}
