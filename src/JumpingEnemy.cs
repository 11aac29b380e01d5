/*
 * Moves an enemy along a ping-pong patrol and adds a repeating parabolic hop on top, both computed
 * from the actor's elapsed attempt time each fixed step. The two motions are independent, so
 * patrol speed does not change jump timing. Position is set directly, without any terrain check.
 */
using UnityEngine;

namespace EldaVel
{
    /// <summary>Patrols a flat route while temporarily adding a timed single rise-and-fall arc.</summary>
    [DefaultExecutionOrder(-100)]
    public sealed class JumpingEnemy : GameplayActor
    {
        [Header("Patrol"), Tooltip("Distance to the other patrol endpoint, in world units. Negative X goes left; positive X goes right. Set both values to 0 to jump in place. Terrain does not stop this patrol.")]
        public Vector2 patrolOffset = new Vector2(4, 0);
        [Tooltip("Patrol speed in world units per second. Does not change jump height or jump timing."), Min(0f)] public float moveSpeed = 2;
        [Header("Jump"), Tooltip("Seconds from takeoff to landing. The next jump begins immediately; a larger value makes each jump slower."), Min(.2f)] public float jumpDuration = 2;
        [Tooltip("Peak height in world units above the patrol route. Landing follows the route, not the terrain below it."), Min(0f)] public float jumpHeight = 3;

        private void FixedUpdate()
        {
            if (!CanMove) return;
            float deltaTime = Time.fixedDeltaTime;
            // Sampling before the increment makes the first step use time 0, which puts the enemy
            // on the route at origin and on the ground.
            float attemptTime = (float)elapsedTime;
            elapsedTime += deltaTime;
            UpdateAnimation(deltaTime);
            if (!isActiveAndEnabled) return;
            Vector3 position = GetPatrolPosition(attemptTime);
            position.y += GetJumpOffset(attemptTime);
            transform.position = position;
        }

        /// <summary>Ping-pongs steadily across the authored route for the current attempt.</summary>
        private Vector3 GetPatrolPosition(float attemptTime)
        {
            float distance = patrolOffset.magnitude;
            // A near-zero offset returns origin, which also avoids dividing by zero, so the enemy
            // only jumps in place.
            if (distance < .001f) return origin;
            float phase = Mathf.PingPong(attemptTime * moveSpeed, distance) / distance;
            return origin + (Vector3)(patrolOffset * phase);
        }

        /// <summary>Returns the temporary vertical offset for one endless jump cycle.</summary>
        private float GetJumpOffset(float attemptTime)
        {
            float duration = Mathf.Max(.2f, jumpDuration);
            float phase = Mathf.Repeat(attemptTime, duration) / duration;
            // The parabola is 0 at takeoff and landing and equals jumpHeight at mid-cycle. For
            // example, height 3, duration 2 and time .5 give phase .25, and 4 * 3 * .25 * .75 =
            // 2.25.
            return 4f * jumpHeight * phase * (1f - phase);
        }
        private void OnDrawGizmosSelected()
        {
            Vector3 left = Application.isPlaying ? origin : transform.position;
            Gizmos.color = Color.red;
            Gizmos.DrawLine(left, left + (Vector3)patrolOffset);
            Gizmos.DrawWireSphere(left + (Vector3)patrolOffset, .3f);
        }
    }
}
