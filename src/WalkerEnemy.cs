/*
 * Walks an enemy in a straight line from its origin to origin plus patrolOffset and back at
 * moveSpeed. Position is computed from the actor's elapsed attempt time and written directly, so
 * terrain and collisions do not alter the path.
 */
using UnityEngine;

namespace EldaVel
{
    /// <summary>Walking enemy that patrols in a straight line using its placed position as one endpoint.</summary>
    [DefaultExecutionOrder(-100)]
    public sealed class WalkerEnemy : GameplayActor
    {
        [Header("Patrol"), Tooltip("Distance from the placed position to the other patrol endpoint, in world units. X = -4 walks left 4 units; X = 4 walks right. Returns along the same route. Terrain does not stop this patrol.")]
        public Vector2 patrolOffset = new Vector2(4, 0);
        [Tooltip("Movement speed in world units per second."), Min(0)] public float moveSpeed = 2;

        private void FixedUpdate()
        {
            if (!CanMove) return;
            float deltaTime = Time.fixedDeltaTime;
            double attemptTime = elapsedTime; elapsedTime += deltaTime;
            UpdateAnimation(deltaTime);
            if (!isActiveAndEnabled) return;
            float distance = patrolOffset.magnitude;
            // A zero offset pins the walker at origin and avoids dividing by zero in the phase
            // below.
            if (distance < .001f) { transform.position = origin; return; }
            // One round trip takes 2 * distance / moveSpeed seconds. For example, offset (-4, 0)
            // at speed 2 reaches origin plus (-4, 0) after 2 seconds and is back at origin after
            // 4.
            float phase = Mathf.PingPong((float)attemptTime * moveSpeed, distance) / distance;
            transform.position = origin + (Vector3)(patrolOffset * phase);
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
