/*
 * Drives a Cinemachine follow camera for gameplay levels and adds a short directional "peek".
 * Configure wires the controller to the game manager, the level and the player's smoothed camera
 * target, caches the position composer, and subscribes to restart and state events. Each frame,
 * UpdatePeek turns a strong stick or arrow press into a timed shift of the composer's target
 * offset, added on top of the stored base offset. Peek state is cleared on restart, on disable and
 * whenever the game leaves Ready or Running. A restart also places the camera at the level spawn.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Cinemachine;
using UnityEngine.Rendering.Universal;

namespace EldaVel
{
    public sealed class CameraController : MonoBehaviour
    {
        public CinemachineCamera followCamera;
        public Vector3 spawnOffset = new(0, 0, -10);
        [SerializeField] private LevelDefinition level;
        [SerializeField] private GameManager gameManager;
        [Header("Directional peek"), Tooltip("Maximum extra camera offset in world units. Cinemachine still respects the level bounds."), Min(0f)]
        public float peekDistance = 4.0f;
        [Tooltip("Seconds before the camera starts returning. Includes the brief outward movement."), Min(.1f)]
        public float peekDuration = 1.25f;
        [Tooltip("Smoothing time for moving out and returning to the usual framing."), Min(.01f)]
        public float peekSmoothTime = .12f;
        private GameInput input;
        private CinemachinePositionComposer composer;
        /// <summary>
        /// The composer's own offset, captured once; every peek is added to it and ClearPeek
        /// restores it.
        /// </summary>
        private Vector3 normalTargetOffset;
        private Vector3 peekTarget, peekOffset, peekVelocity;
        private float peekRemaining;
        /// <summary>
        /// needsRelease starts true, so a stick already held when play begins must drop below 0.25
        /// before it can trigger a peek.
        /// </summary>
        private bool subscribed, needsRelease = true;
        private FixedStepVisualMotion playerMotion;

        public void Configure(GameManager manager, LevelDefinition currentLevel, CinemachineCamera fallbackCamera)
        {
            gameManager = manager;
            level = currentLevel;
            // Without an InputManager this stays null, and UpdatePeek then returns early through
            // the input?.Peek check.
            input = GetComponent<InputManager>()?.Input;
            if (!followCamera) followCamera = fallbackCamera;
            // Menu-only levels skip player following and main-camera setup entirely.
            if (followCamera && currentLevel && !currentLevel.menuOnly)
            {
                var session = GetComponent<GameSession>();
                var player = session ? session.Player : null;
                if (player)
                {
                    playerMotion = player.GetComponent<FixedStepVisualMotion>();
                    // The component is added if missing, so the follow target always exists once a
                    // player is found.
                    if (!playerMotion) playerMotion = player.gameObject.AddComponent<FixedStepVisualMotion>();
                    playerMotion.Initialize();
                    followCamera.Follow = playerMotion.CameraTarget;
                }

                var camera = Camera.main;
                var pixelCamera = camera ? camera.GetComponent<PixelPerfectCamera>() : null;
                if (pixelCamera && pixelCamera.gridSnapping == PixelPerfectCamera.GridSnapping.PixelSnapping) pixelCamera.gridSnapping = PixelPerfectCamera.GridSnapping.None;
                var brain = camera ? camera.GetComponent<CinemachineBrain>() : null;
                if (brain) { brain.UpdateMethod = CinemachineBrain.UpdateMethods.LateUpdate; brain.BlendUpdateMethod = CinemachineBrain.BrainUpdateMethods.LateUpdate; }
            }
            // The composer and base offset are captured only on the first successful call, so a
            // later Configure cannot record an offset already shifted by a peek.
            if (!composer && followCamera)
            {
                composer = followCamera.GetComponent<CinemachinePositionComposer>();
                if (composer) normalTargetOffset = composer.TargetOffset;
            }
            Subscribe();
        }

        private void OnEnable() => Subscribe();
        private void Subscribe()
        {
            // Both OnEnable and Configure call this, so the flag prevents double handlers; a
            // disabled controller waits for OnEnable to subscribe.
            if (subscribed || !gameManager || !isActiveAndEnabled) return;
            gameManager.AttemptRestarted += ResetForAttempt;
            gameManager.StateChanged += HandleState;
            subscribed = true;
        }
        private void HandleState(GameState state) { if (state != GameState.Ready && state != GameState.Running) ClearPeek(); }
        private void Update() => UpdatePeek(Time.deltaTime);

        private void UpdatePeek(float deltaTime)
        {
            // Peeking runs only in playable levels, in Ready or Running, and while the Gameplay
            // map is enabled.
            if (!composer || !level || level.menuOnly || input?.Peek == null || !gameManager
                || (gameManager.State != GameState.Ready && gameManager.State != GameState.Running)
                || !input.Gameplay.enabled) return;
            Vector2 value = input.Peek.ReadValue<Vector2>();
            // Two thresholds form hysteresis: input must fall below 0.25 to re-arm and reach 0.65
            // to fire, so one held push gives one peek.
            if (value.magnitude < .25f) needsRelease = false;
            if (!needsRelease && value.magnitude >= .65f)
            {
                // Snaps to the dominant axis, with ties going to y: (0.7, 0.5) becomes (1, 0),
                // giving a target of (4, 0, 0) at the default distance.
                value = Mathf.Abs(value.x) > Mathf.Abs(value.y) ? new(Mathf.Sign(value.x), 0) : new(0, Mathf.Sign(value.y));
                peekTarget = (Vector3)value * peekDistance;
                peekRemaining = peekDuration;
                needsRelease = true;
            }
            // The timer counts down from the moment of the press, so the outward movement uses
            // part of peekDuration.
            peekRemaining = Mathf.Max(0, peekRemaining - deltaTime);
            Vector3 desired = peekRemaining > 0 ? peekTarget : Vector3.zero;
            peekOffset = Vector3.SmoothDamp(peekOffset, desired, ref peekVelocity, Mathf.Max(.01f, peekSmoothTime), Mathf.Infinity, deltaTime);
            // Clamping stops SmoothDamp overshoot from pushing the camera past peekDistance.
            peekOffset = Vector3.ClampMagnitude(peekOffset, peekDistance);
            // Once the timer is over and the offset is within 0.01 units, both offset and velocity
            // snap to zero to end the tail.
            if (peekRemaining <= 0 && peekOffset.sqrMagnitude < .0001f) peekOffset = peekVelocity = Vector3.zero;
            composer.TargetOffset = normalTargetOffset + peekOffset;
        }

        private void ClearPeek()
        {
            peekOffset = peekTarget = peekVelocity = Vector3.zero;
            peekRemaining = 0;
            // Re-arming is required again, so a stick held through a restart or pause does not
            // peek at once.
            needsRelease = true;
            if (composer) composer.TargetOffset = normalTargetOffset;
        }

        public void ResetForAttempt()
        {
            ClearPeek();
            if (!followCamera || !level || level.menuOnly) return;
            if (playerMotion) playerMotion.SnapToCurrentPosition();
            // Invalidating the previous state stops Cinemachine from damping out of the old
            // position before the forced placement at spawn plus spawnOffset.
            followCamera.PreviousStateIsValid = false;
            followCamera.ForceCameraPosition((Vector3)level.spawn + spawnOffset, Quaternion.identity);
        }

        private void OnDisable()
        {
            // Handlers are removed only if they were added and the manager still exists.
            if (subscribed && gameManager)
            {
                gameManager.AttemptRestarted -= ResetForAttempt;
                gameManager.StateChanged -= HandleState;
            }
            subscribed = false;
            ClearPeek();
        }
    }
}
