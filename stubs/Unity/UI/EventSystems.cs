// Stand-in for Unity's uGUI EventSystems (UnityEngine.EventSystems), not the real one: selection, event data, handler interfaces.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        public EventSystem eventSystem { get; }
    }

    /// <summary>
    /// Carries only the button: Unity's PointerEventData also holds the pointer position, delta,
    /// press and raycast results, none of which exist in this stub.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public MoveDirection moveDir { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();
        public abstract void Process();
    }

    /// <summary>
    /// There is no RaycastAll here, unlike Unity's EventSystem, so nothing in this stub finds which
    /// UI object lies under a pointer.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;

        public static EventSystem current { get { systems.RemoveAll(s => s == null); return systems.Count > 0 ? systems[0] : null; } }
        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting { get; private set; }

        protected override void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        protected override void OnDisable() => systems.Remove(this);

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + (selected ? selected.name : "null") + " while already selecting an object."); return; }
            if (selected == this.selected) return;
            alreadySelecting = true;
            try
            {
                GameObject old = this.selected;
                if (old) Send<IDeselectHandler>(old, h => h.OnDeselect(pointer));
                this.selected = selected;
                if (selected) Send<ISelectHandler>(selected, h => h.OnSelect(pointer));
            }
            finally { alreadySelecting = false; }
        }

        // Runs the handler on every active and enabled component of the object implementing T; true if any did.
        internal static bool Send<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            bool any = false;
            if (!target) return false;
            foreach (Component c in target.GetComponents<Component>())
                if (c is T handler && (c is not Behaviour b || b.isActiveAndEnabled)) { call(handler); any = true; }
            return any;
        }

        void Update()
        {
            if (current != this) return;
            BaseInputModule module = GetComponent<BaseInputModule>();
            if (module && module.isActiveAndEnabled) module.Process();
        }
    }
}
