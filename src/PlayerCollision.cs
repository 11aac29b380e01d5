/*
 * Handles the player's terrain probing, movement against colliders, and hazard and exit detection,
 * for a PlayerMotor that calls Initialize first. Cast is the shared probe: it box-casts against
 * the terrain layers and keeps the nearest hit that really blocks the move. MoveAxis and the
 * motor's ground and wall probes are built on Cast. ResolveSolidOverlaps pushes the body out of
 * solid geometry before probing. DroppedPlatform and CarriedPlatform are set by the motor and make
 * Cast ignore those colliders.
 */
using UnityEngine;

namespace EldaVel
{
    // Owns every contact-probe and collider-resolution concern of the player (walls,
    // one-way platforms, dropped platforms, hazards, exits, and resolving movement), so
    // PlayerMotor itself reads as state movement logic instead of a collision library.
    [RequireComponent(typeof(BoxCollider2D))]
    public sealed class PlayerCollision : MonoBehaviour
    {
        /// <summary>
        /// Gap kept between the body and whatever it stops against. Casts reach Skin further than
        /// asked, and travel stops Skin short of the hit. Moving 0.1 down onto a floor 0.05 away
        /// casts 0.115, hits at 0.05 and travels 0.035.
        /// </summary>
        const float Skin = .015f;
        /// <summary>
        /// Fixed result buffers for the non-allocating physics queries. A query reports at most as
        /// many results as its buffer holds, so anything past 24 or 32 is not seen.
        /// </summary>
        readonly RaycastHit2D[] hits = new RaycastHit2D[24];
        readonly Collider2D[] overlaps = new Collider2D[24];
        readonly Collider2D[] contactOverlaps = new Collider2D[32];
        readonly RaycastHit2D[] contactHits = new RaycastHit2D[32];
        BoxCollider2D body;
        PlayerMotor player;

        // Platform surfaces the player is deliberately ignoring right now (dropping through a
        // one-way platform, or currently riding a carried platform).
        public Collider2D DroppedPlatform { get; set; }
        public Collider2D CarriedPlatform { get; set; }

        /// <summary>
        /// Taken from the collider's world bounds, so scale and offset are included.
        /// </summary>
        public Vector2 Size => body.bounds.size;
        public Vector2 Center => body.bounds.center;
        public Bounds Bounds => body.bounds;

        /// <summary>
        /// Must run before any probe, because every query reads body and MoveAxis and
        /// ResolveSolidOverlaps write to player.Velocity.
        /// </summary>
        public void Initialize(PlayerMotor owner)
        {
            player = owner;
            body = GetComponent<BoxCollider2D>();
        }

        ContactFilter2D TerrainFilter()
        {
            var filter = new ContactFilter2D();
            // Terrain is layers 6 and 7. Cast treats layer 7 as one-way, and ResolveSolidOverlaps
            // acts only on layer 6.
            filter.SetLayerMask((1 << 6) | (1 << 7));
            filter.useTriggers = false;
            return filter;
        }

        /// <summary>
        /// Returns a default hit with a null collider when nothing blocks, so callers test
        /// hit.collider rather than the distance.
        /// </summary>
        public RaycastHit2D Cast(Vector2 direction, float distance)
        {
            int count = Physics2D.BoxCast(Center, Size, 0, direction, TerrainFilter(), hits,
                distance + Skin);
            // The nearest accepted hit wins, since the cast results are not assumed to be sorted.
            var best = new RaycastHit2D();
            float bestDistance = float.MaxValue;
            for (int i = 0; i < count; i++)
            {
                var hit = hits[i];
                // Skips the player's own collider and any platform the motor is ignoring at the
                // moment.
                if (hit.collider == body || hit.collider == DroppedPlatform ||
                    hit.collider == CarriedPlatform) continue;

                bool oneWay = hit.collider.gameObject.layer == 7;
                if (oneWay)
                {
                    // One-way platforms block only downward moves. Horizontal casts have
                    // direction.y of 0, so they pass through one-way platforms too.
                    if (direction.y >= 0) continue;
                    // The body's bottom must be no more than .045 below the platform top. A body
                    // that rises through from below is not caught on the way back down.
                    if (body.bounds.min.y < hit.collider.bounds.max.y - .045f) continue;
                }
                if (oneWay && hit.distance == 0)
                {
                    // Contacts that already touch use a tighter .001 tolerance, so a body resting
                    // inside the platform's top edge is not stopped.
                    if (body.bounds.min.y < hit.collider.bounds.max.y - .001f) continue;
                }
                if (hit.distance == 0)
                {
                    // Static overlap: accepted when the colliders interpenetrate or their
                    // separation normal points along the move.
                    var penetration = body.Distance(hit.collider);
                    // A moving hit counts only if its normal faces against the move, so surfaces
                    // the body is sliding along or leaving are ignored.
                    if (!penetration.isOverlapped && Vector2.Dot(penetration.normal, direction) <= .001f)
                        continue;
                }
                else if (Vector2.Dot(hit.normal, direction) >= -.001f) continue;
                if (hit.distance < bestDistance)
                {
                    best = hit;
                    bestDistance = hit.distance;
                }
            }
            return best;
        }

