// Stand-in for Unity's UnityEngine.EventSystems: EventSystem, event data, handler interfaces, ExecuteEvents,
// raycasters and the input modules with the members CustomInputModule and OnlyMouseInputModule use.
// Each frame EventSystem.Update runs its input module's Process(); a mouse or touch press and release over the
// same object sends IPointerDown/Up/Click to the handlers on the hit object or its parents.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used => m_Used;
        public virtual void Use() => m_Used = true;
        public virtual void Reset() => m_Used = false;
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public BaseInputModule currentInputModule => m_EventSystem?.currentInputModule;
        public GameObject selectedObject
        {
            get => m_EventSystem?.currentSelectedGameObject;
            set => m_EventSystem?.SetSelectedGameObject(value, this);
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerEnter { get; set; }
        /// <summary>
        /// Setting pointerPress directly leaves lastPress unchanged in this stub, while Unity's
        /// setter moves the old value into lastPress. Here only SetPress updates lastPress, and
        /// only when the old press is not null.
        /// </summary>
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject lastPress { get; private set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool dragging { get; set; }
        public Camera enterEventCamera => pointerCurrentRaycast.module?.eventCamera;
        public Camera pressEventCamera => pointerPressRaycast.module?.eventCamera;
        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;

        internal void SetPress(GameObject press)
        {
            if (pointerPress != null && pointerPress != press) lastPress = pointerPress;
            pointerPress = press;
        }
    }

    public struct RaycastResult
    {
        private GameObject m_GameObject;
        public GameObject gameObject { get => m_GameObject; set => m_GameObject = value; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        public bool isValid => module != null && gameObject != null;
        public void Clear() { this = default; }
        public override string ToString() => $"Name: {gameObject}, module: {module}, depth: {depth}, sortingOrder: {sortingOrder}";
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> active = new List<BaseRaycaster>();
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        protected virtual void OnEnable() { if (!active.Contains(this)) active.Add(this); }
        protected virtual void OnDisable() => active.Remove(this);
        protected virtual void OnDestroy() => active.Remove(this);
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = (h, e) => h.OnUpdateSelected(e);

        private static IEnumerable<T> Handlers<T>(GameObject go) where T : IEventSystemHandler =>
            go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled);

        // Runs the handlers of type T on go; true when there was one.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var list = Handlers<T>(target).ToList();
            // In this stub a handler that throws stops the loop and the exception reaches the
            // caller. Unity catches the exception for each handler, logs it and goes on to the
            // next handler.
            foreach (var h in list) functor(h, eventData);
            return list.Count > 0;
        }

        // Runs the first object from root up through its parents that handles T; returns that object.
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            var go = GetEventHandler<T>(root);
            if (go != null) Execute(go, eventData, callbackFunction);
            return go;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => go != null && Handlers<T>(go).Any();

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        [SerializeField] private GameObject m_FirstSelected;
        [SerializeField] private bool m_sendNavigationEvents = true;
        [SerializeField] private int m_DragThreshold = 10;
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
        public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;
        public bool isFocused => Application.isFocused;
        public BaseInputModule currentInputModule { get; private set; }

        protected virtual void OnEnable() { if (current == null) current = this; }
        /// <summary>
        /// Disabling the current EventSystem leaves current null in this stub, even when another
        /// EventSystem is enabled. Unity then makes the next enabled EventSystem current.
        /// </summary>
        protected virtual void OnDisable() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A selection made from inside a select or deselect handler is dropped silently here.
            // Unity drops it too, but logs an error.
            if (m_SelectionGuard || selected == m_CurrentSelected) return;
            m_SelectionGuard = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        // Every active raycaster's hits, the higher canvas sorting order first, then the topmost graphic first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var r in BaseRaycaster.active.ToArray())
                if (r != null && r.IsActive()) r.Raycast(eventData, raycastResults);
            // Only sortingOrder and depth order the hits in this stub. Unity also compares camera
            // depth, raycaster sort and render priorities and sorting layer ahead of these, and
            // distance and index after them.
            var sorted = raycastResults.OrderByDescending(r => r.sortingOrder).ThenByDescending(r => r.depth).ToList();
            raycastResults.Clear();
            raycastResults.AddRange(sorted);
        }

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(PointerInputModule.kMouseLeftId);
        public bool IsPointerOverGameObject(int pointerId) => currentInputModule != null && currentInputModule.IsPointerOverGameObject(pointerId);

        protected virtual void Update()
        {
            if (current != this) return;
            // This stub picks the module by IsActive alone and updates only that module. Unity
            // updates every module, activates the first one whose IsModuleSupported and
            // ShouldActivateModule both return true, and only then processes it.
            var module = GetComponents<BaseInputModule>().FirstOrDefault(m => m.IsActive());
            if (module == null) return;
            if (module != currentInputModule)
            {
                currentInputModule?.DeactivateModule();
                currentInputModule = module;
                module.ActivateModule();
            }
            module.UpdateModule();
            module.Process();
        }
    }

    public class BaseInput : UIBehaviour
    {
        public virtual bool mousePresent => Input.mousePresent;
        public virtual Vector2 mousePosition => Input.mousePosition;
        public virtual bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);
        public virtual bool GetMouseButtonUp(int button) => Input.GetMouseButtonUp(button);
        public virtual bool GetMouseButton(int button) => Input.GetMouseButton(button);
        public virtual bool touchSupported => Input.touchSupported;
        public virtual int touchCount => Input.touchCount;
        public virtual Touch GetTouch(int index) => Input.GetTouch(index);
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
        private BaseInput m_DefaultInput;
        [NonSerialized] protected BaseInput m_InputOverride;

        protected EventSystem eventSystem => GetComponent<EventSystem>();
        public BaseInput inputOverride { get => m_InputOverride; set => m_InputOverride = value; }
        public BaseInput input
        {
            get
            {
                if (m_InputOverride != null) return m_InputOverride;
                if (m_DefaultInput == null) m_DefaultInput = GetComponent<BaseInput>() ?? gameObject.AddComponent<BaseInput>();
                return m_DefaultInput;
            }
        }

        public abstract void Process();
        public virtual void UpdateModule() { }
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }
        public virtual bool IsModuleSupported() => true;
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual bool IsPointerOverGameObject(int pointerId) => false;

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (var c in candidates) if (c.gameObject != null) return c;
            return new RaycastResult();
        }

        // Sends exit to the objects the pointer left and enter to the ones it entered (the target and its parents).
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (currentPointerData.pointerEnter == newEnterTarget) return;
            var entered = new List<GameObject>();
            for (var t = newEnterTarget != null ? newEnterTarget.transform : null; t != null; t = t.parent) entered.Add(t.gameObject);
            foreach (var go in currentPointerData.hovered.ToArray())
                if (go != null && !entered.Contains(go)) ExecuteEvents.Execute(go, currentPointerData, ExecuteEvents.pointerExitHandler);
            foreach (var go in entered)
                if (!currentPointerData.hovered.Contains(go)) ExecuteEvents.Execute(go, currentPointerData, ExecuteEvents.pointerEnterHandler);
            currentPointerData.hovered = entered;
            currentPointerData.pointerEnter = newEnterTarget;
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!m_PointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(eventSystem) { pointerId = id };
                m_PointerData[id] = data;
                return true;
            }
            return false;
        }

        protected void RemovePointerData(PointerEventData data) => m_PointerData.Remove(data.pointerId);

        protected PointerEventData GetLastPointerEventData(int id)
        {
            GetPointerData(id, out var data, false);
            return data;
        }

        public override bool IsPointerOverGameObject(int pointerId)
        {
            var last = GetLastPointerEventData(pointerId);
            return last != null && last.pointerEnter != null;
        }

        private void RaycastInto(PointerEventData data)
        {
            eventSystem.RaycastAll(data, m_RaycastResultCache);
            var hit = FindFirstRaycast(m_RaycastResultCache);
            data.pointerCurrentRaycast = hit;
            m_RaycastResultCache.Clear();
        }

        protected PointerEventData GetTouchPointerEventData(Touch input, out bool pressed, out bool released)
        {
            bool created = GetPointerData(input.fingerId, out var data, true);
            data.Reset();
            pressed = created || input.phase == TouchPhase.Began;
            released = input.phase == TouchPhase.Canceled || input.phase == TouchPhase.Ended;
            data.delta = created ? Vector2.zero : input.position - data.position;
            data.position = input.position;
            data.button = PointerEventData.InputButton.Left;
            RaycastInto(data);
            return data;
        }

        // The left mouse button's pointer data for this frame, with its press and release.
        protected PointerEventData GetMousePointerEventData(out bool pressed, out bool released)
        {
            bool created = GetPointerData(kMouseLeftId, out var data, true);
            data.Reset();
            Vector2 pos = input.mousePosition;
            data.delta = created ? Vector2.zero : pos - data.position;
            data.position = pos;
            data.button = PointerEventData.InputButton.Left;
            RaycastInto(data);
            // Only the left button is read here, and scrolling is not read at all. Unity's
            // standalone module also tracks the right and middle buttons and sends scroll events.
            pressed = input.GetMouseButtonDown(0);
            released = input.GetMouseButtonUp(0);
            return data;
        }

        protected virtual void ProcessMove(PointerEventData pointerEvent) =>
            HandlePointerExitAndEnter(pointerEvent, pointerEvent.pointerCurrentRaycast.gameObject);

        // No stand-in object handles drags; nothing to do.
        protected virtual void ProcessDrag(PointerEventData pointerEvent) { }

        protected void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
        {
            var selectHandlerGO = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
            if (eventSystem != null && selectHandlerGO != eventSystem.currentSelectedGameObject)
                eventSystem.SetSelectedGameObject(null, pointerEvent);
        }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        public override void Process()
        {
            if (!eventSystem.isFocused) return;
            SendUpdateEventToSelectedObject();
            bool touched = false;
            for (int i = 0; i < input.touchCount; i++)
            {
                var touch = input.GetTouch(i);
                if (touch.type == TouchType.Indirect) continue;
                var pointer = GetTouchPointerEventData(touch, out bool pressed, out bool released);
                ProcessTouchPress(pointer, pressed, released);
                if (!released) { ProcessMove(pointer); ProcessDrag(pointer); }
                else RemovePointerData(pointer);
                touched = true;
            }
            // Unity skips the mouse whenever touchCount is above zero, even when every touch is
            // indirect, but this stub still processes the mouse in such a frame. When
            // sendNavigationEvents is set, Unity also sends move, submit and cancel events to the
            // selected object after this step, which this stub never does.
            if (!touched && input.mousePresent) ProcessMouseEvent();
        }

        protected bool SendUpdateEventToSelectedObject()
        {
            var selected = eventSystem.currentSelectedGameObject;
            if (selected == null) return false;
            var data = new BaseEventData(eventSystem);
            ExecuteEvents.Execute(selected, data, ExecuteEvents.updateSelectedHandler);
            return data.used;
        }

        // Keyboard navigation between selectables is not stood in for: the game moves its own focus.
        protected bool SendMoveEventToSelectedObject() => false;

        protected void ProcessMouseEvent() => ProcessMouseEvent(0);
        protected void ProcessMouseEvent(int id)
        {
            var data = GetMousePointerEventData(out bool pressed, out bool released);
            ProcessPress(data, pressed, released);
            ProcessMove(data);
            ProcessDrag(data);
        }

        protected void ProcessTouchPress(PointerEventData pointerEvent, bool pressed, bool released)
        {
            ProcessPress(pointerEvent, pressed, released);
            if (released) HandlePointerExitAndEnter(pointerEvent, null);
        }

        private void ProcessPress(PointerEventData pointerEvent, bool pressed, bool released)
        {
            var currentOverGo = pointerEvent.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                pointerEvent.eligibleForClick = true;
                pointerEvent.delta = Vector2.zero;
                pointerEvent.pressPosition = pointerEvent.position;
                pointerEvent.pointerPressRaycast = pointerEvent.pointerCurrentRaycast;
                DeselectIfSelectionChanged(currentOverGo, pointerEvent);
                if (pointerEvent.pointerEnter != currentOverGo)
                {
                    HandlePointerExitAndEnter(pointerEvent, currentOverGo);
                    pointerEvent.pointerEnter = currentOverGo;
                }
                // Unlike Unity, a press in this stub neither looks up a drag handler nor sends
                // initializePotentialDrag. Likewise, a release sends no drop or endDrag events.
                var newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.pointerDownHandler)
                    ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                float time = Time.unscaledTime;
                pointerEvent.clickCount = newPressed == pointerEvent.lastPress && time - pointerEvent.clickTime < 0.3f ? pointerEvent.clickCount + 1 : 1;
                pointerEvent.clickTime = time;
                pointerEvent.SetPress(newPressed);
                pointerEvent.rawPointerPress = currentOverGo;
            }
            if (released)
            {
                ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);
                var pointerUpHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                if (pointerEvent.pointerPress != null && pointerEvent.pointerPress == pointerUpHandler && pointerEvent.eligibleForClick)
                    ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerClickHandler);
                pointerEvent.eligibleForClick = false;
                pointerEvent.SetPress(null);
                pointerEvent.rawPointerPress = null;
            }
        }
    }
}
