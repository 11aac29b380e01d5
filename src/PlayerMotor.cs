/*
 * Runs the player's fixed-step simulation. Each step rides any platform underfoot, updates timers,
 * overlaps, contact probes and input, lets the current state set the velocity, moves on x and then
 * y, and then checks landing, hazards, exits and the fall-death height. Game-state events from
 * GameManager decide when stepping runs and move the state machine into the dead or completed
 * state. Each state reads and writes the motor's internal timers and contact fields. Those values
 * therefore count only after ProbeSurroundings or ResolveLanding has refreshed them.
 */
using UnityEngine;

namespace EldaVel
{
    // Controls the player state, simulation tick, movement, and appearance.
    // It runs after default-order scripts, so same-tick collider queries use
    // current positions.
    [DefaultExecutionOrder(100)]
    [RequireComponent(typeof(BoxCollider2D), typeof(Rigidbody2D))]
    public sealed class PlayerMotor : MonoBehaviour
    {
        public enum MotionState { Grounded, Airborne, WallSliding, Dashing, Dead, Completed }

        [Header("Movement and appearance")]
        public MovementSettings settings;
        [Tooltip("Legacy sprite set used by ghost replays. PlayerAnimation handles the live player's clips.")]
        public Sprite[] frames;

        public PlayerStateMachine StateMachine { get; private set; }
        public MotionState State => StateMachine.CurrentState.Kind;
        /// <summary>
        /// Internal set lets states and PlayerCollision change velocity. Collision zeroes an axis
        /// on impact.
        /// </summary>
        public Vector2 Velocity { get; internal set; }
        /// <summary>
        /// The collider under the player from the last probe. It is null while the player rises and
        /// after a jump uses up the ground.
        /// </summary>
        public Collider2D Ground { get; private set; }
        public Vector2 Position => transform.position;
        public Vector2 Size => collision.Size;
        public Vector2 CollisionCenter => collision.Center;
        public bool DashAvailable { get; internal set; } = true;
        /// <summary>
        /// Always 1 or -1. It sets the sprite flip and the dash direction when there is no input.
        /// </summary>
        public int Facing { get; private set; } = 1;

        internal PlayerGroundedState GroundedState { get; private set; }
        internal PlayerAirborneState AirborneState { get; private set; }
        internal PlayerWallSlideState WallSlideState { get; private set; }
        internal PlayerDashState DashingState { get; private set; }
        internal PlayerDeathPresentation DeathPresentation { get; private set; }
        // Convenience accessors so states don't walk the GameSession.Instance chain.
        internal GameInput Input => session.Input;
        internal AudioManager Audio => session.Audio;
        internal EffectsManager Effects => session.Effects;
        internal Vector2 MoveInput { get; private set; }
        internal int WallDirection { get; private set; }
        /// <summary>
        /// Timers count down once per step and may go negative. Callers test them with &gt; 0 or
        /// &lt;= 0.
        /// </summary>
        internal float CoyoteRemaining { get; private set; }
        internal float JumpBufferRemaining { get; set; }
        internal float WallJumpCommitRemaining { get; set; }

        PlayerDeadState deadState;
        PlayerCompletedState completedState;
        GameSession session;
        GameManager gameManager;
        PlayerCollision collision;
        SpriteRenderer visual;
        PlayerSquashStretch squashStretch;
        /// <summary>
        /// True only while the game state is Running, and cleared on disable. FixedUpdate does
        /// nothing without it.
        /// </summary>
        bool running;
        /// <summary>
        /// dropRemaining is the shortest time a dropped-through platform stays ignored.
        /// trailRemaining spaces out dash afterimages.
        /// </summary>
        float dropRemaining, trailRemaining;
        /// <summary>
        /// The wall side from the last probe. It is used to spot a newly touched wall.
        /// </summary>
        int previousWall;
        /// <summary>
        /// Starts at -1, so the first subscription resets the player unless the attempt counter is
        /// also -1.
        /// </summary>
        int lastAttempt = -1;

