// Stand-in for the Unity engine's UI: events, buttons, texts, input fields, event triggers and the
// event system, which tells whether the mouse is over a button.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (var call in listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0)
        {
            foreach (var call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class InputField : Component
    {
        public string text = "";
    }

    public class Button : UIBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    // A UI object that takes the pointer; screenRect is the part of the screen that it covers.
    public class UIBehaviour : Component
    {
        public Rect screenRect;
    }

    public enum EventTriggerType { PointerDown, PointerUp }

    public class EventTrigger : UIBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }

    public class EventSystem : Component
    {
        public static EventSystem current => Engine.Current.All<EventSystem>().FirstOrDefault();
        public bool IsPointerOverGameObject(int pointerId) =>
            Engine.Current.All<UIBehaviour>().Any(u => u.screenRect.Contains(Input.mousePosition));
    }
}
