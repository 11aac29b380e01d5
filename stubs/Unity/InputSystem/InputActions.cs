// Stand-in for Unity's Input System package (actions, maps, assets from .inputactions JSON, bindings, references): not the real one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public struct InputBinding
    {
        [Flags] public enum DisplayStringOptions { DontUseShortDisplayNames = 1, DontOmitDevice = 2, DontIncludeInteractions = 4 }
        public string name, path, interactions, processors, groups, action, overridePath, overrideInteractions, overrideProcessors;
        public bool isComposite, isPartOfComposite;
        public Guid id;
        public string effectivePath => overridePath ?? path;
        public string effectiveProcessors => overrideProcessors ?? processors;
        public bool hasOverrides => overridePath != null || overrideProcessors != null || overrideInteractions != null;
        public override string ToString() => (action != null ? action + ":" : "") + effectivePath;
    }

    public interface IInputActionCollection2 : IEnumerable<InputAction> { void Enable(); void Disable(); }

    public sealed class InputAction
    {
        internal InputActionMap map; internal readonly List<InputBinding> bs = new();
        internal bool initialStateCheck, pressed, suppress; internal int serial, pressedAt = -1, performedAt = -1;
        internal object val; InputActionPhase ph = InputActionPhase.Waiting;
        public string name { get; internal set; }
        public InputActionType type { get; internal set; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public string expectedControlType { get; set; }
        public string processors { get; internal set; }
        /// <summary>
        /// Interactions are stored but never applied: Step ignores them, so a hold or tap behaves
        /// like a plain press, unlike Unity.
        /// </summary>
        public string interactions { get; internal set; }
        public ReadOnlyArray<InputBinding> bindings => new(bs);
        public ReadOnlyArray<InputControl> controls => new(bs.Where(b => !b.isComposite).SelectMany(b => InputSystem.Resolve(b.effectivePath)).Distinct().ToArray());
        public bool enabled { get; private set; }
        public InputActionPhase phase => enabled ? ph : InputActionPhase.Disabled;
        public InputControl activeControl { get; private set; }
        public bool triggered => WasPerformedThisFrame();
        public event Action<CallbackContext> started, performed, canceled;

        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name; this.type = type; this.interactions = interactions; this.processors = processors; this.expectedControlType = expectedControlType;
            if (binding != null) this.AddBinding(binding);
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true; serial++; ph = InputActionPhase.Waiting; pressed = false; activeControl = null; val = null;
            var (v, m, _) = Evaluate();
            // Buttons held at enable do nothing until released (no initial state check); value actions see held controls next update.
            suppress = type == InputActionType.Button && !initialStateCheck && m >= ButtonControl.PressPoint;
            if (type == InputActionType.PassThrough) val = v;
            InputSystem.live.Add(this);
        }
        public void Disable()
        {
            if (!enabled) return;
            bool busy = ph is InputActionPhase.Started or InputActionPhase.Performed; var c = activeControl;
            Kill();
            if (busy) Fire(InputActionPhase.Canceled, c, null);
        }
        internal void Kill() { enabled = false; serial++; InputSystem.live.Remove(this); ph = InputActionPhase.Waiting; pressed = suppress = false; activeControl = null; val = null; }

        public TValue ReadValue<TValue>() where TValue : struct => Cast<TValue>(enabled ? val : null, this);
        public bool IsPressed() => enabled && pressed;
        public bool WasPressedThisFrame() => enabled && pressedAt == InputSystem.updateCount;
        public bool WasPerformedThisFrame() => enabled && performedAt == InputSystem.updateCount;
        public override string ToString() => map != null ? map.name + "/" + name : name;

        internal static T Cast<T>(object v, InputAction a) where T : struct => v == null ? default : v is T t ? t
            : throw new InvalidOperationException($"Cannot read value of type '{typeof(T).Name}' from action '{a}' (value is a '{v.GetType().Name}')");
        internal static float Magnitude(object v) => v is float f ? Math.Abs(f) : v is Vector2 w ? w.magnitude : 0;
        static bool Same(object a, object b) => a is Vector2 x && b is Vector2 y ? x.x == y.x && x.y == y.y : Equals(a, b);

        // The driving binding is the one with the largest actuation (first wins ties); its control drives the action.
        internal (object value, float magnitude, InputControl control) Evaluate()
        {
            object best = null; float bm = -1; InputControl bc = null;
            void Consider(object v, InputControl c) { float m = Magnitude(v); if (v != null && m > bm) { best = v; bm = m; bc = c; } }
            for (int i = 0; i < bs.Count; i++)
            {
                var b = bs[i];
                if (b.isPartOfComposite) continue;
                if (b.isComposite) { var (v, c) = Composite(i); Consider(v, c); }
                else foreach (var c in InputSystem.Resolve(b.effectivePath)) Consider(InputSystem.Process(b.effectiveProcessors, c.ReadValueAsObject(), c), c);
            }
            return (InputSystem.Process(processors, best, bc), Math.Max(bm, 0), bc);
        }
        (object, InputControl) Composite(int index)
        {
            var (kind, args) = InputSystem.Parse(bs[index].effectivePath ?? "").FirstOrDefault();
            // Only the 2DVector composite is understood; any other composite, such as 1DAxis,
            // yields no value here, while Unity evaluates them.
            if (!string.Equals(kind, "2DVector", StringComparison.OrdinalIgnoreCase)) return (null, null);
            int mode = args.TryGetValue("mode", out var ms) && int.TryParse(ms, out var mi) ? mi : 0; // 0 digital normalized, 1 digital, 2 analog
            float up = 0, down = 0, left = 0, right = 0, best = -1; InputControl control = null;
            for (int j = index + 1; j < bs.Count && bs[j].isPartOfComposite; j++)
                foreach (var c in InputSystem.Resolve(bs[j].effectivePath))
                {
                    float m = Magnitude(InputSystem.Process(bs[j].effectiveProcessors, c.ReadValueAsObject(), c));
                    if (mode != 2) m = m >= ButtonControl.PressPoint ? 1 : 0;
                    if (m > best) { best = m; control = c; }
                    switch (bs[j].name?.ToLowerInvariant())
                    {
                        case "up": up = Math.Max(up, m); break;
                        case "down": down = Math.Max(down, m); break;
                        case "left": left = Math.Max(left, m); break;
                        case "right": right = Math.Max(right, m); break;
                    }
                }
            var v = new Vector2(right - left, up - down);
            if (mode == 0) v = v.normalized;
            return (InputSystem.Process(bs[index].effectiveProcessors, v, control), control);
        }

        internal void Step(int update, List<(InputAction, int, InputActionPhase, InputControl, object)> queue)
        {
            var (v, m, c) = Evaluate();
            if (suppress) { if (m < ButtonControl.PressPoint * .75f) suppress = false; return; }
            bool was = pressed;
            pressed = m >= (was ? ButtonControl.PressPoint * .75f : ButtonControl.PressPoint);
            if (pressed && !was) pressedAt = update;
            bool changed = !Same(v, val); var old = activeControl; val = v;
            void Q(InputActionPhase p, InputControl ctl) => queue.Add((this, serial, p, ctl, v));
            void Perform(bool start) { if (start) Q(InputActionPhase.Started, c); ph = InputActionPhase.Performed; activeControl = c; performedAt = update; Q(InputActionPhase.Performed, c); }
            void Cancel() { ph = InputActionPhase.Waiting; activeControl = null; Q(InputActionPhase.Canceled, old ?? c); }
            if (type == InputActionType.Button)
            {
                if (ph == InputActionPhase.Waiting && pressed && !was) Perform(true);
                else if (ph == InputActionPhase.Performed && !pressed) Cancel();
            }
            else if (type == InputActionType.PassThrough) { if (changed) Perform(false); }
            else if (changed && m > 0) Perform(ph == InputActionPhase.Waiting);
            else if (changed && ph != InputActionPhase.Waiting) Cancel();
        }
        internal void Fire(InputActionPhase p, InputControl c, object v)
        {
            var context = new CallbackContext { a = this, p = p, c = c, v = v };
            (p == InputActionPhase.Started ? started : p == InputActionPhase.Performed ? performed : canceled)?.Invoke(context);
            map?.Raise(context);
        }

        /// <summary>
        /// Unlike Unity's context, this one has no time, startTime, duration or interaction.
        /// </summary>
        public struct CallbackContext
        {
            internal InputAction a; internal InputActionPhase p; internal InputControl c; internal object v;
            public InputAction action => a;
            public InputControl control => c;
            public InputActionPhase phase => p;
            public bool started => p == InputActionPhase.Started;
            public bool performed => p == InputActionPhase.Performed;
            public bool canceled => p == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => Cast<TValue>(v, a);
        }
    }

    public sealed class InputActionMap : IInputActionCollection2
    {
        internal readonly List<InputAction> acts = new(); internal InputActionAsset owner;
        public string name { get; internal set; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public InputActionAsset asset => owner;
        public ReadOnlyArray<InputAction> actions => new(acts);
        public ReadOnlyArray<InputBinding> bindings => new(acts.SelectMany(a => a.bs).ToArray());
        public bool enabled => acts.Any(a => a.enabled);
        public event Action<InputAction.CallbackContext> actionTriggered;
        public InputActionMap(string name = null) => this.name = name;
        public void Enable() { foreach (var a in acts) a.Enable(); }
        public void Disable() { foreach (var a in acts.ToArray()) a.Disable(); }
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) => InputActionAsset.Find(acts, actionNameOrId, throwIfNotFound, a => a.name, a => a.id);
        internal void Raise(InputAction.CallbackContext context) => actionTriggered?.Invoke(context);
        public IEnumerator<InputAction> GetEnumerator() => acts.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => (owner != null ? owner.name + ":" : "") + name;
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2, IHostCopy
    {
        internal readonly List<InputActionMap> maps = new();
        public bool enabled => maps.Any(m => m.enabled);

        public static InputActionAsset FromJson(string json)
        {
            // Control schemes in the JSON are ignored here, unlike Unity, which loads them into
            // the asset.
            var root = JsonNode.Parse(json, documentOptions: new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"] ?? "";
            static IEnumerable<JsonNode> Items(JsonNode n) => n?.AsArray() ?? Enumerable.Empty<JsonNode>();
            static Guid Id(JsonNode n) => Guid.TryParse((string)n, out var g) ? g : Guid.NewGuid();
            foreach (var mj in Items(root["maps"]))
            {
                var map = new InputActionMap((string)mj["name"]) { owner = asset, id = Id(mj["id"]) };
                asset.maps.Add(map);
                foreach (var aj in Items(mj["actions"]))
                    map.acts.Add(new InputAction((string)aj["name"], Enum.TryParse<InputActionType>((string)aj["type"], true, out var t) ? t : default, null,
                        (string)aj["interactions"], (string)aj["processors"], (string)aj["expectedControlType"]) { map = map, id = Id(aj["id"]), initialStateCheck = (bool?)aj["initialStateCheck"] ?? false });
                foreach (var bj in Items(mj["bindings"]))
                {
                    // A binding whose action name matches no action in the map is dropped, because
                    // bindings are kept per action; Unity keeps such bindings in the map's
                    // bindings list.
                    var action = map.FindAction((string)bj["action"] ?? "");
                    action?.bs.Add(new InputBinding
                    {
                        name = (string)bj["name"], id = Id(bj["id"]), path = (string)bj["path"], interactions = (string)bj["interactions"], processors = (string)bj["processors"],
                        groups = (string)bj["groups"], action = action.name, isComposite = (bool?)bj["isComposite"] ?? false, isPartOfComposite = (bool?)bj["isPartOfComposite"] ?? false,
                    });
                }
            }
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) => Find(maps, nameOrId, throwIfNotFound, m => m.name, m => m.id);
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null) throw new ArgumentNullException(nameof(actionNameOrId));
            int slash = actionNameOrId.IndexOf('/');
            var found = slash > 0 ? FindActionMap(actionNameOrId[..slash])?.FindAction(actionNameOrId[(slash + 1)..]) : maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            return found ?? (throwIfNotFound ? throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId)) : null);
        }
        public void Enable() { foreach (var m in maps) m.Enable(); }
        public void Disable() { foreach (var m in maps) m.Disable(); }
        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.acts).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal static T Find<T>(List<T> items, string key, bool throwIfNotFound, Func<T, string> name, Func<T, Guid> id) where T : class
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            var found = items.FirstOrDefault(x => string.Equals(name(x), key, StringComparison.OrdinalIgnoreCase)) ?? (Guid.TryParse(key, out var g) ? items.FirstOrDefault(x => id(x) == g) : null);
            return found ?? (throwIfNotFound ? throw new ArgumentException($"Cannot find '{key}'", nameof(key)) : null);
        }

        // Object.Instantiate: serialized data only (maps, actions, bindings with their ids); no overrides, listeners or enabled state.
        Object IHostCopy.HostCopy()
        {
            var copy = CreateInstance<InputActionAsset>(); copy.name = name + "(Clone)";
            foreach (var m in maps)
            {
                var cm = new InputActionMap(m.name) { owner = copy, id = m.id }; copy.maps.Add(cm);
                foreach (var a in m.acts)
                {
                    var ca = new InputAction(a.name, a.type, null, a.interactions, a.processors, a.expectedControlType) { map = cm, id = a.id, initialStateCheck = a.initialStateCheck };
                    foreach (var b in a.bs) ca.bs.Add(b with { overridePath = null, overrideInteractions = null, overrideProcessors = null });
                    cm.acts.Add(ca);
                }
            }
            return copy;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        InputAction reference;
        public InputAction action => reference;
        public static InputActionReference Create(InputAction action)
        {
            if (action == null) return null;
            var r = CreateInstance<InputActionReference>(); r.reference = action; r.name = action.ToString();
            return r;
        }
    }

    public static class InputActionSetupExtensions
    {
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null, string interactions = null,
            string processors = null, string groups = null, string expectedControlLayout = null)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Action must have a name", nameof(name));
            if (map.FindAction(name) != null) throw new InvalidOperationException($"Cannot add action with duplicate name '{name}' to map '{map.name}'");
            // Unity throws when adding an action to an enabled map; this stub adds it without that
            // check.
            var action = new InputAction(name, type, null, interactions, processors, expectedControlLayout) { map = map };
            map.acts.Add(action);
            if (binding != null) action.AddBinding(binding, groups: groups);
            return action;
        }
        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null, string processors = null, string groups = null)
        {
            action.bs.Add(new InputBinding { path = path, interactions = interactions, processors = processors, groups = groups, action = action.name, id = Guid.NewGuid() });
            // Unity's BindingSyntax allows chained calls such as WithProcessor; here it is an
            // empty struct, so nothing can follow.
            return default;
        }
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite, string interactions = null, string processors = null)
        {
            action.bs.Add(new InputBinding { name = composite, path = composite, interactions = interactions, processors = processors, action = action.name, isComposite = true, id = Guid.NewGuid() });
            return new CompositeSyntax(action);
        }
        public readonly struct BindingSyntax { }
        public readonly struct CompositeSyntax
        {
            readonly InputAction action;
            internal CompositeSyntax(InputAction action) => this.action = action;
            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                action.bs.Add(new InputBinding { name = name, path = binding, groups = groups, processors = processors, action = action.name, isPartOfComposite = true, id = Guid.NewGuid() });
                return this;
            }
        }
    }
}
