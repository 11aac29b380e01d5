using UnityEngine;

namespace EldaVel
{
    /// <summary>Steady lethal wall that can travel in any axis-aligned world direction.</summary>
    [DefaultExecutionOrder(-100)]
    public sealed class AdvancingSpikeWall:GameplayActor
    {
        [Tooltip("World-space direction: (1, 0) right, (-1, 0) left, (0, 1) up, (0, -1) down. Rotating the object does not change this world-space direction. Direction length does not affect speed; (0, 0) prevents movement.")]
        public Vector2 direction=Vector2.right;
        [Tooltip("Movement speed in world units per second."),Min(0f)]public float moveSpeed=2f;
        [Tooltip("Seconds of active gameplay before movement begins. Waiting before the first player movement and pausing do not use up this delay. Contact is lethal even while the wall waits."),Min(0f)]public float startDelay=0.3f;

        private void FixedUpdate()
        {
            if(!CanMove)return;
            // Animation does not move, bubble, or alter collision and therefore remains safe while waiting.
            float step=Time.fixedDeltaTime;double attemptTime=elapsedTime;elapsedTime+=step;UpdateAnimation(step);
            // The time before this step is compared, so movement starts only once more than
            // startDelay of active time has passed.
            if(!isActiveAndEnabled||attemptTime<=startDelay)return;
            // Reconstruct motion from the attempt's active time and reset origin instead of accumulating movement.
            float travelTime=(float)(attemptTime-startDelay);
            // Normalizing means only the direction counts, and a zero vector gives no movement.
            // For example, with 1.5 s travel at speed 2 the wall is 3 units from its origin.
            Vector2 offset=direction.normalized*travelTime*moveSpeed;
            // Position is set from the origin each step instead of added to, so rounding errors
            // never build up and a reset origin restarts movement exactly.
            transform.position=origin+new Vector3(offset.x,offset.y,0);
        }
    }
}
