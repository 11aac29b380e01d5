/*
 * Builds a plain-text snapshot of the running game: the scene and session state, the HUD and
 * status labels, the player's position and state, each ghost sprite and the open menu screen. Show
 * writes the top lines and hands the current MenuScreen to Menu, which lists its visible controls
 * through Control and then the remaining labels. All label text goes through Plain to strip
 * rich-text tags, and numbers use the invariant culture, so decimals always print with a point.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EldaVel.Example
{
    /// <summary>What the screen would show, as a few lines of plain text.</summary>
    public static class ScreenText
    {
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static string Show()
        {
            var text = new StringBuilder();
            var session = GameSession.Instance;
            text.Append("scene ").Append(Host.CurrentScene);
            // Without a session only the scene part is returned, with a note; the check uses
            // Unity's object test, so a destroyed session also counts as none.
            if (!session) return text.Append(" (no session)").ToString();
            text.Append(" | state ").Append(session.State);
            var view = session.Menu ? session.Menu.View : null;
            // HUD text is added only while the HUD object is active in the hierarchy.
            if (view && view.hud && view.hud.activeInHierarchy)
                text.Append(" | ").Append(Plain(view.levelLabel.text)).Append(' ').Append(Plain(view.timer.text));
            // Status is added only when it is shown and non-empty after Plain, so a status holding
            // only tags or spaces is left out.
            if (view && view.status && view.status.gameObject.activeInHierarchy && Plain(view.status.text) != "")
                text.Append(" | status: ").Append(Plain(view.status.text));
            var player = session.Player;
            if (player)
                text.Append("\nplayer ").Append(Vec(player.Position)).Append(' ').Append(player.State)
                    .Append(" velocity ").Append(Vec(player.Velocity)).Append(player.DashAvailable ? " dash ready" : "");
            // Ghosts are found by the "Ghost " name prefix that GhostManager.Spawn gives their
            // bodies; sorting by instance ID keeps the listing order the same between calls.
            foreach (var renderer in Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.InstanceID))
                if (renderer.gameObject.name.StartsWith("Ghost "))
                {
                    // The name label exists only when hideGhostNames was off at spawn.
                    var label = renderer.GetComponentInChildren<TMP_Text>();
                    text.Append("\nghost ").Append(label ? Plain(label.text) : "(no name)").Append(' ').Append(Vec(renderer.transform.position));
                }
            var screen = session.Menu ? session.Menu.CurrentScreen : null;
            if (screen) text.Append('\n').Append(Menu(screen));
            return text.ToString();
        }

        /// <summary>The open menu screen: heading, subtitle, its visible controls and the other labels.</summary>
        public static string Menu(MenuScreen screen)
        {
            var text = new StringBuilder();
            text.Append("[").Append(screen.GetType().Name).Append("] ").Append(Plain(screen.heading.text));
            string subtitle = Plain(screen.subtitle.text);
            if (subtitle != "") text.Append("\n  ").Append(subtitle.Replace("\n", "\n  "));
            // The selected control is marked with " > " and the others are indented three spaces,
            // so the names line up.
            var selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
            // Inactive or disabled controls are left out; visible ones that are not interactable
            // stay in the list and get "(disabled)".
            var controls = screen.GetComponentsInChildren<Selectable>().Where(c => c.gameObject.activeInHierarchy && c.enabled).ToArray();
            foreach (var control in controls)
            {
                text.Append('\n').Append(control.gameObject == selected ? " > " : "   ").Append(Control(control));
                if (!control.interactable) text.Append("  (disabled)");
            }
            var info = new List<string>();
            foreach (var label in screen.GetComponentsInChildren<TMP_Text>())
            {
                // The heading, the subtitle and any label inside a Selectable are skipped, since
                // Control already prints those; each remaining label's lines are joined by " / ".
                if (label == screen.heading || label == screen.subtitle || label.GetComponentInParent<Selectable>()) continue;
                string value = Plain(label.text);
                if (value != "") info.Add(value.Replace("\n", " / "));
            }
            if (info.Count > 0) text.Append("\n  ").Append(string.Join(" | ", info));
            return text.ToString();
        }

        static string Control(Selectable control)
        {
            // The name is the first non-empty label, falling back to the object name; further
            // labels go in brackets, so a Toggle that is on with labels "Vsync" and "On" gives
            // "[x] Vsync  [On]".
            var labels = control.GetComponentsInChildren<TMP_Text>().Select(t => Plain(t.text)).Where(t => t != "").ToList();
            string name = labels.Count > 0 ? labels[0] : control.gameObject.name;
            var cell = control.GetComponent<BindingCell>();
            // Binding cells show the action and index, then the icon's sprite name when an enabled
            // icon has a sprite, else the name.
            if (cell) return cell.actionName + " " + cell.bindingIndex + ": " + (cell.icon.enabled && cell.icon.sprite ? "icon " + cell.icon.sprite.name : name);
            string rest = labels.Count > 1 ? "  [" + string.Join(" | ", labels.Skip(1)) + "]" : "";
            switch (control)
            {
                case Toggle toggle: return (toggle.isOn ? "[x] " : "[ ] ") + name + rest;
                // Sliders use the object name and bracket all labels; the value keeps up to three
                // decimals, so 0.12345 gives "0.123" and 0.5 gives "0.5".
                case Slider slider: return control.gameObject.name + " = " + slider.value.ToString("0.###", Invariant) + (labels.Count > 0 ? "  [" + string.Join(" | ", labels) + "]" : "");
                case TMP_Dropdown dropdown:
                    // An out-of-range value, such as -1 or any value with an empty options list,
                    // shows nothing after the colon.
                    string shown = dropdown.value >= 0 && dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "";
                    return control.gameObject.name + ": " + shown + (dropdown.IsExpanded ? " (open)" : "");
                default: return name + rest;
            }
        }

        /// <summary>
        /// Two decimals with a point: (1.234, -5) gives "(1.23, -5.00)".
        /// </summary>
        static string Vec(Vector2 v) => "(" + v.x.ToString("0.00", Invariant) + ", " + v.y.ToString("0.00", Invariant) + ")";

        /// <summary>Text without rich-text tags.</summary>
        public static string Plain(string text) => string.IsNullOrEmpty(text) ? "" : Regex.Replace(text, "<[^>]*>", "").Trim();
    }
}
