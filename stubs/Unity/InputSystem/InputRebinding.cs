// Stand-in for Unity's Input System package (binding overrides, display strings, interactive rebinding): not the real one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        static void Edit(InputAction action, int bindingIndex, Func<InputBinding, InputBinding> change)
        {
            if (bindingIndex < 0 || bindingIndex >= action.bs.Count) throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            action.bs[bindingIndex] = change(action.bs[bindingIndex]);
        }
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path) => Edit(action, bindingIndex, b => b with { overridePath = path });
        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) => Edit(action, bindingIndex, b => b with { overridePath = null, overrideInteractions = null, overrideProcessors = null });
        public static void RemoveAllBindingOverrides(this InputAction action) { for (int i = 0; i < action.bs.Count; i++) action.RemoveBindingOverride(i); }
        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions) { foreach (var a in actions) a.RemoveAllBindingOverrides(); }

        // From control names: "<Keyboard>/leftShift" -> "Left Shift", "<Gamepad>/dpad/up" -> "D-Pad Up"; a composite joins its parts with '/'.
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = default)
        {
            // options is never read, so flags such as IgnoreBindingOverrides change nothing here,
            // unlike in the real method. The string always comes from the effective path.
            if (bindingIndex < 0 || bindingIndex >= action.bs.Count) throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            var b = action.bs[bindingIndex];
            if (!b.isComposite) return InputSystem.HumanPath(b.effectivePath);
            var parts = new List<string>();
            for (int j = bindingIndex + 1; j < action.bs.Count && action.bs[j].isPartOfComposite; j++) parts.Add(action.GetBindingDisplayString(j, options));
            return string.Join("/", parts);
        }

        public static string SaveBindingOverridesAsJson(this IInputActionCollection2 actions)
        {
            var list = new JsonArray();
            foreach (var a in actions) foreach (var b in a.bs) if (b.hasOverrides)
                list.Add(new JsonObject { ["action"] = a.ToString(), ["id"] = b.id.ToString(), ["path"] = b.overridePath, ["interactions"] = b.overrideInteractions ?? "", ["processors"] = b.overrideProcessors ?? "" });
            return new JsonObject { ["bindings"] = list }.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }
        // Overrides are matched to bindings by binding id; bad JSON throws before anything changes.
        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting = true)
        {
            var entries = (JsonNode.Parse(json) ?? throw new ArgumentException("Binding overrides JSON is empty", nameof(json)))["bindings"]?.AsArray()
                .Select(e => (id: Guid.TryParse((string)e["id"], out var g) ? g : Guid.Empty, path: (string)e["path"], interactions: Blank((string)e["interactions"]), processors: Blank((string)e["processors"]))).ToList();
            if (removeExisting) actions.RemoveAllBindingOverrides();
            foreach (var e in entries ?? new())
                foreach (var a in actions)
                    for (int i = 0; i < a.bs.Count; i++)
                        if (a.bs[i].id == e.id) a.bs[i] = a.bs[i] with { overridePath = e.path, overrideInteractions = e.interactions, overrideProcessors = e.processors };
        }

        static string Blank(string s) => string.IsNullOrEmpty(s) ? null : s;

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            var op = new RebindingOperation().WithAction(action);
            if (bindingIndex >= 0) op.WithTargetBinding(bindingIndex);
            var part = bindingIndex >= 0 && bindingIndex < action.bs.Count && action.bs[bindingIndex].isPartOfComposite;
            return op.WithExpectedControlType(part ? "Button" : !string.IsNullOrEmpty(action.expectedControlType) ? action.expectedControlType : action.type == InputActionType.Button ? "Button" : null);
        }

        // Waits for a control actuated in a later input update; the strongest one that passes the filters becomes the binding's override.
        public sealed class RebindingOperation : IDisposable
        {
            InputAction target; int index = -1, startedAt; string expected, cancelPath;
            readonly List<string> excluded = new() { "<Mouse>/position", "<Mouse>/delta", "<Mouse>/scroll" }, required = new();
            Action<RebindingOperation> onComplete, onCancel;
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            public RebindingOperation WithAction(InputAction action) { target = action; return this; }
            public RebindingOperation WithTargetBinding(int bindingIndex) { index = bindingIndex; return this; }
            public RebindingOperation WithExpectedControlType(string layoutName) { expected = layoutName; return this; }
            public RebindingOperation WithCancelingThrough(string binding) { cancelPath = binding; return this; }
            public RebindingOperation WithControlsExcluding(string path) { excluded.Add(path); return this; }
            public RebindingOperation WithControlsHavingToMatchPath(string path) { required.Add(path); return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { onCancel = callback; return this; }

            public RebindingOperation Start()
            {
                // Unlike the real Start, this does not throw when the action is still enabled.
                if (target == null) throw new InvalidOperationException("Must set action to rebind");
                started = true; completed = canceled = false; startedAt = InputSystem.updateCount;
                if (!InputSystem.rebinds.Contains(this)) InputSystem.rebinds.Add(this);
                return this;
            }
            public void Cancel()
            {
                if (!started || completed || canceled) return;
                canceled = true; InputSystem.rebinds.Remove(this);
                onCancel?.Invoke(this);
            }
            public void Dispose() => InputSystem.rebinds.Remove(this);

            bool Fits(InputControl c) => (expected ?? "").ToLowerInvariant() switch
            {
                "" => true,
                "button" => c is ButtonControl,
                "key" => c is KeyControl,
                "axis" or "analog" => c is AxisControl,
                "vector2" => c is Vector2Control,
                "stick" => c is StickControl,
                "dpad" => c is DpadControl,
                var other => string.Equals(c.layout, other, StringComparison.OrdinalIgnoreCase),
            };
            internal void Step(int update)
            {
                if (update <= startedAt || completed || canceled || !InputSystem.rebinds.Contains(this)) return;
                var risen = InputSystem.devs.SelectMany(d => d.flat).Where(c => c.rise == update).ToList();
                if (cancelPath != null && risen.Any(c => InputSystem.Matches(cancelPath, c, false))) { Cancel(); return; }
                var pick = risen.Where(c => !excluded.Any(p => InputSystem.Matches(p, c, true)) && (required.Count == 0 || required.Any(p => InputSystem.Matches(p, c, true))) && Fits(c))
                    .OrderByDescending(c => c.EvaluateMagnitude()).FirstOrDefault();
                if (pick == null) return;
                completed = true; InputSystem.rebinds.Remove(this);
                string path = "<" + InputSystem.GeneralLayout(pick.device.layout) + ">" + pick.path[pick.device.path.Length..];
                int at = index >= 0 ? index : target.bs.FindIndex(b => !b.isComposite);
                if (at >= 0) target.ApplyBindingOverride(at, path); else target.AddBinding(path);
                onComplete?.Invoke(this);
            }
        }
    }
}
