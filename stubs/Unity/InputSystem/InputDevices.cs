// Stand-in for Unity's Input System package (devices, InputSystem, layouts, processors, control paths, the update): not the real one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected, Enabled, Disabled }

    public class InputDevice : InputControl
    {
        internal readonly List<InputControl> flat = new();
        public int deviceId { get; internal set; }
        public override object ReadValueAsObject() => null;
        public virtual void MakeCurrent() { }
        internal virtual void Removed() { }
        internal void Finish()
        {
            device = this;
            void Walk(InputControl c) { foreach (var k in c.kids) { k.device = this; flat.Add(k); Walk(k); } }
            Walk(this);
        }
    }

    public class Keyboard : InputDevice
    {
        readonly KeyControl[] keys = new KeyControl[(int)Key.DownArrow + 1];
        public static Keyboard current { get; private set; }
        public KeyControl this[Key key] => (int)key > 0 && (int)key < keys.Length ? keys[(int)key] : throw new ArgumentOutOfRangeException(nameof(key));
        public Keyboard()
        {
            foreach (Key k in Enum.GetValues<Key>())
            {
                if (k == Key.None) continue;
                string s = k.ToString();
                keys[(int)k] = Add(char.ToLowerInvariant(s[0]) + s[1..], new KeyControl { keyCode = k }, "Key");
            }
        }
        public override void MakeCurrent() => current = this;
        internal override void Removed() { if (current == this) current = null; }
    }

    /// <summary>
    /// The mouse has only the left button. The real Mouse also has rightButton, middleButton and
    /// other controls.
    /// </summary>
    public class Mouse : InputDevice
    {
        public static Mouse current { get; private set; }
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public Mouse()
        {
            position = Add("position", new Vector2Control(), "Vector2"); delta = Add("delta", new Vector2Control(), "Vector2"); scroll = Add("scroll", new Vector2Control(), "Vector2");
            leftButton = Add("leftButton", new ButtonControl(), "Button");
        }
        public override void MakeCurrent() => current = this;
        internal override void Removed() { if (current == this) current = null; }
    }

    /// <summary>
    /// This has fewer controls than the real Gamepad, with no triggers and no stick buttons among
    /// others.
    /// </summary>
    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; private set; }
        public DpadControl dpad { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
        public Gamepad()
        {
            ButtonControl B(string n) => Add(n, new ButtonControl(), "Button");
            dpad = Add("dpad", new DpadControl(), "Dpad");
            buttonSouth = B("buttonSouth"); buttonWest = B("buttonWest"); buttonNorth = B("buttonNorth"); buttonEast = B("buttonEast");
            startButton = B("start"); selectButton = B("select");
            leftShoulder = B("leftShoulder"); rightShoulder = B("rightShoulder");
            leftStick = Add("leftStick", new StickControl(), "Stick"); rightStick = Add("rightStick", new StickControl(), "Stick");
        }
        public override void MakeCurrent() => current = this;
        internal override void Removed() { if (current == this) current = null; }
    }

    public abstract class InputProcessor
    {
        public abstract object ProcessAsObject(object value, InputControl control);
    }

    public abstract class InputProcessor<TValue> : InputProcessor where TValue : struct
    {
        public abstract TValue Process(TValue value, InputControl control);
        public override object ProcessAsObject(object value, InputControl control) => value is TValue v ? Process(v, control) : value;
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> devs = new();
        internal static readonly List<InputAction> live = new();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebinds = new();
        internal static int updateCount, nextId = 1;
        /// <summary>
        /// A fixed table maps each layout name to its base layout, with null at a root. The real
        /// package builds its layout hierarchy from the layouts registered with it.
        /// </summary>
        static readonly Dictionary<string, string> layouts = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Keyboard"] = null, ["Pointer"] = null, ["Mouse"] = "Pointer", ["Gamepad"] = null,
            ["XInputController"] = "Gamepad", ["XInputControllerWindows"] = "XInputController", ["XboxGamepadMacOS"] = "XInputController",
            ["XboxGamepadMacOSNative"] = "XInputController", ["DualShockGamepad"] = "Gamepad", ["DualShock3GamepadHID"] = "DualShockGamepad",
            ["DualShock4GamepadHID"] = "DualShockGamepad", ["DualSenseGamepadHID"] = "DualShockGamepad", ["SwitchProControllerHID"] = "Gamepad",
        };
        static readonly Dictionary<string, Type> processors = new(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, InputProcessor[]> processorCache = new();
        static readonly Dictionary<string, InputControl[]> resolved = new();

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static InputDevice AddDevice(string layout, string name = null)
        {
            // Only a layout based on Gamepad, Keyboard or Mouse makes a device here, and any other
            // name throws, even Pointer from the table. The real package builds a device from any
            // registered device layout.
            InputDevice d = IsFirstLayoutBasedOnSecond(layout, "Gamepad") ? new Gamepad() : IsFirstLayoutBasedOnSecond(layout, "Keyboard") ? new Keyboard()
                : IsFirstLayoutBasedOnSecond(layout, "Mouse") ? new Mouse() : throw new ArgumentException($"Cannot find layout '{layout}'", nameof(layout));
            string canon = layouts.Keys.First(k => string.Equals(k, layout, StringComparison.OrdinalIgnoreCase)), baseName = name ?? canon;
            d.layout = canon; d.displayName = canon; d.deviceId = nextId++; d.name = baseName;
            for (int n = 1; devs.Any(x => string.Equals(x.name, d.name, StringComparison.OrdinalIgnoreCase)); n++) d.name = baseName + n;
            d.Finish(); devs.Add(d); resolved.Clear(); d.MakeCurrent();
            onDeviceChange?.Invoke(d, InputDeviceChange.Added);
            return d;
        }
        public static void RemoveDevice(InputDevice device)
        {
            if (device == null || !devs.Remove(device)) return;
            resolved.Clear(); device.Removed();
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }
        public static InputDevice GetDeviceById(int deviceId) => devs.FirstOrDefault(d => d.deviceId == deviceId);

        public static void RegisterProcessor<T>(string name = null)
        {
            processors[name ?? (typeof(T).Name.EndsWith("Processor") ? typeof(T).Name[..^9] : typeof(T).Name)] = typeof(T);
            processorCache.Clear();
        }
        // Only checked: overrides change state layouts, which the stand-in does not model.
        public static void RegisterLayoutOverride(string json, string name = null)
        {
            var node = JsonNode.Parse(json) ?? throw new ArgumentException("Layout JSON is empty", nameof(json));
            if (node["extend"] == null && node["extendMultiple"] == null) throw new ArgumentException("Layout override must name the layout it extends", nameof(json));
        }
        public static bool IsFirstLayoutBasedOnSecond(string firstLayoutName, string secondLayoutName)
        {
            if (firstLayoutName == null || secondLayoutName == null) throw new ArgumentNullException(firstLayoutName == null ? nameof(firstLayoutName) : nameof(secondLayoutName));
            for (string l = layouts.ContainsKey(firstLayoutName) ? firstLayoutName : null; l != null; l = layouts[l])
                if (string.Equals(l, secondLayoutName, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
        // The layout a rebind names: the device's layout generalised to the one just below its root ("XInputControllerWindows" -> "XInputController").
        internal static string GeneralLayout(string l)
        {
            while (layouts.TryGetValue(l, out var b) && b != null && layouts[b] != null) l = b;
            return l;
        }

        // Host frame: controls' edges, then every enabled action (events after all phases are settled), then rebinds.
        internal static void Update()
        {
            int u = ++updateCount;
            foreach (var d in devs) foreach (var c in d.flat) c.Track(u);
            var queue = new List<(InputAction a, int serial, InputActionPhase phase, InputControl control, object value)>();
            foreach (var a in live.ToArray()) a.Step(u, queue);
            foreach (var e in queue) if (e.a.enabled && e.a.serial == e.serial) e.a.Fire(e.phase, e.control, e.value);
            foreach (var r in rebinds.ToArray()) r.Step(u);
        }
        internal static void Fresh()
        {
            foreach (var a in live.ToArray()) a.Kill();
            live.Clear(); rebinds.Clear(); onDeviceChange = null;
            foreach (var d in devs) d.Removed();
            devs.Clear(); resolved.Clear(); nextId = 1;
            AddDevice("Keyboard"); AddDevice("Mouse");
        }

        internal static object Process(string list, object value, InputControl control)
        {
            if (string.IsNullOrEmpty(list) || value == null) return value;
            if (!processorCache.TryGetValue(list, out var chain))
                processorCache[list] = chain = Parse(list).Where(p => processors.ContainsKey(p.name)).Select(p => Create(processors[p.name], p.args)).ToArray();
            foreach (var p in chain) value = p.ProcessAsObject(value, control);
            return value;
        }
        static InputProcessor Create(Type t, Dictionary<string, string> args)
        {
            var p = (InputProcessor)Activator.CreateInstance(t);
            foreach (var (k, v) in args)
                if (t.GetField(k, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) is FieldInfo f)
                    f.SetValue(p, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, v, true) : Convert.ChangeType(v, f.FieldType, CultureInfo.InvariantCulture));
            return p;
        }
        // "name(a=1,b=2),other" -> [(name, {a:1, b:2}), (other, {})]
        internal static List<(string name, Dictionary<string, string> args)> Parse(string list)
        {
            var r = new List<(string, Dictionary<string, string>)>();
            int depth = 0, start = 0;
            for (int i = 0; i <= list.Length; i++)
            {
                if (i < list.Length && list[i] == '(') depth++; else if (i < list.Length && list[i] == ')') depth--;
                else if (i == list.Length || (list[i] == ',' && depth == 0))
                {
                    string item = list[start..i].Trim(); start = i + 1;
                    if (item.Length == 0) continue;
                    var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    int open = item.IndexOf('(');
                    if (open >= 0)
                    {
                        int close = item.LastIndexOf(')'); if (close < open) close = item.Length;
                        foreach (var kv in item[(open + 1)..close].Split(',')) { var e = kv.Split('='); if (e.Length == 2) args[e[0].Trim()] = e[1].Trim(); }
                        item = item[..open].Trim();
                    }
                    r.Add((item, args));
                }
            }
            return r;
        }

        // Control paths: "<Layout>/control/child", "/DeviceName/control", "*/control".
        static string[] Parts(string path) { var p = path.Split('/'); return path.StartsWith("/") ? p[1..] : p; }
        /// <summary>
        /// Each part may only be a '&lt;Layout&gt;', a plain control name or a lone '*'. The real
        /// path syntax also has usages in braces, display names after '#' and '*' inside a name,
        /// and none of these ever match here.
        /// </summary>
        static bool PartMatches(string pattern, InputControl c)
        {
            if (pattern == "*") return true;
            if (pattern.StartsWith("<"))
            {
                int end = pattern.IndexOf('>');
                return end > 1 && (c is InputDevice d ? IsFirstLayoutBasedOnSecond(d.layout, pattern[1..end]) : string.Equals(c.layout, pattern[1..end], StringComparison.OrdinalIgnoreCase));
            }
            return string.Equals(pattern, c.name, StringComparison.OrdinalIgnoreCase);
        }
        internal static bool Matches(string path, InputControl control, bool prefix)
        {
            if (string.IsNullOrEmpty(path) || control == null) return false;
            var parts = Parts(path); var chain = new List<InputControl>();
            for (var c = control; c != null; c = c.parent) chain.Insert(0, c);
            if (parts.Length > chain.Count || (!prefix && parts.Length != chain.Count)) return false;
            for (int i = 0; i < parts.Length; i++) if (!PartMatches(parts[i], chain[i])) return false;
            return true;
        }
        internal static InputControl[] Resolve(string path)
        {
            if (string.IsNullOrEmpty(path)) return Array.Empty<InputControl>();
            if (!resolved.TryGetValue(path, out var r)) resolved[path] = r = devs.SelectMany(d => d.flat.Prepend(d)).Where(c => Matches(path, c, false)).ToArray();
            return r;
        }
        internal static string HumanPath(string path) => string.IsNullOrEmpty(path) ? "" : string.Join(" ", Parts(path).Skip(1).Select(InputControl.Human));
    }
}
