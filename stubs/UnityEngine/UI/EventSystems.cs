// Stand-in for the Unity engine (UnityEngine.EventSystems): event data, handler interfaces, selection and event dispatch to components, no input module or raycasting; only the members the project calls.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public partial class EventSystem : UIBehaviour
    {
        /// <summary>
        /// Unlike Unity, no enabled system drives an input module each frame, so pointer events
        /// reach handlers only through calls to ExecuteEvents.
        /// </summary>
        private static readonly List<EventSystem> _systems = new List<EventSystem>();
        private GameObject _selected;
        private bool _selecting;

        // The most recently enabled event system, as in the engine.
        public static EventSystem current => _systems.Count > 0 ? _systems[0] : null;

        public GameObject currentSelectedGameObject => _selected;

        // Sends Deselect to the old selection and Select to the new one; a call made from inside
        // those handlers is ignored.
        public void SetSelectedGameObject(GameObject selected)
        {
            // Unity logs an error for the nested call; this stub returns without one.
            if (_selecting || selected == _selected)
            {
                return;
            }
            _selecting = true;
            try
            {
                var data = new BaseEventData(this);
                ExecuteEvents.Execute(_selected, data, ExecuteEvents.deselectHandler);
                _selected = selected;
                ExecuteEvents.Execute(_selected, data, ExecuteEvents.selectHandler);
            }
            finally
            {
                _selecting = false;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _systems.Remove(this);
            _systems.Insert(0, this);
        }

        protected override void OnDisable()
        {
            _systems.Remove(this);
            base.OnDisable();
        }
    }

    public partial class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        // Read-only in the engine (taken from the press raycast); here the host sets it.
        public Camera pressEventCamera { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    /// <summary>
    /// Values keep Unity's numbering; the gaps are engine trigger types this stub leaves out, such
    /// as Drop, Submit and Cancel.
    /// </summary>
    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Scroll = 7,
        Select = 9,
        Deselect = 10,
        BeginDrag = 13,
        EndDrag = 14
    }

    public partial class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
        IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler,
        ISelectHandler, IDeselectHandler
    {
        [Serializable]
        public partial class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public partial class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> m_Delegates;

        public List<Entry> triggers
        {
            get => m_Delegates ??= new List<Entry>();
            set => m_Delegates = value;
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in triggers.ToArray())
            {
                if (entry.eventID == id)
                {
                    entry.callback?.Invoke(eventData);
                }
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
        public virtual void OnScroll(PointerEventData eventData) => Execute(EventTriggerType.Scroll, eventData);
        public virtual void OnSelect(BaseEventData eventData) => Execute(EventTriggerType.Select, eventData);
        public virtual void OnDeselect(BaseEventData eventData) => Execute(EventTriggerType.Deselect, eventData);
    }

    public static partial class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d));
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (data is T typed)
            {
                return typed;
            }
            throw new ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(T)}");
        }

        // The components of an active target that handle T; behaviours must be enabled.
        private static List<T> GetHandlers<T>(GameObject target) where T : IEventSystemHandler
        {
            var handlers = new List<T>();
            if (target == null || !target.activeInHierarchy)
            {
                return handlers;
            }
            foreach (var handler in target.GetComponentsInChildren<T>(true))
            {
                var component = handler as Component;
                if (component != null && component.gameObject == target && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                {
                    handlers.Add(handler);
                }
            }
            return handlers;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = GetHandlers<T>(target);
            foreach (var handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }
    }
}
