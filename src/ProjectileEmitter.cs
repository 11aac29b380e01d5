/*
 * Shoots on a fixed-step timer that advances only while the actor can move. FixedUpdate advances
 * the actor's elapsed time and its own shot timer. Once both the start delay and the interval have
 * passed, FireProjectile refreshes facing, spawns a copy of the prefab at the fire point, launches
 * it along the normalized direction and plays a cue. UpdateFacing mirrors the sprite, barrel child
 * and fire point by the sign of direction.x. It runs on validation, Initialize, ResetActor and
 * before each shot. ResetActor zeroes the shot timer.
 */
using UnityEngine;

namespace EldaVel
{
    /// <summary>
    /// Fires a packed projectile prefab from a barrel, cannon, or other emitter.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public sealed class ProjectileEmitter : GameplayActor
    {
        [Header("References"), Tooltip("Drag in a prefab with the Projectile component. Its SpriteRenderer controls the look and its Lethal trigger collider controls the hit area. An empty reference prevents shots.")]
        public Projectile projectilePrefab;
        [Tooltip("Optional Transform marking where shots appear, usually a child at the barrel opening. Leave empty to use this object. Rotating the fire point does not change shot direction.")]
        public Transform firePoint;

        [Header("Firing"), Tooltip("World-space firing direction: (-1, 0) left, (1, 0) right, (0, 1) up. Rotating the emitter does not change this. Direction length does not change speed; (0, 0) creates stationary shots.")]
        public Vector2 direction = Vector2.right;
        [Tooltip("Seconds of active gameplay between shots. Lower values fire more often. The first shot waits until both this interval and Start Delay have elapsed."), Min(0.01f)]
        public float fireInterval = 1.8f;
        [Tooltip("Minimum seconds of active gameplay before the first shot. Runs alongside Fire Interval, not after it: delay 3 and interval 2 means the first shot is about 3 seconds after movement starts."), Min(0f)]
        public float startDelay = 0.3f;

        [Header("Projectile"), Tooltip("Travel speed in world units per second."), Min(0f)]
        public float projectileSpeed = 7f;
        [Tooltip("Seconds of gameplay before a projectile disappears. Pausing freezes this timer."), Min(1f)]
        public float projectileLifetime = 8f;

        [Header("Facing"), Tooltip("Left-facing cannon artwork. Automatically flips for a rightward shot.")]
        public SpriteRenderer facingSprite;
        [Tooltip("Optional decorative barrel child to mirror across the emitter when direction changes.")]
        public Transform barrelVisual;
        /// <summary>
        /// Counts fixed steps since the last shot or reset.
        /// </summary>
        float timeSinceLastShot;

        public void UpdateFacing()
        {
            if (!facingSprite) facingSprite = GetComponent<SpriteRenderer>();
            // Near-vertical directions keep the current facing instead of choosing a side.
            if (Mathf.Abs(direction.x) < .001f) return;
            bool lookingRight = direction.x > 0;
            // flipX is set for rightward shots because the art faces left.
            if (facingSprite) facingSprite.flipX = lookingRight;
            // Only direct children are mirrored, since their local x is relative to this emitter;
            // Abs keeps the distance, so -0.5 becomes 0.5 when facing right.
            if (barrelVisual && barrelVisual.parent == transform)
            {
                Vector3 p = barrelVisual.localPosition;
                p.x = Mathf.Abs(p.x) * (lookingRight ? 1 : -1);
                barrelVisual.localPosition = p;
                var barrelRenderer = barrelVisual.GetComponent<SpriteRenderer>();
                if (barrelRenderer) barrelRenderer.flipX = lookingRight;
            }
            if (firePoint && firePoint.parent == transform)
            {
                Vector3 p = firePoint.localPosition;
                p.x = Mathf.Abs(p.x) * (lookingRight ? 1 : -1);
                firePoint.localPosition = p;
            }
        }

        void OnValidate() => UpdateFacing();
        public override void Initialize()
        {
            base.Initialize();
            UpdateFacing();
        }

        public override void ResetActor()
        {
            base.ResetActor();
            timeSinceLastShot = 0;
            UpdateFacing();
        }

        void FixedUpdate()
        {
            if (!CanMove) return;
            float delta = Time.fixedDeltaTime;
            // The delay is checked against time before this step. With delay 3, interval 2 and
            // 0.02 steps, the timer is ready at 2 seconds but the shot waits until elapsed time
            // reaches 3.
            double before = elapsedTime;
            elapsedTime += delta;
            UpdateAnimation(delta);
            // Animation still advances, but a disabled emitter neither counts nor fires.
            if (!isActiveAndEnabled) return;

            timeSinceLastShot += delta;
            if (before < startDelay || timeSinceLastShot < fireInterval) return;
            // The timer is zeroed rather than reduced by the interval, so any overshoot past the
            // interval is dropped.
            timeSinceLastShot = 0;
            FireProjectile();
        }

        void FireProjectile()
        {
            // Facing is refreshed before each shot, so a direction changed at runtime turns the
            // sprite and moves the fire point before the fire position is read.
            UpdateFacing();
            if (projectilePrefab == null)
            {
                Debug.LogWarning("Assign a projectile prefab to this emitter.", this);
                return;
            }

            Vector3 firePosition = firePoint != null ? firePoint.position : transform.position;
            var rotation = projectilePrefab.RotationForDirection(direction);
            var shot = Instantiate(projectilePrefab, firePosition, rotation);
            // Normalizing makes speed independent of direction length: (3, 0) gives (7, 0) at
            // default speed, and (0, 0) gives a stationary shot.
            Vector2 velocity = direction.normalized * projectileSpeed;
            shot.Launch(velocity, projectileLifetime);
            // The cue plays at the emitter, not at the fire point.
            GameSession.Instance.Audio.PlayCue(GameSound.Projectile, transform.position);
        }

        void OnDrawGizmosSelected()
        {
            Vector3 firePosition = firePoint != null ? firePoint.position : transform.position;
            Gizmos.color = Color.red;
            // The gizmo shows the firing direction as a 2-unit line from the fire position.
            Gizmos.DrawLine(firePosition, firePosition + (Vector3)direction.normalized * 2f);
            Gizmos.DrawWireSphere(firePosition, 0.15f);
        }
    }
}
