/*
 * Shows the key or button icon for each configured input action on a world-space sign, falling
 * back to text when no icon exists. Update re-reads the bindings every 0.15 seconds of unscaled
 * time, so the sign follows switches between keyboard and gamepad and any rebinding.
 * RefreshBindings picks one binding per prompt with FindBinding and looks up its sprite in the
 * icon set.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace EldaVel
{
    public sealed class TutorialSign : MonoBehaviour
    {
        /// <summary>
        /// One sign entry, where direction names the keyboard composite part, such as a movement
        /// direction, that should be shown.
        /// </summary>
        [Serializable]
        public sealed class Prompt
        {
            public string actionName;
            public string direction;
            public SpriteRenderer icon;
            public SpriteRenderer backing;
            public TMP_Text fallback;
        }

        public Prompt[] prompts = Array.Empty<Prompt>();
        public ControlIconSet icons;
        /// <summary>
        /// Unscaled time before which Update skips refreshing, so the sign keeps updating while the
        /// game is paused or time is slowed.
        /// </summary>
        private float nextRefresh;

        void Update()
        {
            if (Time.unscaledTime < nextRefresh)
            {
                return;
            }
            nextRefresh = Time.unscaledTime + 0.15f;
            if (GameSession.Instance)
            {
                RefreshBindings(GameSession.Instance.Input, GameInput.UsingGamepad);
            }
        }

        public void RefreshBindings(GameInput input, bool gamepad)
        {
            // With no active gamepad the layout is empty, so the Sony icon style stays off.
            string layout = GameInput.ActiveGamepad is null ? "" : GameInput.ActiveGamepad.layout.ToLowerInvariant();
            bool sony = layout.Contains("dual") || layout.Contains("playstation");
            foreach (Prompt prompt in prompts)
            {
                InputAction action = input.Gameplay.FindAction(prompt.actionName);
                int index = FindBinding(action, prompt.direction, gamepad);
                // When no binding matches, the path is empty, which leads to no sprite and the
                // "UNBOUND" text below.
                string path = index < 0 ? "" : action.bindings[index].effectivePath;
                Sprite sprite = icons ? icons.Find(path, sony) : null;
                prompt.icon.sprite = sprite;
                prompt.icon.enabled = sprite;
                if (prompt.backing)
                {
                    prompt.backing.enabled = sprite;
                }
                if (sprite)
                {
                    float fit = Mathf.Max(sprite.bounds.size.x, sprite.bounds.size.y);
                    // Scales the larger side to 0.65 units, e.g. a sprite 1.3 units wide gets
                    // scale 0.5; the 0.01 floor avoids dividing by zero.
                    prompt.icon.transform.localScale = Vector3.one * (0.65f / Mathf.Max(0.01f, fit));
                }
                string text = index < 0 || string.IsNullOrEmpty(path) ? "UNBOUND" : action.GetBindingDisplayString(index).ToUpperInvariant();
                // The text is cleared whenever an icon is shown, so only one of the two is
                // visible.
                prompt.fallback.text = sprite ? "" : text;
            }
        }

        public static int FindBinding(InputAction action, string direction, bool gamepad)
        {
            if (action is null)
            {
                return -1;
            }
            for (int i = 0; i < action.bindings.Count; i++)
            {
                InputBinding binding = action.bindings[i];
                // Composite headers have no device path; only their part bindings are checked.
                if (binding.isComposite)
                {
                    continue;
                }
                string path = binding.effectivePath ?? "";
                // Gamepad mode accepts paths naming a gamepad or controller, keyboard mode only
                // keyboard paths.
                if (gamepad ? !(path.Contains("Gamepad") || path.Contains("Controller")) : !path.Contains("Keyboard"))
                {
                    continue;
                }
                // Gamepad mode takes the first matching binding whatever the direction; keyboard
                // mode needs the part name to match, ignoring case, unless no direction is given.
                if (gamepad || string.IsNullOrEmpty(direction) || string.Equals(binding.name, direction, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
