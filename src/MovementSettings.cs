using UnityEngine;

namespace EldaVel
{
    /// <summary>
    /// Tunable values for PlayerMotor's arcade control model.
    /// They are data, not hidden constants in the character script.
    /// </summary>
    [CreateAssetMenu(menuName = "EldaVel/Movement Settings")]
    public sealed class MovementSettings : ScriptableObject
    {
        [Header("Run")]
        public float speed = 9, acceleration = 80, deceleration = 95, airAcceleration = 55;

        [Header("Jump")]
        public float jumpSpeed = 15, gravity = 42, maxFall = 22, jumpCut = .45f;
        public float coyoteTime = .1f, jumpBuffer = .12f;

        [Header("Wall")]
        public float wallSlideSpeed = 3, wallJumpHorizontal = 10, wallJumpCommit = .14f;

        [Header("Dash")]
        public float dashSpeed = 23, dashDuration = .15f;
    }
}
