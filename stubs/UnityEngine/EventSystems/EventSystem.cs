// Stands in for Unity's UnityEngine.EventSystems: UIBehaviour, the EventSystem that holds the UI selection
// (EventSystem.current is the first enabled one, null when none), input modules ticked by the EventSystem's
// Update, the event data classes, the handler interfaces and ExecuteEvents, which calls a handler on every
// active and enabled component of a GameObject that implements it.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        private GameObject m_CurrentSelected;
        private BaseInputModule m_CurrentInputModule;

        public bool sendNavigationEvents = true;

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
            set
            {
                // The one named becomes current, as in the engine; the others stay listed behind it.
                if (value == null || !s_Systems.Remove(value))
                    return;
                s_Systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }
            alreadySelecting = true;
            try
            {
                if (selected == m_CurrentSelected)
                    return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                alreadySelecting = false;
            }
        }

        protected override void OnEnable()
        {
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            s_Systems.Remove(this);
        }

        protected virtual void Update()
        {
            if (current != this)
                return;
            // The first active and enabled input module on this GameObject processes the frame's input.
            BaseInputModule module = null;
            foreach (var m in GetComponents<BaseInputModule>())
            {
                m.UpdateModule();
                if (module == null && m.IsActive() && m.ShouldActivateModule())
                    module = m;
            }
            // When no module should activate, the current one is dropped here and none processes
            // input; Unity instead keeps its current module, or with none picks the first
            // supported one.
            if (module != m_CurrentInputModule)
            {
                if (m_CurrentInputModule != null)
                    m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = module;
                if (module != null)
                    module.ActivateModule();
            }
            // The module processes even in the frame it was just activated; Unity skips Process in
            // a frame where it changed modules.
            if (module != null)
                module.Process();
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();
        public virtual void UpdateModule() { }
        public virtual bool ShouldActivateModule() { return true; }
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }

        /// <summary>
        /// Both helpers make a new event data object on every call, unlike Unity, which reuses one
        /// cached instance per module and resets it.
        /// </summary>
        protected BaseEventData GetBaseEventData()
        {
            return new BaseEventData(eventSystem);
        }

        protected AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            var data = new AxisEventData(eventSystem);
            data.moveVector = new Vector2(x, y);
            data.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return data;
        }

        protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
        {
            if (x * x + y * y < deadZone * deadZone)
                return MoveDirection.None;
            if (Mathf.Abs(x) > Mathf.Abs(y))
                return x > 0 ? MoveDirection.Right : MoveDirection.Left;
            return y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }
    }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
            moveVector = Vector2.zero;
            moveDir = MoveDirection.None;
        }

        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<ISelectHandler> selectHandler = (h, e) => h.OnSelect(e);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, e) => h.OnDeselect(e);
        public static readonly EventFunction<IMoveHandler> moveHandler = (h, e) => h.OnMove((AxisEventData)e);
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, e) => h.OnSubmit(e);
        public static readonly EventFunction<ICancelHandler> cancelHandler = (h, e) => h.OnCancel(e);

        // Calls the handler on each component of target that implements T and is active and enabled;
        // an exception in one is logged and the others still run. Returns whether any was called.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
                return false;
            var handlers = new List<T>();
            foreach (var c in target.GetComponents<Component>())
            {
                if (!(c is T))
                    continue;
                var b = c as Behaviour;
                if (b != null && !b.enabled)
                    continue;
                handlers.Add((T)(object)c);
            }
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }
    }
}
