/*
 * Holds the player still after the level is completed: velocity is cleared on entry and each
 * physics step does nothing.
 */
using UnityEngine;

namespace EldaVel
{
    public sealed class PlayerCompletedState : PlayerState
    {
        public override PlayerMotor.MotionState Kind => PlayerMotor.MotionState.Completed;

        public PlayerCompletedState(PlayerMotor player) : base(player)
        {
        }

        public override void Enter() => Player.Velocity = Vector2.zero;
        public override void PhysicsUpdate(float deltaTime) { }
    }
}
