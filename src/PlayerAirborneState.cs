/*
 * Supplies the airborne vertical speed rule to the locomotion base: each step subtracts gravity
 * times the step time and clamps the result at minus maxFall.
 */
using UnityEngine;

namespace EldaVel
{
    /// <summary>Handles gravity and falling-speed cap while the player is airborne.</summary>
    public sealed class PlayerAirborneState : PlayerLocomotionState
    {
        public override PlayerMotor.MotionState Kind => PlayerMotor.MotionState.Airborne;

        public PlayerAirborneState(PlayerMotor player) : base(player) { }

        protected override float CalculateVerticalSpeed(float currentSpeed, float deltaTime)
        {
            // With the defaults and a 0.02 s step, an upward speed of 15 becomes 14.16. A fall
            // that reaches -22 stays at -22.
            return Mathf.Max(currentSpeed - Player.settings.gravity * deltaTime, -Player.settings.maxFall);
        }
    }
}
