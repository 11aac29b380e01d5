using UnityEngine;

namespace EldaVel
{
    /// <summary>
    /// Standing movement: gravity adds no downward speed while on the ground, and upward speed is
    /// still reduced by gravity.
    /// </summary>
    public sealed class PlayerGroundedState : PlayerLocomotionState
    {
        public override PlayerMotor.MotionState Kind => PlayerMotor.MotionState.Grounded;

        public PlayerGroundedState(PlayerMotor player) : base(player)
        {
        }

        protected override float CalculateVerticalSpeed(float currentSpeed, float deltaTime)
        {
            // Zero or falling speed becomes 0, so no fall speed builds up while standing. Rising
            // speed still loses gravity*deltaTime and is capped at -maxFall.
            return currentSpeed <= 0
                ? 0
                : Mathf.Max(currentSpeed - Player.settings.gravity * deltaTime, -Player.settings.maxFall);
        }
    }
}
