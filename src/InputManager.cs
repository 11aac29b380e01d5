/*
 * Wires a GameInput built from an input action asset into the game manager and session. Pause and
 * restart actions call the session, and a controller disconnect during play pauses it. Game-state
 * changes switch the gameplay action map. Gameplay controls are armed rather than enabled
 * directly: Update enables them only after two frames have passed and Submit is no longer held. On
 * entering Dead, the UI input module stays off until every UI button is released and every
 * two-axis control rests near centre for 0.1 seconds of unscaled time. Subscribe attaches the
 * handlers once; OnDisable detaches them.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.UI;

namespace EldaVel
{
    /// <summary>
    /// Connects the game's input actions to pause, restart and menu gating,
    /// and enables gameplay controls only once a play state has settled.
    /// </summary>
    public sealed class InputManager : MonoBehaviour
    {
        /// <summary>True while death guards PLAY AGAIN; gameplay ignores device input until cleared.</summary>
        public bool MenuInputBlocked { get; private set; }
        // Stick deflection below this is treated as neutral.
        const float MenuHeldStickSq = 0.16f;

        /// <summary>
        /// Reports whether any control bound to a UI action other than Point is still engaged. Only
        /// ButtonControl and Vector2Control bindings are examined; other control types never count
        /// as held.
        /// </summary>
        bool MenuControlsHeld()
        {
            foreach (InputAction a in Input.UI.actions)
            {
                if (a.name == "Point") continue; // persistent pointer; pause cursor not sampled on death
                foreach (InputControl c in a.controls)
                {
                    if (c is ButtonControl b && b.isPressed) return true;
                    // Comparing squared lengths, 0.16 means a deflection of 0.4. A diagonal at
                    // (0.3, 0.3) gives 0.18 and still counts as held.
                    if (c is Vector2Control v && v.ReadValue().sqrMagnitude > MenuHeldStickSq) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unscaled time at which the controls were first seen neutral. A value of -1 means no
        /// neutral run is in progress, so the 0.1 second wait starts over.
        /// </summary>
        float menuNeutralSince = -1f;

        /// <summary>Gate until every menu control is physically neutral, then one quiet beat.</summary>
        public void BlockMenuUntilRelease()
        {
            MenuInputBlocked = true;
            // Resetting the timestamp makes the release wait start fresh, even if the controls
            // were already idle before this call.
            menuNeutralSince = -1f;
            if (session.Menu && session.Menu.View)
            {
                InputSystemUIInputModule module = session.Menu.View.inputModule;
                if (module.enabled)
                {
                    InputAction navigate = Input.UI.FindAction("Navigate", throwIfNotFound: false);
                    bool wasEnabled = navigate.enabled;
                    // Navigate is turned off around disabling the module and turned back on only
                    // if it was on before, so the action keeps the enabled state it had.
                    navigate.Disable();
                    module.enabled = false; // held hat cannot synthesize navigation after death
                    if (wasEnabled) navigate.Enable(); // dialog PLAY AGAIN still wakes UI
                }
            }
        }

        /// <summary>
        /// Runs from Update on every frame while blocked. A missing menu, a missing current screen
        /// or any held control resets the neutral timer.
        /// </summary>
        void UpdateDeathMenuGate()
        {
            if (!MenuInputBlocked) return;
            GameUI ui = session.Menu ? session.Menu.View : null;
            // Forcing the module off on each frame keeps it off even if it was switched back on
            // after the block began.
            if (ui) ui.inputModule.enabled = false; // after OnEnable(restore): leave no held-to-selection window
            if (!ui || !session.Menu.CurrentScreen || MenuControlsHeld())
            {
                menuNeutralSince = -1f;
                return;
            }
            if (menuNeutralSince < 0f) menuNeutralSince = Time.unscaledTime;
            // Example: controls go neutral at t=5.00. The gate stays shut at 5.05 and opens on the
            // first frame at or after 5.10.
            if (Time.unscaledTime - menuNeutralSince < 0.1f) return;
            MenuInputBlocked = false;
            ui.inputModule.enabled = true;
        }

        public InputActionAsset inputAsset;
        [SerializeField] GameManager gameManager;
        [SerializeField] GameSession session;
        public GameInput Input { get; private set; }
        GameState previousState;
        /// <summary>
        /// Frames still to skip after arming before gameplay may enable. ArmGameplay sets it to 2
        /// and Update counts it down.
        /// </summary>
        int framesToWait;
        bool waitingForSubmitRelease;
        /// <summary>
        /// Both Configure and OnEnable call Subscribe, so this flag stops handlers from being
        /// attached twice and lets OnDisable skip cleanup when nothing was attached.
        /// </summary>
        bool subscribed;

        public void Configure(GameManager manager, GameSession owner, InputActionAsset fallbackAsset)
        {
            gameManager = manager;
            session = owner;
            if (!inputAsset) inputAsset = fallbackAsset;
            // The GameInput is created only once. Later Configure calls reuse it, so a different
            // asset passed afterwards has no effect on it.
            Input ??= new GameInput(inputAsset);
            gameManager.ConnectInput(Input);
            Subscribe();
        }

        void OnEnable() { Subscribe(); }

        void Subscribe()
        {
            // When OnEnable runs before Configure, this returns early and Configure performs the
            // subscription later.
            if (subscribed || Input == null || !gameManager || !isActiveAndEnabled) return;
            Input.ControllerConnectionChanged += HandleControllerConnection;
            Input.Pause.performed += HandlePause;
            Input.Restart.performed += HandleRestart;
            gameManager.StateChanged += HandleState;
            gameManager.AttemptRestarted += ArmGameplay;
            subscribed = true;
            Input.UI.Enable();
            // Seeding previousState lets HandleState tell whether the next play state is the first
            // of an attempt. If play is already possible, the controls are armed, not enabled.
            previousState = gameManager.State;
            if (CanPlay(previousState)) ArmGameplay();
            else DisableGameplay();
        }

        static bool CanPlay(GameState state) => state is GameState.Ready or GameState.Running;
        /// <summary>
        /// Leaving Dead lifts the menu block at once instead of waiting for the release gate.
        /// Gameplay is re-armed only on a move from a non-play state: Ready to Running keeps the
        /// controls already enabled, while Paused to Running arms again with the frame and Submit
        /// wait.
        /// </summary>
        void HandleState(GameState state)
        {
            // Dead is the only place the modal dialog appears; guard its restart prompt.
            if (state == GameState.Dead) BlockMenuUntilRelease();
            else if (MenuInputBlocked)
            {
                MenuInputBlocked = false;
                if (session.Menu && session.Menu.View)
                    session.Menu.View.inputModule.enabled = true;
            }
            // Only the first play state of an attempt grants controls.
            if (!CanPlay(state)) DisableGameplay();
            else if (!CanPlay(previousState)) ArmGameplay();
            previousState = state;
        }
        void DisableGameplay() { Input.Gameplay.Disable(); Input.Clear(); }

        void ArmGameplay()
        {
            // Disabling first makes Update's enabled check fail, which is what lets the countdown
            // run. An attempt restart therefore drops controls even mid-run.
            DisableGameplay();
            framesToWait = 2;
            waitingForSubmitRelease = true;
        }

        void Update()
        {
            UpdateDeathMenuGate();
            if (Input == null || !CanPlay(gameManager.State) || Input.Gameplay.enabled) return;
            // Wait a couple of frames and for Submit to be released before enabling gameplay.
            if (framesToWait-- > 0) return;
            // After the countdown, waiting continues while Submit is held. Example: the first two
            // Updates after arming return in the countdown, and the third enables gameplay if
            // Submit is up. Once Submit is seen released, the flag clears.
            if (waitingForSubmitRelease)
            {
                InputAction submit = Input.UI.FindAction("Submit", throwIfNotFound: false);
                if (submit != null && submit.IsPressed()) return;
                waitingForSubmitRelease = false;
            }
            Input.Clear();
            Input.Gameplay.Enable();
        }
        void HandlePause(InputAction.CallbackContext context)
        {
            session.Pause();
        }
        void HandleRestart(InputAction.CallbackContext context) => session.Retry();
        void HandleControllerConnection(bool connected)
        {
            // A disconnect during Ready or Running pauses the session. The menu hears about both
            // disconnects and reconnects whenever the manager reports Paused at this point.
            if (!connected && CanPlay(gameManager.State)) session.Pause();
            if (gameManager.State == GameState.Paused) session.Menu.ControllerConnection(connected);
        }

        void OnDisable()
        {
            // A subscribed instance always has a non-null Input, so the detach calls below rely on
            // this check.
            if (!subscribed) return;
            Input.ControllerConnectionChanged -= HandleControllerConnection;
            Input.Pause.performed -= HandlePause;
            Input.Restart.performed -= HandleRestart;
            if (gameManager)
            {
                gameManager.StateChanged -= HandleState;
                gameManager.AttemptRestarted -= ArmGameplay;
            }
            subscribed = false;
            DisableGameplay();
            Input.UI.Disable();
        }
        /// <summary>
        /// Input survives disable and enable cycles and is disposed only along with the component.
        /// </summary>
        void OnDestroy() => Input?.Dispose();
    }
}
