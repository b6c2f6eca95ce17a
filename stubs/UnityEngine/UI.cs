// Stand-in of the Unity engine: events, the UI components and the event system.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        // A listener's exception is logged and the others still run.
        internal static void Call(Action call)
        {
            try
            {
                call();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                Call(() => call());
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                Call(() => call(arg0));
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        bool on;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        // A new value fires onValueChanged.
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class InputField : Selectable
    {
        public string text = string.Empty;

        public bool isFocused
        {
            get { return EventSystem.current.currentSelectedGameObject == gameObject; }
        }

        public void ActivateInputField()
        {
            EventSystem.current.currentSelectedGameObject = gameObject;
        }
    }

    public class Slider : Selectable
    {
        public float value;
    }

    // No layout here: dragging and scrolling the list move nothing.
    public class ScrollRect : Behaviour
    {
        public void OnBeginDrag(PointerEventData eventData)
        {
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        }

        public void OnScroll(PointerEventData data)
        {
        }
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerEnter,
        PointerExit,
        PointerDown,
        PointerUp,
        PointerClick,
        Drag,
        Drop,
        Scroll,
        BeginDrag,
        EndDrag
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored here, while Unity's BaseEventData keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public class EventTrigger : Behaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem
    {
        /// <summary>
        /// Always one static instance here, while Unity's current is the active EventSystem
        /// component and is null when there is none.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();
        /// <summary>
        /// Tests can set this directly, while in Unity it is read-only and changes only through
        /// SetSelectedGameObject.
        /// </summary>
        public GameObject currentSelectedGameObject { get; internal set; }

        // The stand-in's own: the object under the pointer, set by the player.
        public GameObject pointerTarget;

        // The object under the pointer and each parent, topmost first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // Results are appended to whatever the list holds, while Unity's RaycastAll clears the
            // list first.
            if (pointerTarget != null && pointerTarget.activeInHierarchy)
            {
                for (Transform t = pointerTarget.transform; t != null; t = t.parent)
                {
                    raycastResults.Add(new RaycastResult { gameObject = t.gameObject });
                }
            }
        }
    }
}
