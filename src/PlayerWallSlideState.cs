/*
 * Wall sliding: gravity applies as in the air, but the fall speed is capped by wallSlideSpeed.
 */
using UnityEngine;

namespace EldaVel
{
    public sealed class PlayerWallSlideState : PlayerLocomotionState
    {
        public override PlayerMotor.MotionState Kind => PlayerMotor.MotionState.WallSliding;

        public PlayerWallSlideState(PlayerMotor player) : base(player)
        {
        }

        protected override float CalculateVerticalSpeed(float currentSpeed, float deltaTime)
        {
            // Both caps are applied, and the less negative one wins. With maxFall 20 and
            // wallSlideSpeed 4, falling stops at -4. Rising speed is only reduced by gravity.
            return Mathf.Max(Mathf.Max(currentSpeed - Player.settings.gravity * deltaTime, -Player.settings.maxFall),
                -Player.settings.wallSlideSpeed);
        }
    }
}