        void Awake()
        {
            InitializeComponents();
        }

        void InitializeComponents()
        {
            // Runs only once, because StateMachine is set inside. Awake, OnEnable and ResetPlayer
            // can all call it.
            if (StateMachine != null) return;
            visual = GetComponent<SpriteRenderer>();
            squashStretch = GetComponent<PlayerSquashStretch>();
            if (!squashStretch) squashStretch = gameObject.AddComponent<PlayerSquashStretch>();
            DeathPresentation = GetComponent<PlayerDeathPresentation>();
            if (!DeathPresentation) DeathPresentation = gameObject.AddComponent<PlayerDeathPresentation>();
            collision = GetComponent<PlayerCollision>();
            if (collision == null) collision = gameObject.AddComponent<PlayerCollision>();
            collision.Initialize(this);
            // Interpolation is turned off. The body is moved by writing transform.position
            // directly inside the fixed step.
            GetComponent<Rigidbody2D>().interpolation = RigidbodyInterpolation2D.None;
            StateMachine = new PlayerStateMachine();
            GroundedState = new PlayerGroundedState(this);
            AirborneState = new PlayerAirborneState(this);
            WallSlideState = new PlayerWallSlideState(this);
            DashingState = new PlayerDashState(this);
            deadState = new PlayerDeadState(this);
            completedState = new PlayerCompletedState(this);
            // A new player starts airborne, and the first ground probe decides whether it lands.
            StateMachine.ChangeState(AirborneState);
        }

        void OnEnable()
        {
            InitializeComponents();
            Subscribe();
        }
        // The singletons are bootstrapped after newly enabled scene instances during
        // scene activation, so OnEnable can run while every reference is null.
        void Start() => Subscribe();

        void Subscribe()
        {
            // Returns if already subscribed, or if either singleton is missing. This way OnEnable
            // and Start together subscribe only once.
            if (gameManager != null || !GameManager.Instance || !GameSession.Instance) return;
            session = GameSession.Instance;
            gameManager = GameManager.Instance;
            gameManager.StateChanged += HandleGameState;
            gameManager.AttemptResetting += ResetForAttempt;
            // Disabling the player during a run leaves it stale behind the attempt counter
            // even though no state transition fired, so it resets on the next attempt.
            if (lastAttempt != gameManager.AttemptNumber && !session.Level.menuOnly) ResetForAttempt();
            // Applies the current game state right away, since no StateChanged event fires for a
            // state that was already set.
            HandleGameState(gameManager.State);
        }

        void OnDisable()
        {
            if (gameManager != null)
            {
                gameManager.StateChanged -= HandleGameState;
                gameManager.AttemptResetting -= ResetForAttempt;
            }
            // Cleared so that the next OnEnable subscribes again.
            gameManager = null;
            running = false;
        }

        void HandleGameState(GameState state)
        {
            // Dead switches to the dead state. Completed and Secret both switch to the completed
            // state. Every other state only turns stepping off.
            running = state == GameState.Running;
            if (state == GameState.Dead) End(true);
            if (state == GameState.Completed || state == GameState.Secret) End(false);
        }

        void ResetForAttempt()
        {
            // Stored so that Subscribe can tell whether this attempt has already been reset.
            lastAttempt = gameManager.AttemptNumber;
            ResetPlayer(session.Level.spawn);
        }

        // Bootstraps its components itself, so it is callable before OnEnable/Start have run.
        public void ResetPlayer(Vector2 spawn)
        {
            InitializeComponents();
            transform.position = spawn; Velocity = Vector2.zero;
            // Leaving the dead state here removes any death visual, and the next line clears the
            // timers that state may have left running.
            StateMachine.ChangeState(AirborneState);
            JumpBufferRemaining = WallJumpCommitRemaining = CoyoteRemaining =
                trailRemaining = dropRemaining = 0;
            previousWall = 0;
            collision.DroppedPlatform = collision.CarriedPlatform = null;
            // Turns the sprite back on after the dead state hid it.
            Ground = null; DashAvailable = true; Facing = 1; visual.enabled = true;
            if (squashStretch) squashStretch.ResetPose();
            // Syncs before probing, so the casts start from the spawn position and not from the
            // old one.
            Physics2D.SyncTransforms();
            ProbeSurroundings();
        }

