/*
 * Builds and drives the game's overlay canvas. Initialize must run first: it stores the router and
 * session, prepares every menu screen beneath this object, points the UI input module at the
 * session's actions and attaches the canvas to the main camera. Until then Update does nothing.
 * After that, each frame it rescales the canvas, refreshes the HUD text and decides whether and
 * where the status line shows a downloaded-ghost notice.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace EldaVel
{
    public sealed class GameUI : MonoBehaviour
    {
        [Header("Screens (nested prefab instances)")]
        public MainMenuScreen main;
        public PauseScreen pause;
        public DeathScreen death;
        public ResultScreen result;
        public LevelSelectScreen levels;
        public LevelMenuScreen levelOptions;
        public LeaderboardScreen leaderboardBrowser;
        public SettingsScreen settings;
        public AudioScreen audio;
        public VideoScreen video;
        public CRTScreen crt;
        public BindingsScreen bindings;
        public GhostDataScreen ghostData;
        public InformationScreen credits;
        public InformationScreen leaderboards;
        public ConfirmationScreen deleteData, resetBindings, downloadGhost;
        public KeepDisplayScreen keepDisplay;
        [Header("HUD and input prompts")]
        public GameObject hud;
        public TextMeshProUGUI timer, levelLabel, status;
        public RectTransform prompts;
        public TextMeshProUGUI[] promptTexts;
        public Image[] promptImages;
        public InputPromptIcons promptIcons;
        public CanvasScaler scaler;
        public InputSystemUIInputModule inputModule;
        /// <summary>
        /// Seconds the current ghost notice has been on screen; it is reset whenever a different
        /// notice record appears.
        /// </summary>
        float ghostNoticeTime;
        Record shownGhostNotice;
        /// <summary>
        /// Every reference made by Reference is kept here so OnDestroy can destroy them.
        /// </summary>
        readonly List<InputActionReference> inputReferences = new List<InputActionReference>();
        GameMenu menu;
        GameSession session;

        public void Initialize(GameMenu router)
        {
            menu = router; session = GameSession.Instance;
            // Passing true includes inactive children, so screens that are already switched off
            // still get the router; each is then hidden.
            foreach (MenuScreen screen in GetComponentsInChildren<MenuScreen>(true))
            {
                screen.Initialize(router);
                screen.gameObject.SetActive(false);
            }
            // Menu-only levels show no HUD and no status line.
            hud.SetActive(!session.Level.menuOnly);
            status.gameObject.SetActive(!session.Level.menuOnly);
            inputModule.actionsAsset = session.Input.Asset;
            // Held navigation waits 0.4 s before it repeats, then repeats every 0.18 s.
            inputModule.moveRepeatDelay = 0.4f;
            inputModule.moveRepeatRate = 0.18f;
            inputModule.move = Reference("Navigate");
            inputModule.submit = Reference("Submit");
            inputModule.cancel = Reference("Cancel");
            inputModule.point = Reference("Point");
            inputModule.leftClick = Reference("Click");
            Canvas canvas = GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = Camera.main;
            canvas.planeDistance = 1f;
            canvas.sortingOrder = 29900;
            UpdateScale();
        }

        InputActionReference Reference(string action)
        {
            // Wraps the named action from the session's UI map in a runtime reference, which is
            // the form the input module takes; it is tracked for later destruction.
            InputActionReference reference = InputActionReference.Create(session.Input.UI.FindAction(action));
            inputReferences.Add(reference); return reference;
        }

        void UpdateScale()
        {
            // Picks the largest whole-number scale at which a 480×270 layout fits, never below 1.
            // At 1920×1080 both ratios are 4, so the scale is 4. At 1366×768 the smaller ratio is
            // about 2.84, which floors to 2. A 400×300 window gives 0, which is raised to 1.
            scaler.scaleFactor = Mathf.Max(1f, Mathf.Floor(Mathf.Min(Screen.width / 480f, Screen.height / 270f)));
        }

        void Update()
        {
            if (session == null) return;
            // Runs every frame, so a window resize takes effect without any event.
            UpdateScale();
            if (!session.Level.menuOnly)
            {
                timer.text = GameMenu.TimerText(session.Clock); levelLabel.text = session.Level.displayName.ToUpperInvariant();
                status.text = !string.IsNullOrEmpty(session.SaveWarning) ? "SAVE FAILED - CHECK STORAGE" : "";
            }
            bool menuOpen = menu.CurrentScreen != null;
            bool active = !session.Level.menuOnly && session.State == GameSession.AttemptState.Ready;
            prompts.gameObject.SetActive(false);
            RectTransform statusRect = status.rectTransform;
            // The status line is re-anchored to the bottom strip every frame, so the top placement
            // below lasts only while a notice shows with a menu open.
            statusRect.anchorMin = new Vector2(0.10f, 0.025f); statusRect.anchorMax = new Vector2(0.90f, 0.08f);
            Record notice = session.Saves.PendingGhostNotice;
            // A notice appears only when no save warning holds the line and either a menu is open
            // or play is in the Ready state.
            bool showNotice = notice != null && string.IsNullOrEmpty(session.SaveWarning) && (menuOpen || active);
            status.gameObject.SetActive(!session.Level.menuOnly || showNotice);
            if (showNotice)
            {
                if (shownGhostNotice != notice) { shownGhostNotice = notice; ghostNoticeTime = 0f; }
                status.text = notice.levelId + ": " + notice.downloadedRemovalNotice;
                if (menuOpen) { statusRect.anchorMin = new Vector2(0.05f, 0.94f); statusRect.anchorMax = new Vector2(0.95f, 1f); }
                ghostNoticeTime += Time.unscaledDeltaTime;
                // After eight seconds of unscaled time, the notice is acknowledged through the
                // save system. Unscaled time keeps counting whatever the time scale is.
                if (ghostNoticeTime >= 8f) { session.Saves.AcknowledgeGhostNotice(notice); ghostNoticeTime = 0f; }
            }
        }

        void SetPrompt(int slot, InputAction action, string verb)
        {
            // A null action gives no binding and an empty path, and it adds no key label, so only
            // the verb is shown.
            int binding = action != null ? session.Input.BindingIndex(action) : -1;
            string path = binding < 0 ? "" : action.bindings[binding].effectivePath ?? "";
            // On a gamepad the icon comes from the binding path. On keyboard only Escape gets the
            // back badge; other keys show text alone.
            Sprite badge = GameInput.UsingGamepad
                ? promptIcons.For(path, GameInput.XboxPrompts)
                : path == "<Keyboard>/escape" ? promptIcons.keyboardBack : null;
            // The image is enabled only when a sprite was found, through Unity's object-to-bool
            // conversion.
            promptImages[slot].sprite = badge; promptImages[slot].enabled = badge;
            promptTexts[slot].text = (action != null ? session.Input.BindingLabel(action) + " " : "") + verb;
        }

        void OnDestroy()
        {
            // The references are runtime objects made by Reference, so they are destroyed together
            // with this canvas; any that were already destroyed are skipped.
            foreach (InputActionReference reference in inputReferences) if (reference) Object.Destroy(reference);
        }
    }
}
