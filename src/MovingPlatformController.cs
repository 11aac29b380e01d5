/*
 * Moves the platform in FixedUpdate from its base origin toward one route point at a time at a
 * fixed speed, waiting waitAtPoint seconds after each arrival. Each step's displacement is stored
 * in Delta, which is zeroed at the start of every step and on disable. Closed loops wrap the
 * target index, while open routes reverse at the ends. ResetActor returns the platform to the
 * first point, heading for the second. The -100 execution order runs these steps before scripts at
 * the default order.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace EldaVel
{
    /// <summary>
    /// Moves a platform along its authored route, waits briefly at each
    /// endpoint, and exposes the movement of each fixed step as Delta.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public sealed class MovingPlatformController : GameplayActor
    {
        public enum TravelState { Traveling, Waiting }

        [Header("Route")]
        [Tooltip("Route points are distances from the placed position, in world units, not absolute scene coordinates. Usually start with (0, 0), then (4, 0) for 4 units right. Needs at least two points; retry places it at the first point.")]
        public Vector2[] path = { Vector2.zero, new Vector2(4, 0) };
        [Tooltip("Enabled: travel directly from the last point back to the first, then repeat. Disabled: retrace the route in reverse at each end.")]
        public bool closedLoop;

        [Header("Movement")]
        [Tooltip("Travel speed in world units per second. Set to 0 to stop movement. Riders are carried automatically.")]
        [Min(0)] public float speed = 3;
        [Tooltip("Seconds to wait on reaching each route point. Set to 0 for no timed wait. There is no initial wait at the first point; pausing freezes a wait in progress.")]
        [Min(0)] public float waitAtPoint = .25f;

        int targetIndex;
        /// <summary>
        /// Either +1 or -1; it is read only on open routes.
        /// </summary>
        int routeDirection;
        float remainingWait;
        public TravelState State { get; private set; }
        public Vector2 Delta { get; private set; }
        public override void ResetActor()
        {
            base.ResetActor();
            targetIndex = 1;
            routeDirection = 1;
            remainingWait = 0;
            Delta = Vector2.zero;
            State = TravelState.Traveling;
            // Placement needs only one point, but movement in FixedUpdate needs at least two.
            if (path != null && path.Length > 0) transform.position = origin + (Vector3)path[0];
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Delta = Vector2.zero;
        }

        void FixedUpdate()
        {
            // Cleared first, so a step without movement, including blocked and waiting steps,
            // reports no displacement.
            Delta = Vector2.zero;
            if (!CanMove) return;
            float deltaTime = Time.fixedDeltaTime;
            UpdateAnimation(deltaTime);
            if (path == null || path.Length < 2) return;
            // Keeps the index valid if path holds fewer points than targetIndex assumes, for
            // example after the array shrinks at runtime.
            if (targetIndex >= path.Length) targetIndex = path.Length - 1;
            if (State == TravelState.Waiting)
            {
                remainingWait -= deltaTime;
                // Time left over when a wait ends is not carried forward: the step that ends the
                // wait still moves a full speed times deltaTime.
                if (remainingWait > 0) return;
                State = TravelState.Traveling;
            }
            MoveTowardDestination(deltaTime);
        }

        void MoveTowardDestination(float deltaTime)
        {
            Vector3 before = transform.position;
            Vector3 destination = origin + (Vector3)path[targetIndex];
            // MoveTowards stops exactly at the destination rather than overshooting. Example:
            // speed 3 with a 0.02 s step moves 0.06 units per step.
            transform.position = Vector3.MoveTowards(before, destination, speed * deltaTime);
            Delta = transform.position - before;
            // On arrival the next target is chosen at once. With waitAtPoint set to 0, the next
            // step's countdown goes negative immediately and travel resumes with no pause.
            if (Vector3.Distance(transform.position, destination) < .001f)
            {
                State = TravelState.Waiting;
                remainingWait = waitAtPoint;
                ChooseNextDestination();
            }
        }

        // Loops continue in one direction. A return route walks back along the
        // authored points instead of jumping off the final point.
        void ChooseNextDestination()
        {
            // With 3 points, a closed loop targets 1, 2, 0, 1 and so on.
            if (closedLoop) { targetIndex = (targetIndex + 1) % path.Length; return; }
            // With 3 points, an open route targets 1, 2, then flips to 1, 0, then flips again to
            // 1.
            if (targetIndex == path.Length - 1) routeDirection = -1;
            if (targetIndex == 0) routeDirection = 1;
            targetIndex += routeDirection;
        }

        void OnDrawGizmosSelected()
        {
            if (path == null) return;
            // Outside play mode, the route is drawn from the current position instead of origin.
            Vector3 routeOrigin = Application.isPlaying ? origin : transform.position;
            Gizmos.color = Color.cyan;
            for (int i = 0; i < path.Length; i++)
            {
                Gizmos.DrawWireSphere(routeOrigin + (Vector3)path[i], .18f);
                if (i > 0) Gizmos.DrawLine(routeOrigin + (Vector3)path[i - 1], routeOrigin + (Vector3)path[i]);
            }
            if (closedLoop && path.Length > 1)
                Gizmos.DrawLine(routeOrigin + (Vector3)path[path.Length - 1], routeOrigin + (Vector3)path[0]);
        }
    }
}
