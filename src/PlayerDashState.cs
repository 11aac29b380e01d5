/*
 * Carries out a timed dash at a fixed speed in one of eight directions, and then hands control
 * back to airborne movement.
 */
using UnityEngine;

namespace EldaVel
{
    public sealed class PlayerDashState : PlayerState
    {
        Vector2 direction;
        float remainingTime;

        public override PlayerMotor.MotionState Kind => PlayerMotor.MotionState.Dashing;

        public PlayerDashState(PlayerMotor player) : base(player)
        {
        }

        public override void Enter()
        {
            // The direction is chosen once on entry, so steering during the dash has no effect.
            direction = PlayerMotor.DashVector(Player.MoveInput, Player.Facing);
            // The dash is used up here and comes back only when the motor sees ground or a newly
            // touched wall.
            remainingTime = Player.settings.dashDuration; Player.DashAvailable = false;
            Player.Velocity = direction * Player.settings.dashSpeed;
            Player.Audio.PlayCue(GameSound.Dash);
        }

        public override void PhysicsUpdate(float deltaTime)
        {
            remainingTime -= deltaTime;
            // The velocity is rewritten every step, so neither gravity nor a collision that zeroed
            // an axis slows the dash.
            Player.Velocity = direction * Player.settings.dashSpeed;
            if (remainingTime <= 0)
            {
                // Keeps 55% of the dash speed into the airborne state. A dashSpeed of 20 leaves
                // 11.
                Player.Velocity *= .55f;
                Player.StateMachine.ChangeState(Player.AirborneState);
            }
        }
    }
}
