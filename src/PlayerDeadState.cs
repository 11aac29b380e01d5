/*
 * Stops the player and starts the death presentation with the body hidden. Leaving this state
 * clears the presentation.
 */
using UnityEngine;

namespace EldaVel
{
    public sealed class PlayerDeadState : PlayerState
    {
        public override PlayerMotor.MotionState Kind => PlayerMotor.MotionState.Dead;

        public PlayerDeadState(PlayerMotor player) : base(player)
        {
        }

        public override void Enter()
        {
            Player.Velocity = Vector2.zero; Player.DeathPresentation.Begin();
            Player.SetVisible(false);
        }

        /// <summary>
        /// Runs when ResetPlayer switches to Airborne, so a death visual still playing is removed
        /// when the attempt restarts.
        /// </summary>
        public override void Exit() => Player.DeathPresentation.ResetPresentation();
        public override void PhysicsUpdate(float deltaTime) { }
    }
}