        public void End(bool death)
        {
            StateMachine.ChangeState(death ? deadState : completedState);
        }

        void FixedUpdate()
        {
            // gameManager is only non-null while running is true, because both are set only
            // through Subscribe and OnDisable.
            if (!running || !gameManager.GameplayEnabled) return;
            // Remember the centre before the move so hazards can be swept along it.
            var previousCenter = CollisionCenter;
            Physics2D.SyncTransforms();
            // Platform carry comes before the probes, so ground and walls are measured after the
            // platform's movement.
            RidePlatform();
            float deltaTime = Time.fixedDeltaTime;
            PrepareMovement(deltaTime);
            StateMachine.PhysicsUpdate(deltaTime);
            var velocity = Velocity;
            // The two axes are moved separately, so hitting a wall zeroes only horizontal speed
            // and the fall goes on.
            collision.MoveAxis(velocity.x * deltaTime, true);
            collision.MoveAxis(velocity.y * deltaTime, false);
            UpdateAppearance(deltaTime);
            // Input is cleared only after the state update has read it for this step.
            Input.Clear();
            Physics2D.SyncTransforms();
            // Landing is checked after the move, so states see ground on the next step and landing
            // effects play in the step where contact happens.
            ResolveLanding();
            CheckContacts(previousCenter);
            // A fall past the level's fallDeathY kills the player even when no hazard was touched.
            if (Position.y < session.Level.fallDeathY) session.Die();
        }

        void RidePlatform()
        {
            if (!Ground) return;
            // A MovingPlatformController takes priority. A MovingPlatform is used only when the
            // ground has no controller.
            var controller = Ground.GetComponent<MovingPlatformController>();
            if (controller != null)
            {
                Carry(controller.Delta, Ground);
                return;
            }
            var driver = Ground.GetComponent<MovingPlatform>();
            if (driver != null) Carry(driver.Delta, Ground);
        }

        public void Carry(Vector2 delta, Collider2D support)
        {
            // The support is ignored while the player is carried, so the player is not stopped by
            // the platform it stands on. It is cleared afterwards so that normal moves collide
            // with it again.
            collision.CarriedPlatform = support;
            collision.MoveAxis(delta.x, true);
            collision.MoveAxis(delta.y, false);
            collision.CarriedPlatform = null;
        }

        void PrepareMovement(float deltaTime)
        {
            // Every timer drops by one step before the probes below can refill the coyote and
            // buffer timers.
            CoyoteRemaining -= deltaTime; JumpBufferRemaining -= deltaTime;
            WallJumpCommitRemaining -= deltaTime; dropRemaining -= deltaTime;
            // Release this pass-through only once the whole body is below the platform.
            if (collision.DroppedPlatform && dropRemaining <= 0 &&
                collision.Bounds.max.y < collision.DroppedPlatform.bounds.min.y)
                collision.DroppedPlatform = null;
            // Overlaps are resolved before probing, so the ground and wall casts do not start
            // inside solid geometry.
            collision.ResolveSolidOverlaps();
            ProbeSurroundings();
            MoveInput = Input.Move.ReadValue<Vector2>();
            // A 0.15 dead zone stops small stick drift from changing Facing.
            if (Mathf.Abs(MoveInput.x) > .15f) Facing = MoveInput.x > 0 ? 1 : -1;
            // A queued jump starts the buffer, so a press just before landing still jumps while
            // the timer is above zero.
            if (Input.JumpQueued) JumpBufferRemaining = settings.jumpBuffer;
        }

