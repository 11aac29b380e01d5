// Stand-in for Unity's Input System package (controls, keys, ReadOnlyArray, device description): not the real one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly IReadOnlyList<TValue> items;
        internal ReadOnlyArray(IReadOnlyList<TValue> list) => items = list;
        public int Count => items?.Count ?? 0;
        public TValue this[int index] => items != null ? items[index] : throw new ArgumentOutOfRangeException(nameof(index));
        public IEnumerator<TValue> GetEnumerator() { for (int i = 0; i < Count; i++) yield return items[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem.Layouts
{
    /// <summary>
    /// This struct has no members in this stub. The real description carries fields such as
    /// interfaceName, manufacturer and product.
    /// </summary>
    public struct InputDeviceDescription { }
}

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// The enum holds only a few keys, so every member after Enter has a different number than in
    /// the real Key enum.
    /// </summary>
    public enum Key
    {
        None, Space, Enter,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow
    }

    public abstract class InputControl
    {
        internal readonly List<InputControl> kids = new();
        internal float last; internal int rise = -1;
        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public string layout { get; internal set; }
        public InputControl parent { get; internal set; }
        public InputDevice device { get; internal set; }
        public string path => parent == null ? "/" + name : parent.path + "/" + name;
        public abstract object ReadValueAsObject();
        /// <summary>
        /// This returns 0 for a control that has no magnitude, where the real base method returns
        /// -1.
        /// </summary>
        public virtual float EvaluateMagnitude() => 0;
        public override string ToString() => layout + ":" + path;

        internal T Add<T>(string childName, T c, string childLayout) where T : InputControl
        { c.name = childName; c.layout = childLayout; c.displayName = Human(childName); c.parent = this; kids.Add(c); return c; }
        // Remembers when the control rose past its actuation threshold (press point for buttons), once per input update.
        internal void Track(int update)
        {
            float m = EvaluateMagnitude(), t = this is ButtonControl ? ButtonControl.PressPoint : .2f;
            if (last < t && m >= t) rise = update;
            last = m;
        }
        internal static string Human(string n)
        {
            if (string.IsNullOrEmpty(n)) return n ?? "";
            if (string.Equals(n, "dpad", StringComparison.OrdinalIgnoreCase)) return "D-Pad";
            var sb = new StringBuilder();
            for (int i = 0; i < n.Length; i++) { char c = n[i]; if (i == 0) c = char.ToUpperInvariant(c); else if (char.IsUpper(c) && char.IsLower(n[i - 1])) sb.Append(' '); sb.Append(c); }
            return sb.ToString();
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        public TValue value => ReadValue();
        public override object ReadValueAsObject() => ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float raw; internal Func<float> src;
        public override float ReadValue() => src != null ? src() : raw;
        public override float EvaluateMagnitude() => Math.Abs(ReadValue());
    }

    public class ButtonControl : AxisControl
    {
        internal const float PressPoint = .5f;
        public bool isPressed => ReadValue() >= PressPoint;
    }

    public class KeyControl : ButtonControl { public Key keyCode { get; internal set; } }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; }
        public AxisControl y { get; }
        public Vector2Control() { x = Add("x", new AxisControl(), "Axis"); y = Add("y", new AxisControl(), "Axis"); }
        public override Vector2 ReadValue() => new(x.ReadValue(), y.ReadValue());
        public override float EvaluateMagnitude() => ReadValue().magnitude;
        internal virtual void Set(Vector2 v) { x.raw = v.x; y.raw = v.y; }
    }

    public class StickControl : Vector2Control
    {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }
        public StickControl()
        {
            up = Part("up", () => Math.Clamp(y.ReadValue(), 0, 1)); down = Part("down", () => Math.Clamp(-y.ReadValue(), 0, 1));
            left = Part("left", () => Math.Clamp(-x.ReadValue(), 0, 1)); right = Part("right", () => Math.Clamp(x.ReadValue(), 0, 1));
        }
        ButtonControl Part(string n, Func<float> f) => Add(n, new ButtonControl { src = f }, "Button");
    }

    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }
        public DpadControl()
        {
            up = Add("up", new ButtonControl(), "DiscreteButton"); down = Add("down", new ButtonControl(), "DiscreteButton");
            left = Add("left", new ButtonControl(), "DiscreteButton"); right = Add("right", new ButtonControl(), "DiscreteButton");
            x.src = () => right.ReadValue() - left.ReadValue(); y.src = () => up.ReadValue() - down.ReadValue();
        }
        public override Vector2 ReadValue() { var v = base.ReadValue(); return v.magnitude > 1 ? v.normalized : v; }
        internal override void Set(Vector2 v) { up.raw = Math.Max(0, v.y); down.raw = Math.Max(0, -v.y); right.raw = Math.Max(0, v.x); left.raw = Math.Max(0, -v.x); }
    }
}
