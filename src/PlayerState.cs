using UnityEngine;

namespace EldaVel
{
    // The player is a small state machine: grounded, airborne, wall-sliding,
    // dashing, dead or completed. States own their movement math; the motor stays
    // the single owner of components, collision and presentation.
    public abstract class PlayerState
    {
        protected readonly PlayerMotor Player;

        protected PlayerState(PlayerMotor player)
        {
            Player = player;
        }

        public virtual void Enter() {}
        public virtual void Exit() {}
        public abstract PlayerMotor.MotionState Kind { get; }
        public abstract void PhysicsUpdate(float deltaTime);
    }

    public sealed class PlayerStateMachine
    {
        public PlayerState CurrentState { get; private set; }

        public void ChangeState(PlayerState nextState)
        {
            // Re-entering the current state is a no-op, so Enter and Exit never run twice in a
            // row.
            if (CurrentState == nextState) return;
            CurrentState?.Exit();
            CurrentState = nextState;
            CurrentState.Enter();
        }

        public void PhysicsUpdate(float deltaTime) => CurrentState?.PhysicsUpdate(deltaTime);
    }
}
