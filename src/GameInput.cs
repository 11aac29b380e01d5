/*
 * Wraps a private copy of an input action asset with Gameplay and UI maps, exposing named actions,
 * latched jump and dash flags, and button-prompt text. The constructor clones the asset and looks
 * up the actions. When absent, it adds Peek, PreviousWorld and NextWorld with default bindings. It
 * hooks callbacks that set the flags and routes every triggered action through Track to decide
 * whether a gamepad or keyboard and mouse is in use. That static device choice is shared by all
 * instances and steers BindingIndex and BindingLabel. Callers consume the flags and reset them
 * with Clear; Dispose unhooks everything and destroys the clone.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System;

namespace EldaVel
{
    public sealed class GameInput : IDisposable
    {
        public InputActionAsset Asset { get; }
        public InputActionMap Gameplay { get; }
        public InputActionMap UI { get; }
        public InputAction Move, Jump, Dash, Pause, Restart, Peek, PreviousWorld, NextWorld;
        /// <summary>
        /// Set by action callbacks and left true until Clear, so a press between polls is not lost.
        /// </summary>
        public bool JumpQueued, DashQueued, JumpReleased;
        public static bool UsingGamepad { get; private set; }
        /// <summary>
        /// Static, so it is shared across instances; -1 means no gamepad has been used yet.
        /// </summary>
        static int activePad = -1;
        public static Gamepad ActiveGamepad => UnityEngine.InputSystem.InputSystem.GetDeviceById(activePad) as Gamepad;
        /// <summary>
        /// Layout names are compared case-insensitively for "xinput" or "xbox".
        /// </summary>
        public static bool XboxPrompts => ActiveGamepad != null && (ActiveGamepad.layout.ToLowerInvariant().Contains("xinput") || ActiveGamepad.layout.ToLowerInvariant().Contains("xbox"));
        public event Action<bool> ControllerConnectionChanged;

        void Track(InputAction.CallbackContext context)
        {
            // Only performed events count, and the Point action is skipped so pointer position
            // updates do not flip the device choice.
            if (!context.performed || context.action.name == "Point") return;
            // Stick input below 0.5 magnitude (squared 0.25) is ignored, so light drift cannot
            // switch to gamepad mode.
            if ((context.action == Move || context.action == Peek || context.action.name == "Navigate") && context.ReadValue<Vector2>().sqrMagnitude < .25f) return;
            if (context.control.device is Gamepad) { UsingGamepad = true; activePad = context.control.device.deviceId; }
            else if (context.control.device is Keyboard || context.control.device is Mouse) UsingGamepad = false;
        }
        void DeviceChanged(InputDevice device, InputDeviceChange change)
        {
            if (!(device is Gamepad)) return;
            // Only loss of the active pad while in gamepad mode reports a disconnect.
            if (device.deviceId == activePad && UsingGamepad && (change == InputDeviceChange.Disconnected || change == InputDeviceChange.Removed || change == InputDeviceChange.Disabled)) { ControllerConnectionChanged?.Invoke(false); return; }
            // While in gamepad mode, any gamepad that appears or returns becomes the active pad.
            if (UsingGamepad && (change == InputDeviceChange.Reconnected || change == InputDeviceChange.Added || change == InputDeviceChange.Enabled)) { activePad = device.deviceId; ControllerConnectionChanged?.Invoke(true); }
        }

        /// <summary>
        /// Returns the first plain binding matching the current device; composite parts are
        /// skipped, so the default arrow-key Peek composite gives -1 and a "--" label.
        /// </summary>
        public int BindingIndex(InputAction action)
        {
            for (int index = 0; index < action.bindings.Count; index++)
            {
                var binding = action.bindings[index];
                if (binding.isComposite || binding.isPartOfComposite) continue;
                string path = binding.effectivePath ?? "";
                if (UsingGamepad ? path.Contains("Gamepad") || path.Contains("Controller") : path.Contains("Keyboard")) return index;
            }
            return -1;
        }
        public string BindingLabel(InputAction action)
        {
            int index = BindingIndex(action);
            if (index < 0) return "--";
            string path = action.bindings[index].effectivePath ?? "";
            if (UsingGamepad)
            {
                // Keeps the text after the last slash: "<Gamepad>/buttonSouth" becomes
                // "buttonSouth".
                string name = path[(path.LastIndexOf('/') + 1)..];
                bool dualShock = ActiveGamepad != null && (ActiveGamepad.layout.ToLowerInvariant().Contains("dual") || ActiveGamepad.layout.ToLowerInvariant().Contains("playstation"));
                // Face buttons get family-specific names; anything else uses the upper-cased
                // display string with sides shortened, so "Left Shoulder" becomes "L SHOULDER".
                return name switch { "buttonSouth" => dualShock ? "CROSS" : XboxPrompts ? "A" : "SOUTH", "buttonEast" => dualShock ? "CIRCLE" : XboxPrompts ? "B" : "EAST", "buttonWest" => dualShock ? "SQUARE" : XboxPrompts ? "X" : "WEST", "buttonNorth" => dualShock ? "TRIANGLE" : XboxPrompts ? "Y" : "NORTH", _ => action.GetBindingDisplayString(index).ToUpperInvariant().Replace("LEFT ", "L ").Replace("RIGHT ", "R ") };
            }
            return action.GetBindingDisplayString(index).ToUpperInvariant().Replace("LEFT ", "L ").Replace("RIGHT ", "R ");
        }

        public GameInput(InputActionAsset source)
        {
            // Cloning keeps added actions, bindings and enable state off the shared source asset.
            Asset = UnityEngine.Object.Instantiate(source);
            // Both maps are required and throw if missing; single actions use false and may come
            // back null.
            Gameplay = Asset.FindActionMap("Gameplay", true);
            UI = Asset.FindActionMap("UI", true);
            Move = Gameplay.FindAction("Move", false);
            Jump = Gameplay.FindAction("Jump", false);
            Dash = Gameplay.FindAction("Dash", false);
            Pause = Gameplay.FindAction("Pause", false);
            Restart = Gameplay.FindAction("Restart", false);
            Peek = Gameplay.FindAction("Peek", false);
            if (Peek == null)
            {
                Peek = Gameplay.AddAction("Peek", InputActionType.Value, expectedControlLayout: "Vector2");
                Peek.AddBinding("<Gamepad>/rightStick");
                Peek.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow").With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
            }
            PreviousWorld = UI.FindAction("PreviousWorld", false) ?? UI.AddAction("PreviousWorld", InputActionType.Button);
            NextWorld = UI.FindAction("NextWorld", false) ?? UI.AddAction("NextWorld", InputActionType.Button);
            // Defaults are added only to an action with no bindings, so authored bindings are
            // kept.
            if (PreviousWorld.bindings.Count == 0) { PreviousWorld.AddBinding("<Gamepad>/leftShoulder"); PreviousWorld.AddBinding("<Keyboard>/q"); }
            if (NextWorld.bindings.Count == 0) { NextWorld.AddBinding("<Gamepad>/rightShoulder"); NextWorld.AddBinding("<Keyboard>/e"); }
            Jump.performed += _ => JumpQueued = true;
            Jump.canceled += _ => JumpReleased = true;
            Dash.performed += _ => DashQueued = true;
            Gameplay.actionTriggered += Track;
            UI.actionTriggered += Track;
            UnityEngine.InputSystem.InputSystem.onDeviceChange += DeviceChanged;
            // Only UI is enabled here; Gameplay stays off until a caller enables it, which
            // CameraController checks before peeking.
            UI.Enable();
        }

        public void Clear() => JumpQueued = DashQueued = JumpReleased = false;

        public void Dispose()
        {
            // The device-change hook is static, so it must be removed or the input system keeps
            // this instance referenced.
            UnityEngine.InputSystem.InputSystem.onDeviceChange -= DeviceChanged;
            Gameplay.actionTriggered -= Track;
            UI.actionTriggered -= Track;
            Asset.Disable();
            UnityEngine.Object.Destroy(Asset);
        }
    }
}