        void ProbeSurroundings()
        {
            // Ground is probed only when not rising, so a jump that starts next to a ledge does
            // not count as grounded.
            Ground = Velocity.y <= 0f ? collision.Cast(Vector2.down, .06f).collider : null;
            // The right side is checked first. Touching walls on both sides reports 1.
            WallDirection = collision.Cast(Vector2.right, .045f).collider ? 1 :
                collision.Cast(Vector2.left, .045f).collider ? -1 : 0;
            if (Ground)
            {
                DashAvailable = true;
                CoyoteRemaining = settings.coyoteTime;
            }
            // Grabbing a wall hands back the mid-air dash; only a fresh grab is signalled.
            if (WallDirection != 0 && WallDirection != previousWall)
            {
                if (!DashAvailable) Audio.PlayCue(GameSound.DashReady);
                DashAvailable = true;
            }
            previousWall = WallDirection;
        }

        internal PlayerState ChooseLocomotionState()
        {
            if (Ground) return GroundedState;
            // Wall sliding needs the stick pressed into the wall above 0.2 while falling. Rising
            // next to a wall stays airborne.
            if (WallDirection != 0 && MoveInput.x * WallDirection > .2f && Velocity.y < 0) return WallSlideState;
            return AirborneState;
        }

        internal void DropThroughPlatform()
        {
            // Ignores the platform underfoot for at least .18s and uses up the jump, so the
            // buffered jump does not fire as well.
            collision.DroppedPlatform = Ground; dropRemaining = .18f; ConsumeGroundJump();
        }

        internal void ConsumeGroundJump()
        {
            // Clears ground, coyote time and the buffer together, so a single press gives only one
            // jump.
            Ground = null; CoyoteRemaining = JumpBufferRemaining = 0;
        }

        internal void PlayJumpEffect(GameSound sound)
        {
            if (squashStretch) squashStretch.Jump();
            Effects.Burst(Position, 6, false); Audio.PlayCue(sound);
        }

        void ResolveLanding()
        {
            // Ground is probed again after the move, and the earlier Ground value shows whether
            // this step is a new landing.
            Collider2D floor = Velocity.y <= 0f ? collision.Cast(Vector2.down, .06f).collider : null;
            bool justLanded = !Ground && floor;
            Ground = floor;
            if (Ground)
            {
                DashAvailable = true; CoyoteRemaining = settings.coyoteTime;
                // Only a dash still rising keeps its state on contact. Any other state, including
                // a level or downward dash, changes to Grounded.
                if (State != MotionState.Dashing || Velocity.y <= 0) StateMachine.ChangeState(GroundedState);
                if (justLanded)
                {
                    if (squashStretch) squashStretch.Land();
                    Effects.Burst(Position, 5, false);
                    Audio.PlayCue(GameSound.Land);
                }
            }
        }

        void UpdateAppearance(float deltaTime)
        {
            if (State == MotionState.Dashing)
            {
                trailRemaining -= deltaTime;
                // While dashing, an afterimage appears about every .025s of fixed time.
                if (trailRemaining <= 0) { trailRemaining = .025f; Effects.Afterimage(this); }
            }
            visual.flipX = Facing < 0;
            // The sprite is tinted by whether the dash is available, so the player can see when
            // the dash comes back.
            visual.color = DashAvailable ? new Color(1, .87f, .25f) : new Color(.92f, .65f, .23f);
        }
        internal void SetVisible(bool visible) => visual.enabled = visible;

        public void CheckContacts(Vector2 previousCenter)
        {
            collision.CheckHazardsAndExits(previousCenter, session);
        }

        public static Vector2 DashVector(Vector2 input, int facing)
        {
            // Input below 0.4 magnitude (0.16 squared) dashes straight toward Facing.
            if (input.sqrMagnitude < .16f) return new Vector2(facing, 0);
            float step = Mathf.PI / 4;
            // Snaps to the nearest multiple of 45 degrees. For input (0.7, 0.3) the angle is about
            // 23.2 degrees, 0.52 steps, which rounds to 1 step of 45 degrees and gives about
            // (0.707, 0.707).
            float angle = Mathf.Round(Mathf.Atan2(input.y, input.x) / step) * step;
            return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        }
    }
}
