// Stand-in for Unity's UnityEngine.EventSystems core: UIBehaviour, ExecuteEvents, EventSystem (selection, host tap delivery), raycaster and input module bases.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (data is T t) return t;
            throw new ArgumentException("Invalid type: " + data?.GetType() + " passed to event expecting " + typeof(T));
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = (h, d) => h.OnUpdateSelected(d);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);

        // Handlers of T on the object: its components that implement T, skipping disabled behaviours; none on an inactive object.
        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (var c in go.GetComponents<Component>())
            {
                if (c is not T h) continue;
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                list.Add(h);
            }
            return list;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    /// <summary>
    /// Has no Update here, so no input module processing, raycasting or per-frame updateSelected
    /// events happen; Unity's EventSystem drives its modules every frame.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            // Puts any system at the front, even one never registered; Unity logs an error for a
            // system not in its list and only moves a registered one.
            set { if (value == null) return; s_Systems.Remove(value); s_Systems.Insert(0, value); }
        }

        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] bool m_sendNavigationEvents = true;
        [SerializeField] int m_DragThreshold = 10;
        GameObject m_CurrentSelected;

        public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
        public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting { get; private set; }
        /// <summary>
        /// Returns any BaseInputModule on this object, enabled or not; Unity uses the module it
        /// activated from among the enabled ones.
        /// </summary>
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

        protected override void OnEnable() { base.OnEnable(); if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }
        /// <summary>
        /// Unity selects firstSelectedGameObject when an input module activates, not in
        /// EventSystem.Start.
        /// </summary>
        protected override void Start() { base.Start(); if (m_FirstSelected != null && m_CurrentSelected == null) SetSelectedGameObject(m_FirstSelected); }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            if (selected == m_CurrentSelected) return;
            alreadySelecting = true;
            try
            {
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }

        // Host hook (not Unity API): set while the host's pointer is over UI; a tap in progress counts too.
        public static bool hostPointerOverUI;
        static bool s_InTap;
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        /// <summary>
        /// pointerId is ignored here; Unity asks the current input module about that pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => hostPointerOverUI || s_InTap;

        // Host hook (not Unity API): a finger tap on `target` as the touch input module delivers it: pointer enter, selection
        // change, pointer down (bubbling up), pointer up, click on the pressed object when it is also the click handler under
        // the finger, then pointer exit. Nothing happens when the object is inactive or a CanvasGroup above blocks raycasts.
        // Returns the GameObject whose click handlers ran, or null.
        public static GameObject Tap(GameObject target, Vector2 screenPosition = default)
        {
            if (target == null || !target.activeInHierarchy || !RaycastsReach(target)) return null;
            var es = current;
            var ev = new PointerEventData(es)
            {
                position = screenPosition, pressPosition = screenPosition, pointerId = 0, button = PointerEventData.InputButton.Left,
                eligibleForClick = true, clickCount = 1, clickTime = Time.realtimeSinceStartup,
            };
            ev.pointerCurrentRaycast = ev.pointerPressRaycast = new RaycastResult { gameObject = target, screenPosition = screenPosition };
            s_InTap = true;
            try
            {
                var entered = new List<GameObject>();
                for (var t = target.transform; t != null; t = t.parent) entered.Add(t.gameObject);
                foreach (var go in entered) { ExecuteEvents.Execute(go, ev, ExecuteEvents.pointerEnterHandler); ev.hovered.Add(go); }
                ev.pointerEnter = target;

                if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(target) != es.currentSelectedGameObject)
                    es.SetSelectedGameObject(null, ev);
                var pressed = ExecuteEvents.ExecuteHierarchy(target, ev, ExecuteEvents.pointerDownHandler)
                              ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                ev.pointerPress = pressed;
                ev.rawPointerPress = target;

                GameObject clicked = null;
                if (pressed != null) ExecuteEvents.Execute(pressed, ev, ExecuteEvents.pointerUpHandler);
                var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                if (pressed != null && pressed == clickHandler && ev.eligibleForClick)
                {
                    ExecuteEvents.Execute(pressed, ev, ExecuteEvents.pointerClickHandler);
                    clicked = pressed;
                }
                ev.eligibleForClick = false;
                ev.pointerPress = null;
                ev.rawPointerPress = null;

                foreach (var go in entered) ExecuteEvents.Execute(go, ev, ExecuteEvents.pointerExitHandler);
                ev.hovered.Clear();
                ev.pointerEnter = null;
                return clicked;
            }
            finally { s_InTap = false; }
        }

        // False when a CanvasGroup on the object or above it has blocksRaycasts off (up to one that ignores parent groups).
        static bool RaycastsReach(GameObject target)
        {
            for (var t = target.transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.blocksRaycasts) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        public override string ToString() => "<b>Selected:</b>" + currentSelectedGameObject;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        /// <summary>
        /// Unity declares eventCamera abstract, along with an abstract Raycast method; here the
        /// camera is null and there is no Raycast at all.
        /// </summary>
        public virtual Camera eventCamera => null;
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();
    }

    // The headless host delivers taps through EventSystem.Tap, so this module only carries its settings.
    public class StandaloneInputModule : BaseInputModule
    {
        [SerializeField] string m_HorizontalAxis = "Horizontal";
        [SerializeField] string m_VerticalAxis = "Vertical";
        [SerializeField] string m_SubmitButton = "Submit";
        [SerializeField] string m_CancelButton = "Cancel";
        [SerializeField] float m_InputActionsPerSecond = 10;
        [SerializeField] float m_RepeatDelay = 0.5f;
        public string horizontalAxis { get => m_HorizontalAxis; set => m_HorizontalAxis = value; }
        public string verticalAxis { get => m_VerticalAxis; set => m_VerticalAxis = value; }
        public string submitButton { get => m_SubmitButton; set => m_SubmitButton = value; }
        public string cancelButton { get => m_CancelButton; set => m_CancelButton = value; }
        public float inputActionsPerSecond { get => m_InputActionsPerSecond; set => m_InputActionsPerSecond = value; }
        public float repeatDelay { get => m_RepeatDelay; set => m_RepeatDelay = value; }
    }
}
