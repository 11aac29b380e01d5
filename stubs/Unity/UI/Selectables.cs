// Stand-in for Unity's uGUI selectables (UnityEngine.UI Selectable, Button, Toggle, Slider), not the real one: state, navigation and events, no drawing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    /// <summary>
    /// Empty here: Unity's ColorBlock holds a tint colour for each state plus a colour multiplier
    /// and a fade duration.
    /// </summary>
    public struct ColorBlock { }

    public class Selectable : UIBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler
    {
        static readonly List<Selectable> enabledSelectables = new List<Selectable>();
        bool isInteractable = true;

        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public ColorBlock colors { get; set; }
        public Graphic targetGraphic { get; set; }
        public bool interactable
        {
            get => isInteractable;
            set
            {
                if (isInteractable == value) return;
                isInteractable = value;
                EventSystem system = EventSystem.current;
                if (!value && system && system.currentSelectedGameObject == gameObject) system.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Reads only the object's own flag: Unity's IsInteractable also returns false when a
        /// parent CanvasGroup blocks interaction.
        /// </summary>
        public virtual bool IsInteractable() => isInteractable;
        protected override void OnEnable() { if (!enabledSelectables.Contains(this)) enabledSelectables.Add(this); }
        protected override void OnDisable() => enabledSelectables.Remove(this);

        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system && !system.alreadySelecting) system.SetSelectedGameObject(gameObject);
        }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = eventData.moveDir switch
            {
                MoveDirection.Left => FindSelectableOnLeft(), MoveDirection.Right => FindSelectableOnRight(),
                MoveDirection.Up => FindSelectableOnUp(), MoveDirection.Down => FindSelectableOnDown(), _ => null
            };
            if (next && next.IsActive() && eventData.eventSystem) eventData.eventSystem.SetSelectedGameObject(next.gameObject, eventData);
        }

        public virtual Selectable FindSelectableOnLeft() => Find(navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector2.left);
        public virtual Selectable FindSelectableOnRight() => Find(navigation.selectOnRight, Navigation.Mode.Horizontal, Vector2.right);
        public virtual Selectable FindSelectableOnUp() => Find(navigation.selectOnUp, Navigation.Mode.Vertical, Vector2.up);
        public virtual Selectable FindSelectableOnDown() => Find(navigation.selectOnDown, Navigation.Mode.Vertical, Vector2.down);

        Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector2 direction)
        {
            Navigation.Mode mode = navigation.mode;
            if (mode == Navigation.Mode.Explicit) return explicitTarget;
            return (mode & axis) != 0 ? FindSelectable(direction) : null;
        }

        // Automatic navigation: the nearest interactable selectable ahead in the direction, sideways distance weighing double.
        public Selectable FindSelectable(Vector3 direction)
        {
            Vector3 from = Center(this);
            Selectable best = null; float bestCost = float.MaxValue;
            foreach (Selectable other in enabledSelectables)
            {
                if (other == this || !other || !other.IsActive() || !other.IsInteractable() || other.navigation.mode == Navigation.Mode.None) continue;
                Vector3 offset = Center(other) - from;
                float along = Vector3.Dot(offset, direction);
                if (along <= 0) continue;
                // Unity's FindSelectable instead starts from the point on its own rect's edge that
                // faces the direction, and keeps the candidate with the highest dot(direction,
                // offset) / offset.sqrMagnitude, so the two can pick different targets.
                float cost = along + 2 * (offset - direction * along).magnitude;
                if (cost < bestCost) { bestCost = cost; best = other; }
            }
            return best;
        }

        static Vector3 Center(Selectable s) => s.transform is RectTransform r ? r.TransformPoint(r.rect.center) : s.transform.position;
    }

    public class Button : Selectable, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable, ISubmitHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool state;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn { get => state; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        void Set(bool value, bool notify)
        {
            if (state == value) return;
            state = value;
            if (notify) onValueChanged.Invoke(value);
        }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class SliderEvent : UnityEvent<float> { }
        float min, max = 1, current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public Direction direction { get; set; }
        public float minValue { get => min; set { min = value; Set(current, true); } }
        public float maxValue { get => max; set { max = value; Set(current, true); } }
        public float value { get => current; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, min, max);
            if (v == current) return;
            current = v;
            if (notify) onValueChanged.Invoke(v);
        }

        bool Horizontal => direction == Direction.LeftToRight || direction == Direction.RightToLeft;
        bool Reversed => direction == Direction.RightToLeft || direction == Direction.TopToBottom;

        // Moving along the slider's own axis changes its value by a step when no selectable is linked that way.
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            MoveDirection d = eventData.moveDir;
            bool alongAxis = Horizontal ? d == MoveDirection.Left || d == MoveDirection.Right : d == MoveDirection.Up || d == MoveDirection.Down;
            Selectable linked = d switch
            {
                MoveDirection.Left => FindSelectableOnLeft(), MoveDirection.Right => FindSelectableOnRight(),
                MoveDirection.Up => FindSelectableOnUp(), _ => FindSelectableOnDown()
            };
            if (!alongAxis || linked) { base.OnMove(eventData); return; }
            // Unity's Slider steps by 1 when wholeNumbers is on; this stub has no wholeNumbers and
            // always steps by a tenth of the range.
            float step = (max - min) * 0.1f;
            bool increase = (d == MoveDirection.Right || d == MoveDirection.Up) != Reversed;
            value = value + (increase ? step : -step);
        }

        public override Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Automatic && Horizontal ? null : base.FindSelectableOnLeft();
        public override Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Automatic && Horizontal ? null : base.FindSelectableOnRight();
        public override Selectable FindSelectableOnUp() => navigation.mode == Navigation.Mode.Automatic && !Horizontal ? null : base.FindSelectableOnUp();
        public override Selectable FindSelectableOnDown() => navigation.mode == Navigation.Mode.Automatic && !Horizontal ? null : base.FindSelectableOnDown();
    }
}
