/*
 * Moves an enemy back and forth between its origin and origin plus patrolOffset at moveSpeed.
 * Position comes from the actor's elapsed attempt time, not from physics, and is written directly
 * each fixed step.
 */
using UnityEngine;

namespace EldaVel
{
    /// <summary>Flying enemy that patrols in a straight line using its placed position as one endpoint.</summary>
    [DefaultExecutionOrder(-100)]
    public sealed class FlyingEnemy : GameplayActor
    {
        [Header("Patrol"), Tooltip("Distance from the placed position to the other flight endpoint, in world units. X moves horizontally; Y moves vertically. Flies back and forth in a straight line without following the player.")]
        public Vector2 patrolOffset = new Vector2(4, 0);
        [Tooltip("Movement speed in world units per second."), Min(0f)] public float moveSpeed = 2;

        private void FixedUpdate()
        {
            if (!CanMove) return;
            float deltaTime = Time.fixedDeltaTime;
            double attemptTime = elapsedTime; elapsedTime += deltaTime;
            UpdateAnimation(deltaTime);
            if (!isActiveAndEnabled) return;
            float distance = patrolOffset.magnitude;
            if (distance < .001f) { transform.position = origin; return; }
            // This uses the time from before this step's increment, so the first step sits at
            // origin. With offset (4, 0), speed 2 and time 3, PingPong(6, 4) is 2, and the enemy
            // is at origin plus (2, 0).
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
