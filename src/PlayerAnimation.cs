/*
 * While the game is Running, picks one Animator state on each frame from the motor's dash and
 * wall-slide states, ground contact and velocity. A state is played from its start only when it
 * differs from the last one requested. The component subscribes to the GameManager instance
 * lazily, retrying from OnEnable, Start and Update until one exists. It freezes the Animator with
 * speed 0 outside Ready and Running and while disabled. Each attempt restart snaps it back to
 * frame zero of idle.
 */
using UnityEngine;

namespace EldaVel
{
    /// <summary>
    /// Mirrors already-simulated PlayerMotor decisions into named Animator states.
    /// </summary>
    [UnityEngine.DefaultExecutionOrder(150)] // after PlayerMotor
    [DisallowMultipleComponent, RequireComponent(typeof(Animator), typeof(PlayerMotor))]
    public sealed class PlayerAnimation : MonoBehaviour
    {
        [Header("Animator state names (Base Layer)")]
        public string idle = "idle", run = "run", jump = "jump", fall = "fall",
                      wallSlide = "wallSlide", dash = "dash";

        Animator animator;
        PlayerMotor player;
        GameManager manager;
        /// <summary>
        /// Set before the HasState check, so a state missing from the controller logs its warning
        /// once rather than on every frame.
        /// </summary>
        string currentAnimation;

        void Awake()
        {
            animator = GetComponent<Animator>();
            player = GetComponent<PlayerMotor>();
            animator.applyRootMotion = false; // physics remains authoritative
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }

        void OnEnable()
        {
            // Player can enable before GameManager.Awake; do not freeze there.
            Subscribe();
        }
        void Start() => Subscribe();

        void Subscribe()
        {
            // Skips if already subscribed or if no manager instance exists yet.
            if (manager || !GameManager.Instance) return;
            manager = GameManager.Instance;
            manager.StateChanged += HandleGameState;
            manager.AttemptRestarted += ResetAnimation;
            ResetAnimation();
        }

        void Update()
        {
            if (!manager) Subscribe();
            if (!manager || manager.State != GameState.Running) return;
            if (player.State == PlayerMotor.MotionState.Dashing) { Play(dash); return; }
            if (player.State == PlayerMotor.MotionState.WallSliding) { Play(wallSlide); return; }
            // On the ground, a horizontal speed above 0.1 shows run. In the air, upward velocity
            // shows jump, and zero or downward shows fall.
            if (player.Ground) { Play(Mathf.Abs(player.Velocity.x) > .1f ? run : idle); return; }
            Play(player.Velocity.y > 0 ? jump : fall);
        }

        void Play(string stateName, bool restart = false)
        {
            if (!animator.runtimeAnimatorController || (!restart && currentAnimation == stateName)) return;
            currentAnimation = stateName;
            // HasState and Play are given the hash of the layer-qualified name, for example Base
            // Layer.run.
            int state = Animator.StringToHash("Base Layer." + stateName);
            if (!animator.HasState(0, state))
            {
                Debug.LogWarning("Player Animator is missing state: " + stateName, this);
                return;
            }
            animator.Play(state, 0, 0f);
        }
        void HandleGameState(GameState state)
        {
            animator.speed = state == GameState.Ready || state == GameState.Running ? 1 : 0;
        }
        void ResetAnimation()
        {
            // restart bypasses the same-name check, so idle rewinds to its start even when idle is
            // already current.
            Play(idle, restart: true);
            // Frame zero is authoritative while Ready; don't wait for next Update
            // or show one advanced idle frame as the attempt becomes playable.
            animator.Update(0f);
            HandleGameState(manager.State);
        }
        void OnDisable()
        {
            if (manager)
            {
                manager.StateChanged -= HandleGameState;
                manager.AttemptRestarted -= ResetAnimation;
            }
            manager = null;
            // Freezes the Animator while detached, since no state handler will set its speed again
            // until it resubscribes.
            if (animator) animator.speed = 0;
        }
    }
}
