/*
 * Builds the game's menu pages on Unity UI and holds the rules they share. Each page derives from
 * MenuScreen: its Show method rebinds every button through Bind, so each click plays the menu cue
 * before running its action. It then calls Open to hand itself to the owning GameMenu, and Focus
 * to wire navigation and pick a selected control. A page needs Initialize with its GameMenu before
 * any Show, because Open and the bound actions go through Menu. Some pages apply explicit Link
 * navigation after Focus, which replaces the wrap-around links Focus wrote. MenuRules holds the
 * input, resolution and finish-title rules, and the remaining behaviours animate highlights, the
 * record burst and the title runner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace EldaVel
{
    /// <summary>
    /// Shared presentation contract for one focusable page. It owns the small amount of navigation
    /// metadata every page needs.
    /// </summary>
    public abstract class MenuScreen : MonoBehaviour
    {
        public TextMeshProUGUI heading;
        public TextMeshProUGUI subtitle;
        /// <summary>
        /// Focus chooses its candidates from this list, and their order sets the up/down cycle.
        /// selectedIndex indexes this full array, not the filtered one.
        /// </summary>
        public Selectable[] navigationOrder;
        /// <summary>
        /// Null until Initialize runs, and Open dereferences it.
        /// </summary>
        protected GameMenu Menu { get; private set; }
        protected GameSession Session => GameSession.Instance;
        public Action Back { get; protected set; }
        public string FocusKey { get; protected set; }
        private int selectedIndex;

        /// <summary>Whether the last focused control is restored when the page is shown again.</summary>
        public virtual bool RememberSelection => true;

        public void Initialize(GameMenu menu) => Menu = menu;

        protected void Open(Action back = null, string key = null)
        {
            Back = back;
            // With no key given, the page's GameObject name is used.
            FocusKey = key ?? name;
            Menu.ShowScreen(this);
        }

        protected void Bind(Button button, Action action, string text = null)
        {
            // Show runs on every visit, so old listeners are removed first. Without this, each
            // visit would add another listener and one click would run the action several times.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                Session.Audio.PlayCue(GameSound.Menu);
                action();
            });
            // A null text leaves the existing label and the GameObject name untouched.
            if (text != null) SetButtonText(button, text);
        }

        protected void SetButtonText(Button button, string text)
        {
            button.name = text;
            // Passing true also finds a label on an inactive child.
            button.GetComponentInChildren<TextMeshProUGUI>(true).text = text;
        }

        public void RememberFocus()
        {
            if (!RememberSelection || EventSystem.current == null) return;
            // The lookup is in the full navigationOrder. If the current selection is not on this
            // page, found is -1 and the old index is kept.
            int found = Array.FindIndex(navigationOrder, item => item != null && item.gameObject == EventSystem.current.currentSelectedGameObject);
            if (found >= 0) selectedIndex = found;
        }

        public void Focus()
        {
            // Hidden, missing and non-interactable controls are dropped, so navigation skips them.
            var available = navigationOrder.Where(item => item != null && item.gameObject.activeInHierarchy && item.IsInteractable()).ToArray();
            if (available.Length == 0 || EventSystem.current == null) return;
            for (int i = 0; i < available.Length; i++)
            {
                // The links wrap at both ends. With three controls, control 0 goes up to control 2
                // and down to control 1, and control 2 goes down to control 0. Left and right stay
                // unset in this explicit mode.
                var manual = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = available[(i + available.Length - 1) % available.Length], selectOnDown = available[(i + 1) % available.Length] };
                available[i].navigation = manual;
            }
            // The bounds check protects against an index from a longer array. The remembered
            // control is used only if it is still available; otherwise the first available one is
            // selected.
            var selected = RememberSelection && selectedIndex < navigationOrder.Length ? navigationOrder[selectedIndex] : null;
            EventSystem.current.SetSelectedGameObject((selected == null || !available.Contains(selected) ? available[0] : selected).gameObject);
        }
    }

    public sealed class MainMenuScreen : MenuScreen
    {
        public Button play, movementLab, leaderboards, settings, quit;
        public TextMeshProUGUI versionLabel;

        static void Link(Button button, Selectable up, Selectable down, Selectable left, Selectable right)
        {
            button.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = up, selectOnDown = down, selectOnLeft = left, selectOnRight = right };
        }

        public void Show()
        {
            // The version label is optional.
            if (versionLabel) versionLabel.text = "v" + Application.version;
            Bind(play, () => Menu.LevelSelect(-1));
            Bind(movementLab, () => SceneManager.LoadScene("MovementLab"));
            Bind(leaderboards, () =>
            {
                Menu.View.leaderboards.heading.text = "LEADERBOARDS";
                Menu.View.leaderboards.subtitle.text = "Steam leaderboards are not connected yet.\nChoose a level to view its local best and ghost options.";
                Menu.View.leaderboards.Show(Menu.Main);
            });
            Bind(settings, () => Menu.Settings(Menu.Main));
            // The Link calls come after Focus and overwrite its wrap-around links with this
            // layout. For example, play goes up to quit and down to movementLab.
            Bind(quit, Application.Quit); Open(); Focus();
            Link(play, quit, movementLab, null, null);
            Link(movementLab, play, settings, null, leaderboards);
            Link(leaderboards, play, quit, movementLab, null);
            Link(settings, movementLab, play, null, quit);
            Link(quit, leaderboards, play, settings, null);
        }
    }

    public sealed class LevelSelectScreen : MenuScreen
    {
        public Button[] levels;
        public Button nextWorld, back;
        public TextMeshProUGUI[] stateLabels, timeLabels, deathLabels, previousLabels;
        public int CurrentWorld { get; private set; }
        public Color availableLabel = new Color(0.055f, 0.115f, 0.16f), lockedLabel = new Color(0.93f, 0.96f, 0.91f), lockedTint = new Color(0.55f, 0.6f, 0.62f);

        void Update()
        {
            // Returns before reading world input while the InputManager reports menu input as
            // blocked.
            if (Session.GetComponent<InputManager>().MenuInputBlocked) return;
            int direction = Session.Input.NextWorld.WasPressedThisFrame() ? 1 : (Session.Input.PreviousWorld.WasPressedThisFrame() ? -1 : 0);
            if (direction == 0) return;
            Session.Audio.PlayCue(GameSound.Menu);
            // Adding count before the modulo keeps the operand non-negative, because C# % keeps
            // the sign. From world 0 with direction -1 and 4 worlds, (0 - 1 + 4) % 4 = 3. The
            // fifth world exists only once level 16 is unlocked.
            int count = GameManager.Instance.IsLevelUnlocked(16) ? 5 : 4;
            Show((CurrentWorld + direction + count) % count);
        }

        /// <summary>
        /// World index 4 is labelled SP1, and the others are numbered from 1, so world 2 shows
        /// "WORLD 3".
        /// </summary>
        static string WorldLabel(int world) => world == 4 ? "SP1" : "WORLD " + (world + 1);

        public void Show(int world)
        {
            int worldCount = GameManager.Instance.IsLevelUnlocked(16) ? 5 : 4;
            // The clamp turns the -1 passed from other pages into world 0, and turns world 4 into
            // 3 while SP1 is locked.
            world = Mathf.Clamp(world, 0, worldCount - 1);
            CurrentWorld = world;
            heading.text = WorldLabel(world);
            string[] worldNames = { "BLUE HOUR", "GREEN CIRCUIT", "EMBER WORKS", "THE EDGE", "SPECIAL WORLD 1" };
            // Secrets are looked up only for worlds 0–3, so world 4 never shows the tag.
            subtitle.text = worldNames[world] + (world < 4 && Session.Store.Data.progression.secrets[world] ? "  /  SECRET FOUND" : "");
            for (int slot = 0; slot < levels.Length; slot++)
            {
                // Each world owns four consecutive campaign indices. World 2, slot 1 gives index
                // 9.
                int index = world * 4 + slot;
                string scene = GameSession.SceneNames[index];
                var record = Session.Saves.GetRecord(scene);
                bool unlocked = GameManager.Instance.IsLevelUnlocked(index);
                bool loadable = Application.CanStreamedLevelBeLoaded(scene);
                // The checks run in priority order: locked, then a scene that cannot be loaded,
                // then cleared, otherwise open.
                string state = !unlocked ? "LOCKED" : !loadable ? "IN DEVELOPMENT" : Session.Store.Data.progression.completed[index] ? "CLEAR" : "OPEN";
                // A best time of zero or less means no time is recorded, so the placeholder is
                // shown.
                string time = record.BestTime > 0 ? SaveStore.TimeText(record.BestTime) : "--:--.---";
                // index is declared inside the loop, so each closure captures its own slot. Main
                // worlds get labels like "3-2", and world 4 shows the scene name.
                Bind(levels[slot], () => Menu.LevelOptions(index), world == 4 ? scene : $"{world + 1}-{slot + 1}");
                stateLabels[slot].text = state; timeLabels[slot].text = time; deathLabels[slot].text = record.deaths.ToString(); previousLabels[slot].text = record.previousBestTime > 0 ? "! PREV " + SaveStore.TimeText(record.previousBestTime) : "";
                // Only unlocked, loadable levels are clickable. The tint and label colours below
                // follow this flag.
                levels[slot].interactable = unlocked && loadable;
                levels[slot].targetGraphic.color = levels[slot].interactable ? Color.white : lockedTint;
                Color labelColor = levels[slot].interactable ? availableLabel : lockedLabel;
                levels[slot].GetComponentInChildren<TextMeshProUGUI>().color = labelColor;
                stateLabels[slot].color = timeLabels[slot].color = deathLabels[slot].color = labelColor;
            }
            bool anyPreviousBest = false;
            // A second pass over the same records decides whether to append the note explaining
            // the "! PREV" marks.
            for (int slot = 0; slot < levels.Length; slot++) anyPreviousBest |= Session.Saves.GetRecord(GameSession.SceneNames[world * 4 + slot]).previousBestTime > 0;
            if (anyPreviousBest) subtitle.text += "\n! PREV: BEFORE THIS LEVEL WAS UPDATED";
            // World 3 is the last main world. While SP1 is locked, the next button shows "?" and
            // is disabled.
            bool specialWorldLocked = world == 3 && worldCount == 4;
            // From world 1 with 4 worlds the label is "WORLD 3  >". From world 4 with 5 worlds it
            // wraps to (4 + 1) % 5 = 0, giving "WORLD 1  >".
            string nextWorldLabel = world == 3 ? specialWorldLocked ? "?" : "SPECIAL WORLD  >" : WorldLabel((world + 1) % worldCount) + "  >";
            // The closure checks the lock too, so a click cannot advance even if the button
            // reacts.
            Bind(nextWorld, () => { if (!specialWorldLocked) Show((world + 1) % worldCount); }, nextWorldLabel);
            nextWorld.interactable = !specialWorldLocked;
            nextWorld.targetGraphic.color = specialWorldLocked ? new Color(0.32f, 0.32f, 0.32f) : Color.white;
            nextWorld.GetComponentInChildren<TextMeshProUGUI>(true).color = specialWorldLocked ? new Color(0.62f, 0.62f, 0.62f) : availableLabel;
            // BackFromLevels is both the back button's action and the page's Back.
            Bind(back, Menu.BackFromLevels); Open(Menu.BackFromLevels); Focus();
            // Navigation is a struct, so it is copied, edited and assigned back. This patch runs
            // after Focus so the horizontal links survive. Back links right only when nextWorld
            // can be used.
            var backNav = back.navigation; backNav.selectOnRight = nextWorld.interactable ? nextWorld : null; back.navigation = backNav;
            var nextNav = nextWorld.navigation; nextNav.selectOnLeft = back; nextWorld.navigation = nextNav;
        }
    }

    public sealed class SettingsScreen : MenuScreen
    {
        public Button audio, video, input, ghosts, credits, back;

        public void Show(Action returnTo)
        {
            Bind(audio, () => Menu.View.audio.Show(returnTo));
            Bind(video, () => Menu.View.video.Show(returnTo));
            Bind(input, () => Menu.View.bindings.Show(returnTo, 0, false, null, false)); Bind(ghosts, () => Menu.View.ghostData.Show(returnTo, false));
            // Credits returns to this settings page, still carrying returnTo, rather than jumping
            // straight to returnTo.
            Bind(credits, () => Menu.View.credits.Show(() => Show(returnTo)));
            Bind(back, returnTo); Open(returnTo); Focus();
            // The buttons form two columns (audio, input, back) and (video, ghosts, credits). Up
            // and down wrap within a column, and left and right swap columns.
            Link(audio, back, input, null, video);
            Link(video, credits, ghosts, audio, null);
            Link(input, audio, back, null, ghosts);
            Link(ghosts, video, credits, input, null);
            Link(back, input, audio, null, credits);
            Link(credits, ghosts, video, back, null);
        }

        static void Link(Button button, Selectable up, Selectable down, Selectable left, Selectable right)
        {
            button.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = up, selectOnDown = down, selectOnLeft = left, selectOnRight = right };
        }
    }

    public static class MenuRules
    {
        /// <summary>Reports the action whose current binding already uses the given control path.</summary>
        public static string BindingConflict(InputActionMap map, InputAction target, int index, string path)
        {
            // Every binding of every action in the map is checked against the candidate path.
            foreach (InputAction action in map.actions)
                for (int i = 0; i < action.bindings.Count; i++)
                {
                    var binding = action.bindings[i];
                    // Composite parents are skipped, because their parts are checked one by one.
                    // The slot being rebound is skipped so it never conflicts with itself.
                    if (binding.isComposite || (action == target && i == index)) continue;
                    string existing = ControlKey(binding.effectivePath);
                    string candidate = ControlKey(path);
                    // Equal paths conflict, and so do parent and child controls:
                    // "<gamepad>/leftstick" clashes with "<gamepad>/leftstick/up". The required
                    // "/" keeps "<gamepad>/leftstickpress" from matching "<gamepad>/leftstick".
                    if (existing == candidate || existing.StartsWith(candidate + "/") || candidate.StartsWith(existing + "/"))
                        return action.name + (binding.isPartOfComposite ? " " + binding.name : "");
                }
            // Null means the path is free in this map.
            return null;
        }

        static string ControlKey(string path)
        {
            // Empty paths map to one fixed key, so two unassigned bindings compare equal.
            if (string.IsNullOrEmpty(path)) return "<unassigned>";
            int end = path.IndexOf('>');
            // Any layout derived from Gamepad is rewritten to <Gamepad>. A device-specific path
            // then collides with the generic gamepad path for the same control. end > 1 requires a
            // non-empty layout name.
            if (path.StartsWith("<") && end > 1 && InputSystem.IsFirstLayoutBasedOnSecond(path.Substring(1, end - 1), "Gamepad")) path = "<Gamepad>" + path[(end + 1)..];
            return path.ToLowerInvariant();
        }

        /// <summary>
        /// The offered sizes are whole multiples of 480×270: 960×540, 1440×810, 1920×1080,
        /// 2880×1620 and 3840×2160.
        /// </summary>
        public static List<Vector2Int> Resolutions(Resolution[] supported, Vector2Int current, Vector2Int saved)
        {
            var options = new List<Vector2Int>();
            foreach (int scale in new[] { 2, 3, 4, 6, 8 })
            {
                var candidate = new Vector2Int(480 * scale, 270 * scale);
                bool fits = candidate.x <= current.x && candidate.y <= current.y;
                // A size is kept if it fits the current size or any one supported mode in both
                // width and height.
                foreach (var option in supported) fits |= candidate.x <= option.width && candidate.y <= option.height;
                if (fits) options.Add(candidate);
            }
            // If nothing fits, the base 480×270 is returned, so the list is never empty.
            if (options.Count == 0) options.Add(new Vector2Int(480, 270));
            return options;
        }

        /// <summary>Public run-complete wording. Secret and completion text deliberately takes precedence over a mere level win.</summary>
        public static string FinishTitle(int index, bool secret, bool newRecord, bool[] completed)
        {
            if (secret) return "SECRET FOUND";
            // A negative index never yields a game, world or main message. The full-game check
            // also needs the array to cover every scene.
            if (index >= 0 && completed.Length == GameSession.SceneNames.Length && Array.TrueForAll(completed, x => x)) return "GAME COMPLETE";
            bool worldClear = index >= 0 && index % 4 == 3;
            // Only the last slot of a world (index % 4 == 3) can clear it. For index 7, the loop
            // checks 4 through 7.
            for (int i = index - 3; worldClear && i <= index; i++) worldClear &= completed[i];
            if (worldClear)
            {
                bool mainComplete = index == 15;
                // Only index 15 can clear the main worlds, and that needs all of 0–15 complete.
                for (int i = 0; mainComplete && i < 16; i++)
                    mainComplete &= completed[i];
                if (mainComplete) return "MAIN WORLDS CLEAR";
                // Index 11 gives 11 / 4 + 1 = 3, "WORLD 3 CLEAR". Index 19 is the SP1 world.
                return index == 19 ? "SP1 CLEAR" : $"WORLD {index / 4 + 1} CLEAR";
            }
            return newRecord ? "PERSONAL BEST" : "LEVEL CLEAR";
        }
    }

    public sealed class PauseScreen : MenuScreen
    {
        public Button resume, restart, settings, levels, mainMenu, controls;

        public void Show()
        {
            Bind(resume, Session.Resume); Bind(restart, Session.Retry, "RETRY");
            // Passing Show as the return action brings the player back to this page, rebound.
            Bind(controls, () => Menu.View.bindings.Show(Show, 0, false, null, true), "CONTROLS"); Bind(settings, () => Menu.Settings(Show));
            Bind(levels, () => Menu.LevelSelect(-1)); Bind(mainMenu, Session.ToMenu);
            subtitle.text = Menu.ControllerMissing ? "Controller disconnected. Reconnect or use the keyboard." : "Your timer, hazards and ghosts are frozen.";
            // The page's back action resumes play.
            Open(Session.Resume); Focus();
        }

        /// <summary>
        /// Updates only the subtitle, without rebinding anything.
        /// </summary>
        public void ConnectionChanged(bool connected) => subtitle.text = connected ? "Controller connected. Choose Resume when ready." : "Controller disconnected. Reconnect or use the keyboard.";
    }

    public sealed class ResultScreen : MenuScreen
    {
        /// <summary>
        /// Always opens on the first available control, which is next when it is shown.
        /// </summary>
        public override bool RememberSelection => false;
        public Button next, retry, levels, mainMenu;
        public TextMeshProUGUI finishTime, bestTime, recordStatus, previousBest;
        public GameObject records;
        public RecordCelebration celebration;
        /// <summary>
        /// -1 never matches an attempt number, so the first new record celebrates. The check stops
        /// a repeat celebration when Show runs again for the same attempt.
        /// </summary>
        int celebratedAttempt = -1;

        public void Show(bool secret)
        {
            var session = Session;
            string title = MenuRules.FinishTitle(session.Level.campaignIndex, secret, session.NewRecord, session.Store.Data.progression.completed);
            bool specialWorldReady = GameManager.Instance.IsLevelUnlocked(16);
            // Runs that do not record times replace the computed title.
            heading.text = session.Level.recordRuns ? title : "PRACTICE COMPLETE";
            string detail = secret ? (specialWorldReady ? "All four paths found. SP1 is open." : "Another path. Perhaps there are others.") : "";
            if (!secret)
            {
                if (title == "GAME COMPLETE") detail += "\nAll 20 levels cleared. Race your ghosts and improve your times.";
                else if (title == "MAIN WORLDS CLEAR") detail += specialWorldReady ? "\nSP1 awaits." : "\nFour worlds cleared. There are still hidden paths to find.";
                else if (title.StartsWith("WORLD ")) detail += "\n" + (session.Level.campaignIndex < 15 ? "The next world is ready." : "The Edge is conquered.");
            }
            var record = session.Saves.GetRecord(session.Level.levelId);
            // The records panel is hidden for secret finishes and practice runs.
            records.SetActive(!secret && session.Level.recordRuns);
            finishTime.text = SaveStore.TimeText(session.Clock);
            bestTime.text = SaveStore.TimeText(session.Store.For(session.Level.levelId).BestTime);
            recordStatus.text = session.NewRecord ? "NEW PERSONAL BEST!" : "LEVEL COMPLETE";
            recordStatus.color = session.NewRecord ? new Color(0.5f, 0.32f, 0.02f) : new Color(0.16f, 0.28f, 0.33f);
            previousBest.text = secret || record.previousBestTime <= 0 ? "" : "! PREVIOUS BEST " + SaveStore.TimeText(record.previousBestTime) + "\nLEVEL UPDATED";
            // Trim strips the leading newline added to detail above.
            subtitle.text = session.Level.recordRuns ? detail.Trim() : "Practice only: times and replays are not saved.";
            // A secret finish uses a taller, wider subtitle box and a larger font, since the
            // records panel is hidden.
            subtitle.rectTransform.anchoredPosition = new Vector2(18, secret ? -61 : -213);
            subtitle.rectTransform.sizeDelta = new Vector2(secret ? 202 : 372, secret ? 128 : 18); subtitle.fontSize = secret ? 10 : 7;
            int nextIndex = session.Level.campaignIndex + 1;
            // With a campaignIndex of -1, nextIndex is 0, and nextIndex > 0 then rules out a next
            // button. From index 7, nextIndex is 8, which must be unlocked and loadable.
            bool hasNext = secret ? specialWorldReady : nextIndex > 0 && nextIndex < GameSession.SceneNames.Length && GameManager.Instance.IsLevelUnlocked(nextIndex) && Application.CanStreamedLevelBeLoaded(GameSession.SceneNames[nextIndex]);
            next.gameObject.SetActive(hasNext);
            if (secret) Bind(next, () => Menu.LevelSelect(4), "SP1");
            else Bind(next, () => Menu.LevelOptions(nextIndex), nextIndex == 16 ? "SP1" : nextIndex % 4 == 0 ? "NEXT WORLD" : "NEXT LEVEL");
            Bind(retry, session.Retry); Bind(levels, () => Menu.LevelSelect(-1)); Bind(mainMenu, session.ToMenu);
            // Without a next button, retry takes next's colours and a larger font, making it the
            // main action.
            retry.colors = hasNext ? mainMenu.colors : next.colors;
            retry.GetComponentInChildren<TextMeshProUGUI>(true).fontSize = hasNext ? 9 : 14;
            // With next shown, the column is retry at 47, levels at 84 and main menu at 121.
            // Without it, everything shifts up to 0, 47 and 84, and retry grows to 39 high.
            Place(retry, hasNext ? 47 : 0, hasNext ? 29 : 39);
            Place(levels, hasNext ? 84 : 47, 29); Place(mainMenu, hasNext ? 121 : 84, 29);
            Open(); Focus();
            // The burst plays at most once per attempt number.
            if (!secret && session.NewRecord && celebratedAttempt != GameManager.Instance.AttemptNumber) { celebratedAttempt = GameManager.Instance.AttemptNumber; celebration.Play(); }
        }

        static void Place(Button button, float top, float height)
        {
            var rect = (RectTransform)button.transform;
            // top is measured downward from the anchor. The width is fixed at 154.
            rect.anchoredPosition = new Vector2(0, -top);
            rect.sizeDelta = new Vector2(154, height);
        }
    }

    /// <summary>Brief pixel confetti and gold card pulse for a new personal best.</summary>
    public sealed class RecordCelebration : MonoBehaviour
    {
        public Image card;
        [SerializeField] float duration = 0.75f;
        public RectTransform recordLabel;
        public Image[] pixels;
        Color restingColor;
        bool playing;
        float elapsed;

        /// <summary>
        /// The starting colour is captured once, so Stop can restore it.
        /// </summary>
        void Awake() => restingColor = card.color;

        public void Play()
        {
            elapsed = 0; playing = true;
            foreach (var pixel in pixels) pixel.gameObject.SetActive(true);
        }

        void Update()
        {
            if (!playing) return;
            // Unscaled time keeps the animation running while game time is frozen.
            elapsed += Time.unscaledDeltaTime;
            float progress = Mathf.Clamp01(elapsed / duration);
            // The pulse rises from 0 to 1 and back over the duration. At the midpoint the card is
            // 65% gold and the label is scaled by 1.04.
            float pulse = Mathf.Sin(progress * Mathf.PI);
            card.color = Color.Lerp(restingColor, new Color(1, 0.87f, 0.47f), pulse * 0.65f);
            recordLabel.localScale = Vector3.one * (1 + pulse * 0.04f);
            for (int i = 0; i < pixels.Length; i++)
            {
                // The pixels fan from 25° to 155°. With three pixels, the angles are 25°, 90° and
                // 155°. Max(1, …) avoids dividing by zero when there is a single pixel.
                float angle = (25 + i * 130f / Mathf.Max(1, pixels.Length - 1)) * Mathf.Deg2Rad;
                Vector2 burst = new Vector2(Mathf.Cos(angle) * 65, Mathf.Sin(angle) * 58);
                // Each pixel starts at the label's centre offset and moves out linearly along its
                // angle. It also falls quadratically, dropping 30 units by the end.
                pixels[i].rectTransform.anchoredPosition = recordLabel.anchoredPosition + new Vector2(recordLabel.rect.width * 0.5f, -recordLabel.rect.height * 0.5f) + burst * progress + Vector2.down * (30 * progress * progress);
                // Alpha fades from 1 to 0 over the burst.
                pixels[i].color = new Color(1, 0.72f, 0.16f, 1 - progress);
            }
            if (progress >= 1) Stop();
        }

        void Stop()
        {
            playing = false;
            if (card) card.color = restingColor;
            if (recordLabel) recordLabel.localScale = Vector3.one;
            // The null checks let Stop run from OnDisable even when references are missing.
            if (pixels != null) foreach (var pixel in pixels) if (pixel) pixel.gameObject.SetActive(false);
        }
        /// <summary>
        /// Disabling mid-burst resets the card, the label and the pixels.
        /// </summary>
        void OnDisable() => Stop();
    }

    public sealed class MenuControlFocus : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public Image highlight;
        public void OnSelect(BaseEventData data) => SetFocused(true);
        public void OnDeselect(BaseEventData data) => SetFocused(false);
        void OnDisable() => SetFocused(false);
        void SetFocused(bool focused)
        {
            // The highlight is translucent gold while selected and cleared otherwise. Clearing it
            // on disable stops a hidden control from keeping its highlight.
            if (highlight) highlight.color = focused ? new Color(1, 0.83f, 0.35f, 0.24f) : Color.clear;
        }
    }

    /// <summary>Selects the nested control when its row is clicked.</summary>
    public sealed class MenuControlRow : MonoBehaviour, IPointerDownHandler
    {
        public Selectable control;

        public void OnPointerDown(PointerEventData data)
        {
            // Only a left click on an interactable control moves selection, and the pointer event
            // data is passed along.
            if (data.button == PointerEventData.InputButton.Left && control && control.IsInteractable())
                EventSystem.current?.SetSelectedGameObject(control.gameObject, data);
        }
    }

    /// <summary>Animates the title runner over scrolling pixel tiles with trailing dust.</summary>
    public sealed class TitleRunnerAnimation : MonoBehaviour
    {
        public Sprite[] runningFrames;
        public Image runner;
        public RectTransform[] tiles;
        public Image[] dust;
        public float scrollSpeed = 36;
        public float framesPerSecond = 10;
        float elapsed;

        void Update()
        {
            // The animation does nothing until a runner and at least one frame are assigned.
            if (!runner || runningFrames == null || runningFrames.Length == 0) return;
            elapsed += Time.unscaledDeltaTime;
            // Tiles start half the rect width, rounded up, plus 16 units left of centre.
            float left = -Mathf.Ceil(((RectTransform)transform).rect.width * 0.5f) - 16;
            // Tiles are 32 wide, and the offset cycles from 0 to 32 before snapping back, which
            // makes the scroll loop seamlessly. At speed 36, after one second the offset is 4.
            float offset = Mathf.Repeat(elapsed * scrollSpeed, 32);
            for (int i = 0; i < tiles.Length; i++) tiles[i].anchoredPosition = new Vector2(Mathf.Round(left + i * 32 - offset), -17);
            // At 10 frames per second, 0.35 s gives frame 3. The runner bobs up by 1 on odd
            // frames.
            int frame = (int)(elapsed * framesPerSecond);
            runner.sprite = runningFrames[frame % runningFrames.Length];
            runner.rectTransform.anchoredPosition = new Vector2(0, 13 + frame % 2);
            for (int i = 0; i < dust.Length; i++)
            {
                // Each puff is offset by 0.21 of a cycle and cycles twice per second. Over a cycle
                // it drifts 32 left and 6 up while its alpha fades from 0.5 to 0.
                float age = Mathf.Repeat(elapsed * 2 + i * 0.21f, 1);
                dust[i].rectTransform.anchoredPosition = new Vector2(Mathf.Round(-14 - age * 32), Mathf.Round(-1 + age * 6));
                Color color = dust[i].color; color.a = (1 - age) * 0.5f; dust[i].color = color;
            }
        }
    }
}
