using UnityEngine;

namespace EldaVel
{
    // Owns grounded, airborne and wall-slide movement. They differ only in how
    // vertical speed is calculated; all share the horizontal accel model,
    // jump (including wall jumps) and jump buffering.
    public abstract class PlayerLocomotionState : PlayerState
    {
        protected abstract float CalculateVerticalSpeed(float currentSpeed, float deltaTime);

        protected PlayerLocomotionState(PlayerMotor player) : base(player)
        {
        }

        public override void PhysicsUpdate(float deltaTime)
        {
            // Ground contact, wall contact and climb input are decided by the motor's
            // contact probes, so this state can be stale by one step. Re-select first
            // and hand the update over when a different state applies.
            var chosenState = Player.ChooseLocomotionState();
            // The new state runs this same step, so no frame of movement is lost on a switch.
            if (!ReferenceEquals(chosenState, this))
            {
                Player.StateMachine.ChangeState(chosenState);
                chosenState.PhysicsUpdate(deltaTime);
                return;
            }
            var velocity = Player.Velocity;
            UpdateHorizontalSpeed(ref velocity, deltaTime);
            velocity.y = CalculateVerticalSpeed(velocity.y, deltaTime);
            // Jump is applied after gravity so the jump speed is not reduced on the step it fires.
            HandleBufferedJump(ref velocity);
            // Releasing jump while still rising tempers the jump height (variable height).
            if (Player.Input.JumpReleased && velocity.y > 0) velocity.y *= Player.settings.jumpCut;
            Player.Velocity = velocity;
            // Dash is only allowed in the air, and it starts after this step's velocity is
            // written.
            if (Player.Input.DashQueued && !Player.Ground && Player.DashAvailable)
                Player.StateMachine.ChangeState(Player.DashingState);
        }

        void UpdateHorizontalSpeed(ref Vector2 velocity, float deltaTime)
        {
            // During wall-jump commit the outward speed cannot be steered away.
            if (Player.WallJumpCommitRemaining > 0) return;
            float rate = Mathf.Abs(Player.MoveInput.x) < .1f
                ? Player.settings.deceleration
                : Player.Ground ? Player.settings.acceleration : Player.settings.airAcceleration;
            velocity.x = Mathf.MoveTowards(velocity.x, Player.MoveInput.x * Player.settings.speed, rate * deltaTime);
        }

        void HandleBufferedJump(ref Vector2 velocity)
        {
            if (Player.JumpBufferRemaining <= 0) return;

            // Down + jump on a one-way platform becomes a short drop instead of a jump.
            if (Player.MoveInput.y < -.5f && Player.Ground &&
                Player.Ground.gameObject.layer == 7)
            {
                Player.DropThroughPlatform();
                // A small fixed downward speed starts the drop through at once.
                velocity.y = -3;
                Player.StateMachine.ChangeState(Player.AirborneState);
                return;
            }
            // Coyote time lets a jump start just after leaving a ledge.
            if (Player.Ground || Player.CoyoteRemaining > 0)
            {
                velocity.y = Player.settings.jumpSpeed;
                Player.ConsumeGroundJump();
                Player.StateMachine.ChangeState(Player.AirborneState);
                Player.PlayJumpEffect(GameSound.Jump);
            }
            else if (Player.WallDirection != 0)
            {
                velocity = new Vector2(-Player.WallDirection * Player.settings.wallJumpHorizontal,
                    Player.settings.jumpSpeed);
                Player.WallJumpCommitRemaining = Player.settings.wallJumpCommit;
                Player.JumpBufferRemaining = 0;
                Player.StateMachine.ChangeState(Player.AirborneState);
                Player.PlayJumpEffect(GameSound.WallJump);
            }
        }
    }
}
