/*
 * Launches an enemy straight up from its placed position and back down along a repeating parabola,
 * computed from the actor's elapsed attempt time each fixed step. A launch sound cue plays at the
 * start of each cycle. An optional PitJumperTrail found at Initialize is advanced during motion
 * and reset along with the actor.
 */
using UnityEngine;

namespace EldaVel
{
    /// <summary>Stationary enemy that repeatedly leaves its placed spot and jumps straight up and back down.</summary>
    [DefaultExecutionOrder(-100)]
    public sealed class PitJumperEnemy : GameplayActor
    {
        [Header("Jump"), Tooltip("Seconds for one rise and fall. Repeats immediately with no wait at the bottom; a larger value makes the cycle slower."), Min(.2f)] public float jumpDuration = 2;
        [Tooltip("Peak height in world units above the placed position. Place the starting position inside the pit; the jumper returns there each cycle."), Min(0f)] public float jumpHeight = 3;

        private PitJumperTrail jumpTrail;

        /// <summary>Caches the optional movement-only ember trail once on pooled instances.</summary>
        public override void Initialize()
        {
            base.Initialize();
            jumpTrail = GetComponent<PitJumperTrail>();
        }

        /// <summary>Returns the optional ember wake to its pooled rest state.</summary>
        public override void ResetActor()
        {
            base.ResetActor();
            if (jumpTrail != null) jumpTrail.ResetTrail();
        }

        /// <summary>Draws the launch column and current danger area.</summary>
        private void OnDrawGizmosSelected()
        {
            Vector3 ground = Application.isPlaying ? origin : transform.position;
            Vector3 apex = ground + Vector3.up * jumpHeight;
            Color oldColor = Gizmos.color;
            Gizmos.color = new Color(1f, .75f, .15f);
            Gizmos.DrawLine(ground, apex);
            Gizmos.DrawLine(apex + Vector3.left * .5f, apex + Vector3.right * .5f);
            Gizmos.DrawWireSphere(ground, .12f);
            Collider2D hitbox = GetComponent<Collider2D>();
            if (hitbox != null && hitbox.enabled)
            {
                Bounds bounds = hitbox.bounds;
                // Shifts the hitbox bounds up by the jump height, so the box is drawn where it
                // will be at the top of the arc.
                Gizmos.DrawWireCube(bounds.center + apex - transform.position, bounds.size);
            }
            Gizmos.color = oldColor;
        }

        /// <summary>Uses a parabolic arc that starts and ends at the original authored position.</summary>
        private void FixedUpdate()
        {
            if (!CanMove) return;
            float deltaTime = Time.fixedDeltaTime;
            double attemptTime = elapsedTime;
            elapsedTime += deltaTime;
            UpdateAnimation(deltaTime);
            if (!isActiveAndEnabled) return;
            float duration = Mathf.Max(.2f, jumpDuration);
            float time = (float)attemptTime;
            float cycle = Mathf.Floor(time / duration);
            // A cue fires when the cycle number changes between the previous and current time.
            // With duration 2 and a .02 step, time 2.0 gives cycle 1 against floor(1.98 / 2) = 0.
            // Time 0 also fires, which starts the first cycle.
            float previousCycle = Mathf.Floor((time - deltaTime) / duration);
            // The cue carries the enemy's position, so AudioManager fades it with distance from
            // the player.
            if (attemptTime == 0 || cycle != previousCycle) GameSession.Instance.Audio.PlayCue(GameSound.PitLaunch, transform.position);
            float phase = Mathf.Repeat(time, duration) / duration;
            // Height is 0 at each cycle boundary and jumpHeight halfway through, so the enemy
            // returns exactly to origin.
            float height = 4 * jumpHeight * phase * (1 - phase);
            transform.position = origin + Vector3.up * height;
            if (jumpTrail != null) jumpTrail.Advance(deltaTime);
        }
    }
}
