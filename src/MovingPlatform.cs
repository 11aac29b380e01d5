/*
 * Moves a platform through path points, offset from origin, at constant speed, pausing for
 * waitAtPoint at each arrival. Closed loops wrap from the last point back to the first; open paths
 * reverse at either end. Delta holds this step's displacement.
 */
using UnityEngine;

namespace EldaVel
{
    public sealed class MovingPlatform : AttemptActor
    {
        /// <summary>Whether the platform is moving or pausing at a path point.</summary>
        public enum TravelState { Traveling, Waiting }
        public TravelState State { get; private set; } = TravelState.Traveling;

        public Vector2[] path = { Vector2.zero, new(4, 0) };
        public float speed = 3f;
        public float waitAtPoint = .25f;
        public bool closedLoop;
        int target;
        int direction;
        float wait;
        public Vector2 Delta { get; private set; }

        /// <summary>
        /// Places the platform on path[0], heading forward to index 1.
        /// </summary>
        public override void ResetActor() { base.ResetActor(); target = 1; direction = 1; wait = 0; Delta = Vector2.zero; State = TravelState.Traveling; if (path.Length > 0) transform.position = origin + (Vector3)path[0]; }
        public override void Tick(float dt, double clock)
        {
            Delta = Vector2.zero;
            // With fewer than two points the platform never moves and Delta stays zero.
            if (path.Length < 2) return;
            // The wait only pauses on arrival at a point; travel resumes as soon
            // as it runs out.
            if (State == TravelState.Waiting)
            {
                wait -= dt;
                if (wait > 0) return;
                State = TravelState.Traveling;
            }
            var before = transform.position;
            var dest = origin + (Vector3)path[target];
            transform.position = Vector3.MoveTowards(before, dest, speed * dt);
            Delta = transform.position - before;
            // On arrival the platform waits for waitAtPoint before heading to the next point.
            if (Vector3.Distance(transform.position, dest) < .001f)
            {
                State = TravelState.Waiting;
                wait = waitAtPoint;
                // A closed 3-point path targets 1, 2, 0, 1, and so on.
                if (closedLoop) target = (target + 1) % path.Length;
                else
                {
                    // An open 3-point path targets 1, 2, 1, 0, 1: direction flips at either end
                    // before stepping.
                    if (target == path.Length - 1) direction = -1;
                    if (target == 0) direction = 1;
                    target += direction;
                }
            }
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            var start = Application.isPlaying ? origin : transform.position;
            for (int i = 0; i < path.Length; i++)
            {
                Gizmos.DrawWireSphere(start + (Vector3)path[i], .18f);
                if (i > 0) Gizmos.DrawLine(start + (Vector3)path[i - 1], start + (Vector3)path[i]);
            }
        }
    }
}
