// Stand-in for UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems and
// UnityEngine.SceneManagement: the members the app's scripts and the example host call.
// Nothing is drawn. Not the Unity engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Listeners added with AddPersistentListener belong to the scene, as the ones set in the editor:
    /// a clone's event calls the clone's own objects.
    /// </summary>
    public abstract class UnityEventBase
    {
        List<(object target, MethodInfo method)> m_persistent = new List<(object, MethodInfo)>();

        /// <summary>
        /// Unity has no such member on UnityEventBase; there, persistent listeners come from the
        /// editor or from the editor-only UnityEventTools.AddPersistentListener.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            m_persistent.Add((target, target.GetType().GetMethod(methodName)));
        }

        public int GetPersistentEventCount() { return m_persistent.Count; }
        public Object GetPersistentTarget(int index) { return (Object)m_persistent[index].target; }
        public string GetPersistentMethodName(int index) { return m_persistent[index].method.Name; }

        protected void InvokePersistent(object[] args)
        {
            foreach (var (target, method) in m_persistent.ToList())
                method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
        }

        internal UnityEventBase CloneFor(IDictionary<object, object> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.m_persistent = m_persistent.Select(p => (map.TryGetValue(p.target, out object t) ? t : p.target, p.method)).ToList();
            return copy;
        }
    }

    /// <summary>
    /// Has no AddListener or Invoke here, unlike Unity's UnityEvent.
    /// </summary>
    public class UnityEvent : UnityEventBase
    {
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { m_listeners.Add(call); }
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var call in m_listeners.ToList()) call(arg0);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        /// <summary>
        /// Gives null when no texture is set, whereas Unity's RawImage falls back to the material's
        /// texture or to a white texture.
        /// </summary>
        public Texture mainTexture { get { return texture; } }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public string text = string.Empty;
        public SubmitEvent onEndEdit = new SubmitEvent();
    }

    public class ToggleGroup : Behaviour
    {
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleGroup group;
        public ToggleEvent onValueChanged = new ToggleEvent();
    }
}

namespace UnityEngine.EventSystems
{
    using UnityEngine.Events;

    public class EventSystem : Behaviour
    {
        /// <summary>
        /// Unity's default drag threshold is 10 pixels, not 5.
        /// </summary>
        public int pixelDragThreshold = 5;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag }

    /// <summary>Hands the pointer events it receives to the entries of the same type.</summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        /// <summary>
        /// Only down, up and drag reach the entries here, whereas Unity's EventTrigger also passes
        /// enter, exit, click and other events to their entries.
        /// </summary>
        void Raise(EventTriggerType type, BaseEventData data)
        {
            foreach (var entry in triggers.Where(e => e.eventID == type)) entry.callback.Invoke(data);
        }

        public void OnPointerDown(PointerEventData eventData) { Raise(EventTriggerType.PointerDown, eventData); }
        public void OnPointerUp(PointerEventData eventData) { Raise(EventTriggerType.PointerUp, eventData); }
        public void OnDrag(PointerEventData eventData) { Raise(EventTriggerType.Drag, eventData); }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag((PointerEventData)d);

        /// <summary>Calls the handler on each enabled component of the target that has it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            // Checks enabled only, whereas Unity also skips components on inactive objects and
            // logs a handler's exception instead of letting it propagate.
            var handlers = target.components.OfType<T>().Where(h => !(h is Behaviour b) || b.enabled).ToList();
            foreach (var h in handlers) functor(h, eventData);
            return handlers.Count > 0;
        }
    }
}
