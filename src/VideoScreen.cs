/*
 * Video settings menu that stages a resolution and fullscreen choice and passes them to a
 * keep-display confirmation screen instead of applying them directly. Show reloads from saved
 * preferences each time it is called, including when a sub-screen returns through Show(parent).
 * LateUpdate lets keyboard and gamepad navigation move through the open resolution list and keeps
 * the highlighted entry scrolled into view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EldaVel
{
    public sealed class VideoScreen : MenuScreen
    {
        public TMP_Dropdown resolution;
        public Toggle fullscreen;
        public Button apply;
        public Button back;
        public Button crt;
        /// <summary>
        /// Values picked in the menu but not yet confirmed; they only change the display through
        /// the keep-display screen.
        /// </summary>
        private Vector2Int stagedResolution;
        private bool stagedFullscreen;
        private Action parent;
        /// <summary>
        /// Tracks the dropdown's open state and last highlighted item so the initial selection and
        /// scrolling run once per change.
        /// </summary>
        private bool dropdownWasOpen;
        private GameObject lastDropdownSelection;

        public void Show(Action returnTo)
        {
            parent = returnTo;
            var saved = Session.Settings.Preferences;
            stagedResolution = new Vector2Int(saved.width, saved.height);
            stagedFullscreen = saved.fullscreen;
            var sizes = MenuRules.Resolutions(Screen.resolutions, new Vector2Int(Screen.width, Screen.height), stagedResolution);
            // Listeners are cleared before the options are rebuilt because Show runs again on
            // every return, and old handlers would otherwise stack up.
            resolution.onValueChanged.RemoveAllListeners();
            resolution.ClearOptions();
            foreach (var size in sizes)
            {
                resolution.options.Add(new TMP_Dropdown.OptionData(size.x + " x " + size.y));
            }

            int selected = sizes.IndexOf(stagedResolution);
            if (selected < 0)
            {
                // If the saved size is not offered, the nearest height wins: saved 1080 against
                // 900 and 1440 gives differences of 180 and 360, so 900 is chosen, and ties keep
                // the earlier entry.
                selected = sizes.Select((size, index) => new { size, index })
                    .OrderBy(entry => Mathf.Abs(entry.size.y - stagedResolution.y)).First().index;
            }
            stagedResolution = sizes[selected];
            resolution.SetValueWithoutNotify(selected);
            resolution.RefreshShownValue();
            // The handler keeps this call's sizes list, so dropdown indices stay matched to these
            // options.
            resolution.onValueChanged.AddListener(i => stagedResolution = sizes[i]);

            fullscreen.onValueChanged.RemoveAllListeners();
            fullscreen.SetIsOnWithoutNotify(stagedFullscreen);
            fullscreen.onValueChanged.AddListener(value =>
            {
                stagedFullscreen = value;
                Session.Audio.PlayCue(GameSound.Menu);
            });
            // Apply hands the staged values to the confirmation screen, which comes back here
            // through Show with the saved values reloaded.
            Bind(apply, () => Menu.View.keepDisplay.Show(stagedResolution, stagedFullscreen, () => Show(parent)));
            Bind(crt, () => Menu.View.crt.Show(() => Show(parent)));
            Bind(back, () => Menu.Settings(parent));
            Open(() => Menu.Settings(parent));
            Focus();
        }

        private void LateUpdate()
        {
            if (!resolution.IsExpanded)
            {
                dropdownWasOpen = false;
                lastDropdownSelection = null;
                return;
            }
            var list = resolution.transform.Find("Dropdown List");
            var current = EventSystem.current;
            if (!list || !current)
            {
                return;
            }
            // On the first frame the list is open, focus moves to the entry that is switched on,
            // so navigation starts at the current resolution.
            if (!dropdownWasOpen)
            {
                var selected = list.GetComponentsInChildren<Toggle>().FirstOrDefault(toggle => toggle.isOn);
                if (selected)
                {
                    current.SetSelectedGameObject(selected.gameObject);
                }
                dropdownWasOpen = true;
            }
            var selectedObject = current.currentSelectedGameObject;
            // Scrolling only happens when the highlight moves to a new entry inside the list.
            if (!selectedObject || selectedObject == lastDropdownSelection || !selectedObject.transform.IsChildOf(list))
            {
                return;
            }
            lastDropdownSelection = selectedObject;
            var scroll = list.GetComponent<ScrollRect>();
            if (!scroll || !scroll.viewport || !scroll.content)
            {
                return;
            }
            // Layout is forced so that the item bounds read next are current.
            Canvas.ForceUpdateCanvases();
            var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(scroll.viewport, selectedObject.transform);
            var visible = scroll.viewport.rect;
            // Shifts the content just enough to show the item, e.g. item top at 120 with viewport
            // top at 100 gives -20; an item already in view gives 0.
            float adjustment = bounds.max.y > visible.yMax ? visible.yMax - bounds.max.y
                : bounds.min.y < visible.yMin ? visible.yMin - bounds.min.y : 0;
            scroll.StopMovement();
            scroll.content.anchoredPosition += new Vector2(0, adjustment);
        }
    }
}
