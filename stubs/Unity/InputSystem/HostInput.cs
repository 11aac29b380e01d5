// Stand-in host controls for the Input System stand-in (members Unity lacks, used by the example and tests): not part of Unity's Input System.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class HostInput
    {
#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void Register() { Host.InputUpdate = InputSystem.Update; Host.InputReset = Reset; InputSystem.Fresh(); }

        // Values change at once; actions see them at the next input update (the start of Host.Frame).
        public static void Press(string controlPath) => SetValue(controlPath, 1);
        public static void Release(string controlPath)
        {
            var c = Find(controlPath);
            if (c is Vector2Control v) v.Set(Vector2.zero); else Axis(c, controlPath).raw = 0;
        }
        public static void SetValue(string controlPath, float value) => Axis(Find(controlPath), controlPath).raw = value;
        public static void SetVector(string controlPath, Vector2 value)
        {
            if (Find(controlPath) is Vector2Control v) v.Set(value);
            else throw new ArgumentException($"'{controlPath}' is not a Vector2 control", nameof(controlPath));
        }
        public static Gamepad ConnectGamepad(string layout = "XInputControllerWindows")
        {
            if (!InputSystem.IsFirstLayoutBasedOnSecond(layout, "Gamepad")) throw new ArgumentException($"'{layout}' is not a gamepad layout", nameof(layout));
            return (Gamepad)InputSystem.AddDevice(layout);
        }
        public static void DisconnectGamepad() { var pad = Gamepad.current ?? InputSystem.devs.OfType<Gamepad>().LastOrDefault(); if (pad != null) InputSystem.RemoveDevice(pad); }
        public static void Reset() => InputSystem.Fresh();

        // The current device of the matching kind wins, else the first match; the device becomes current.
        static InputControl Find(string path)
        {
            var all = InputSystem.Resolve(path);
            var c = all.FirstOrDefault(x => x.device == Keyboard.current || x.device == Mouse.current || x.device == Gamepad.current) ?? all.FirstOrDefault()
                ?? throw new ArgumentException($"No control matches '{path}'", nameof(path));
            c.device.MakeCurrent();
            return c;
        }
        static AxisControl Axis(InputControl c, string path) => c is AxisControl a && a.src == null ? a : throw new ArgumentException($"'{path}' cannot be set directly", nameof(path));
    }
}