        // Pushes the body out of any solid collider it already interpenetrates, removing the
        // part of its velocity that drives into that collider, before probing.
        public void ResolveSolidOverlaps()
        {
            // Runs at most 8 passes, and stops early on a pass that moves nothing. Fixing one
            // overlap can create another, so the loop checks again.
            for (int pass = 0; pass < 8; pass++)
            {
                int count = Physics2D.OverlapBox(Center, Size, 0, TerrainFilter(), overlaps);
                var any = false;
                for (int i = 0; i < count; i++)
                {
                    var collider = overlaps[i];
                    if (collider == body || collider.gameObject.layer != 6) continue;
                    var distance = body.Distance(collider);
                    if (!distance.isValid || !distance.isOverlapped) continue;
                    // The overlap distance is negative, so this shifts the body by its penetration
                    // depth plus Skin along the separation normal.
                    var correction = distance.normal * (distance.distance - Skin);
                    transform.position += (Vector3)correction;
                    var direction = correction.normalized;
                    // Removes only the velocity part that points against the push. Pushed up while
                    // falling at -5, the body gets 0 vertical speed, and sideways speed is kept.
                    var opposingSpeed = Vector2.Dot(player.Velocity, direction);
                    if (opposingSpeed < 0) player.Velocity -= direction * opposingSpeed;
                    // Syncs at once so that the next overlap and distance queries see the
                    // corrected position.
                    Physics2D.SyncTransforms();
                    any = true;
                }
                if (!any) break;
            }
        }

        public void MoveAxis(float distance, bool horizontal)
        {
            // Moves this small are skipped, so a zero velocity never casts.
            if (Mathf.Abs(distance) < .00001f) return;

            var direction = horizontal
                ? new Vector2(Mathf.Sign(distance), 0)
                : new Vector2(0, Mathf.Sign(distance));
            var hit = Cast(direction, Mathf.Abs(distance));
            // Without a hit the body travels the full distance. With a hit it stops Skin short,
            // and never backs up when the hit is already closer than Skin.
            float travel = hit.collider ? Mathf.Max(0, hit.distance - Skin) : Mathf.Abs(distance);
            transform.position += (Vector3)(direction * travel);
            // A blocked move zeroes only this axis's velocity, so hitting a wall keeps the fall
            // speed.
            if (hit.collider)
            {
                var velocity = player.Velocity;
                if (horizontal) velocity.x = 0;
                else velocity.y = 0;
                player.Velocity = velocity;
            }
            Physics2D.SyncTransforms();
        }

        // Hazards are swept from their previous position to the movement resolved this
        // frame and overlapped, so a high-speed body cannot tunnel through a hitbox
        // between fixed steps.
        public void CheckHazardsAndExits(Vector2 previousCenter, GameSession session)
        {
            var hazardFilter = new ContactFilter2D();
            hazardFilter.SetLayerMask(1 << 11);
            hazardFilter.useTriggers = true;
            // The hazard check uses a box shrunk to 90% of the body, so a hazard has to overlap by
            // more than a grazing touch.
            var delta = Center - previousCenter;
            int hazardHits = Physics2D.BoxCast(previousCenter, Size * .90f, 0f, delta.normalized,
                hazardFilter, contactHits, delta.magnitude);
            // Death ends the check, so an exit touched in the same step cannot finish the level.
            if (hazardHits > 0) { session.Die(); return; }
            hazardHits = Physics2D.OverlapBox(Center, Size * .90f, 0, hazardFilter, contactOverlaps);
            if (hazardHits > 0) { session.Die(); return; }

            var exitFilter = new ContactFilter2D();
            exitFilter.SetLayerMask(1 << 12);
            exitFilter.useTriggers = true;
            // Exits use the full body size. The first overlapped collider that has an ExitGate
            // finishes the level and passes on its secret flag.
            int count = Physics2D.OverlapBox(Center, Size, 0, exitFilter, contactOverlaps);
            for (int i = 0; i < count; i++)
            {
                var hit = contactOverlaps[i].GetComponent<ExitGate>();
                if (hit) { session.Finish(hit.secret); return; }
            }
        }
    }
}
