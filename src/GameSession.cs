/*
 * Runs a level scene. On Awake it fixes the physics step at 60 Hz, finds or adds each manager on
 * this object and wires them together, then initializes every AttemptActor in the scene. Start
 * shows the menu for menu-only levels and otherwise begins the first attempt through Retry. Retry
 * advances the GameManager's attempt and then resets every actor. While the attempt is Running
 * with gameplay input enabled, FixedUpdate steps each actor against the run timer's clock. Die,
 * Finish, Pause and Resume forward to the GameManager's Try methods and play effects, sounds and
 * menus only when those succeed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Unity.Cinemachine;

namespace EldaVel
{
    [DefaultExecutionOrder(0)]
    public sealed class GameSession : MonoBehaviour
    {
        /// <summary>
        /// State converts between this enum and GameState by underlying numeric value, so each
        /// member's position decides what it maps to.
        /// </summary>
        public enum AttemptState { Menu, Ready, Running, Paused, Dead, Completed, Secret, Loading }

        /// <summary>
        /// A level's index in this array is the index used by progression checks and LoadLevel; 16
        /// to 19 form the extra world.
        /// </summary>
        public static string[] SceneNames = { "W1-1", "W1-2", "W1-3", "W1-4", "W2-1", "W2-2", "W2-3", "W2-4", "W3-1", "W3-2", "W3-3", "W3-4", "W4-1", "W4-2", "W4-3", "W4-4", "SP1-1", "SP1-2", "SP1-3", "SP1-4" };

        public static GameSession Instance { get; private set; }
        public InputActionAsset inputAsset;
        public PlayerMotor Player;
        public LevelDefinition Level;
        public GameMenu Menu;
        public GameJuice Juice;
        public CinemachineCamera virtualCamera;
        // Sole input-action authority.
        InputManager inputManager;
        CameraController cameraController;
        GameManager gameManager;
        RunTimerManager runTimer;
        GhostManager ghostManager;
        AttemptActor[] actors;
        public AudioManager Audio => Juice.audioManager;
        public EffectsManager Effects => Juice.effectsManager;
        public SaveManager Saves { get; private set; }
        public SettingsManager Settings { get; private set; }
        public SaveStore Store => Saves.Store;
        // Non-null when the save store reported an error.
        public string SaveWarning => Store?.Error;
        public GameInput Input => inputManager.Input;
        public AttemptState State
        {
            // A plain numeric cast; the setter routes through ChangeState, so listeners are
            // notified as usual.
            get => (AttemptState)gameManager.State;
            private set => gameManager.ChangeState((GameState)value);
        }
        public double Clock => runTimer.ElapsedTime;
        public double PreviousBest => gameManager.PreviousBest;
        public bool NewRecord => gameManager.NewRecord;

        void Awake()
        {
            Instance = this;
            Time.timeScale = 1;
            // Every actor tick uses this step as its dt.
            Time.fixedDeltaTime = 1f / 60f;
            ConnectManagers();
            InitializeLegacyActors();
        }

        /// <summary>
        /// The order matters: Saves is initialized before Juice and Settings receive it, and
        /// inputManager exists before Settings reads Input. runTimer and ghostManager exist before
        /// ConfigureProgression is handed them.
        /// </summary>
        void ConnectManagers()
        {
            gameManager = GetComponent<GameManager>();
            if (!gameManager) gameManager = gameObject.AddComponent<GameManager>();

            Saves = GetComponent<SaveManager>();
            if (!Saves) Saves = gameObject.AddComponent<SaveManager>();
            Saves.Initialize();
            Juice.Configure(gameManager, Saves, Player, Level);

            inputManager = GetComponent<InputManager>();
            if (!inputManager) inputManager = gameObject.AddComponent<InputManager>();
            inputManager.Configure(gameManager, this, inputAsset);

            Settings = GetComponent<SettingsManager>();
            if (!Settings) Settings = gameObject.AddComponent<SettingsManager>();
            Settings.Configure(Saves, Input, Audio);
            Settings.ApplyStartupSettings();

            runTimer = GetComponent<RunTimerManager>();
            if (!runTimer) runTimer = gameObject.AddComponent<RunTimerManager>();
            runTimer.Configure(gameManager);

            ghostManager = GetComponent<GhostManager>();
            if (!ghostManager) ghostManager = gameObject.AddComponent<GhostManager>();
            ghostManager.Configure(gameManager, runTimer, this);
            gameManager.ConfigureProgression(Saves, Level, ghostManager);

            cameraController = GetComponent<CameraController>();
            if (!cameraController) cameraController = gameObject.AddComponent<CameraController>();
            cameraController.Configure(gameManager, Level, virtualCamera);
        }

        void InitializeLegacyActors()
        {
            // Sorting by instance ID gives a stable tick order. Only actors found here are ever
            // initialized, reset or ticked.
            actors = Object.FindObjectsByType<AttemptActor>(FindObjectsSortMode.InstanceID);
            foreach (var actor in actors) actor.Initialize();
        }

        void Start()
        {
            if (Level.menuOnly) State = AttemptState.Menu;
            else Retry();
        }

        public void Retry()
        {
            if (Level.menuOnly) return;
            // RestartAttempt sets Ready and raises the reset events before the AttemptActors are
            // reset here.
            gameManager.RestartAttempt();
            foreach (var actor in actors) actor.ResetActor();
            Menu.Hide();
            // Pushes the teleported transforms to 2D physics now, so the next physics step sees
            // the reset poses.
            Physics2D.SyncTransforms();
        }

        // Simulate on the physics step so death is judged exactly once per step,
        // independent of display framerate or frame spikes.
        void FixedUpdate()
        {
            // Ready, Paused, Dead and finished states freeze all clock-driven actors.
            if (State != AttemptState.Running || !Input.Gameplay.enabled) return;
            float dt = Time.fixedDeltaTime;
            // Animation advances before Tick, and both use the same dt and clock.
            foreach (var actor in actors) { actor.TickAnimation(dt); actor.Tick(dt, Clock); }
        }

        void CheckContacts(Vector2 previousCenter)
        {
            Player.CheckContacts(previousCenter);
        }

        public void ClearGhosts() => ghostManager.ClearPlayback();
        public void Die()
        {
            // The guard makes a repeat death this step produce no second burst or sound.
            if (!gameManager.TryDie()) return;
            Effects.Burst(Player.Position, 28, true);
            Audio.PlayCue(GameSound.Death);
        }
        public void Finish(bool secret)
        {
            if (!gameManager.TryFinish(secret)) return;
            Effects.Burst(Player.Position, 35, false);
            // NewRecord is read after TryFinish has set it, so the personal-best cue reflects this
            // run.
            Audio.PlayCue(secret ? GameSound.Secret : NewRecord ? GameSound.PersonalBest : GameSound.Finish);
            Menu.Finish(secret);
        }

        public void Pause()
        {
            if (!gameManager.TryPause()) return;
            Audio.PlayCue(GameSound.Pause);
            Menu.Pause();
        }

        public void Resume()
        {
            if (!gameManager.TryResume()) return;
            Audio.PlayCue(GameSound.Resume);
            Menu.Hide();
        }

        public void ToMenu()
        {
            // The state is set to Menu before any scene load, so listeners see the change first.
            State = AttemptState.Menu;
            if (Level.menuOnly) Menu.Main();
            else SceneManager.LoadScene("MainMenu");
        }

        public void LoadLevel(int index)
        {
            // A level loads only if its index is in range, it is unlocked and its scene can be
            // loaded.
            if (index < 0 || index >= SceneNames.Length) return;
            if (!gameManager.IsLevelUnlocked(index)) return;
            if (!Application.CanStreamedLevelBeLoaded(SceneNames[index])) return;
            SceneManager.LoadScene(SceneNames[index]);
        }

        public void SpawnProjectile(Vector2 position, Vector2 velocity, float lifetime)
        {
            // Built entirely in code as a small tinted square with a trigger collider; lifetime
            // comes from the caller.
            var o = new GameObject("Projectile");
            o.layer = 11;
            o.transform.position = position; o.transform.localScale = Vector3.one * .4f;
            var renderer = o.AddComponent<SpriteRenderer>(); renderer.sprite = Effects.pixel; renderer.color = new Color(1, .25f, .3f); renderer.sortingOrder = 4;
            var col = o.AddComponent<BoxCollider2D>(); col.isTrigger = true;
            o.AddComponent<Projectile>().Launch(velocity, lifetime);
        }

        /// <summary>
        /// Restores the time scale so a later scene does not inherit a changed value.
        /// </summary>
        void OnDestroy() { if (Instance == this) Instance = null; Time.timeScale = 1; }
    }
}
