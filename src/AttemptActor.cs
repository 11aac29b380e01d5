/*
 * Defines actors that the session steps once per fixed physics step, plus Hazard, whose kinds set
 * their pose from the attempt clock or from a per-actor phase timer. Initialize captures the
 * authored pose and takes over this actor's own animators. ResetActor rewinds those animators and
 * restores the pose, and TickAnimation then Tick advance one step. Patrolling, jumping, rotating
 * and wall kinds are pure functions of the clock, so a restart replays them exactly. FallingSpike
 * and ProjectileEmitter keep state in phase and State, which ResetActor clears. Initialize must
 * run before ResetActor, because the pose fields are meaningless until it has captured them.
 */
using System.Linq;
using UnityEngine;

namespace EldaVel
{
    public abstract class AttemptActor : MonoBehaviour
    {
        protected Vector3 origin;
        protected Quaternion initialRotation;
        /// <summary>
        /// Starts empty so ResetActor and TickAnimation loop over nothing if they run before
        /// Initialize.
        /// </summary>
        Animator[] attemptAnimators = System.Array.Empty<Animator>();

        public abstract void Tick(float dt, double clock);

        public virtual void Initialize()
        {
            origin = transform.position;
            initialRotation = transform.rotation;
            // The parent check drops animators that belong to a nested AttemptActor, so each
            // animator is stepped by exactly one actor.
            attemptAnimators = GetComponentsInChildren<Animator>(true)
                .Where(a => a.enabled && a.runtimeAnimatorController && a.GetComponentInParent<AttemptActor>() == this)
                .ToArray();
            // Gameplay owns the animation clock: these animators are stepped by the
            // attempt, so every attempt animates identically.
            foreach (var a in attemptAnimators) { a.cullingMode = AnimatorCullingMode.AlwaysAnimate; a.enabled = false; }
        }

        public virtual void ResetActor()
        {
            // Rebind followed by Update(0) puts each animator back at the start of its default
            // state; the null test skips animators destroyed since Initialize.
            foreach (var a in attemptAnimators)
                if (a) { a.Rebind(); a.Update(0); }
            transform.SetPositionAndRotation(origin, initialRotation);
        }
        public void TickAnimation(float dt)
        {
            // Animators on inactive objects are skipped, so they do not advance while hidden.
            foreach (var a in attemptAnimators) if (a && a.gameObject.activeInHierarchy) a.Update(dt);
        }
    }

    public sealed class Hazard : AttemptActor
    {
        public enum Kind { Spikes, FallingSpike, Walker, Jumper, Flyer, PitJumper, Firebar, ProjectileEmitter, SpikeWall, KillZone }
        public enum ActorState { Waiting, Patrolling, Jumping, Falling, Traveling }

        public Kind kind;
        public ActorState State { get; private set; } = ActorState.Waiting;
        public Vector2 endpoint = new(4, 0);
        public Vector2 direction = Vector2.right;
        public float speed = 2f;
        public float period = 2f;
        public float height = 3f;
        public float delay = 0.3f;
        public float rotationSpeed = 90f;
        public float triggerWidth = 3f;

        /// <summary>
        /// Seconds since the last reset, or since a FallingSpike triggered or an emitter fired,
        /// since both of those events zero it.
        /// </summary>
        float phase;

        public override void ResetActor()
        {
            base.ResetActor();
            phase = 0;
            State = ActorState.Waiting;
            GetComponent<PitJumperTrail>()?.ResetTrail();
        }

        public override void Tick(float dt, double clock)
        {
            // phase advances every step for every kind, even kinds that never read it.
            phase += dt;
            switch (kind)
            {
                case Kind.Walker:
                case Kind.Jumper:
                case Kind.Flyer:
                    State = ActorState.Patrolling;
                    float length = endpoint.magnitude;
                    // PingPong bounces clock*speed between 0 and length, and the division gives a
                    // 0..1 fraction along endpoint. With length 4, speed 2 and clock 3,
                    // PingPong(6, 4) = 2, so t = 0.5. A near-zero endpoint pins t to 0 and so
                    // avoids dividing by zero.
                    float t = length < 0.001f ? 0f : Mathf.PingPong((float)clock * speed, length) / length;
                    var p = origin + (Vector3)(endpoint * t);
                    if (kind == Kind.Jumper)
                    {
                        // cycle runs from 0 to 1 over each period, which is clamped to at least
                        // 0.2 s. 4·height·c·(1−c) is a parabola that peaks at height when c = 0.5;
                        // with height 3 that is 4·3·0.5·0.5 = 3.
                        float cycle = Mathf.Repeat((float)clock, Mathf.Max(.2f, period)) / Mathf.Max(.2f, period);
                        p.y += 4 * height * cycle * (1 - cycle);
                        State = ActorState.Jumping;
                    }
                    transform.position = p;
                    break;
                case Kind.PitJumper:
                {
                    // Jump cycle: the launch cue plays at the start of each cycle.
                    float cycle = Mathf.Max(.2f, period);
                    // Plays the cue at clock 0, or when clock and clock − dt fall in different
                    // cycles, meaning a boundary was crossed this step. With period 2 and dt 1/60,
                    // clock 2.0 floors to 1 while 1.983 floors to 0.
                    if (clock == 0 || Mathf.Floor((float)clock / cycle) != Mathf.Floor(((float)clock - dt) / cycle))
                        GameSession.Instance.Juice.PlayCue(GameSound.PitLaunch, transform.position);
                    State = ActorState.Jumping;
                    float c = Mathf.Repeat((float)clock, cycle) / cycle;
                    // The arc is vertical only: unlike Jumper there is no travel along endpoint.
                    transform.position = origin + Vector3.up * (4 * height * c * (1 - c));
                    break;
                }
                case Kind.Firebar:
                    State = ActorState.Traveling;
                    // Spins about z from the authored rotation at rotationSpeed degrees per second
                    // of clock.
                    transform.rotation = initialRotation * Quaternion.Euler(0, 0, (float)clock * rotationSpeed);
                    break;
                case Kind.FallingSpike:
                    // Triggers once, when the player is below origin and within half of
                    // triggerWidth of it horizontally. State then stays Falling until reset, so
                    // the check is not repeated.
                    if (State == ActorState.Waiting && Mathf.Abs(GameSession.Instance.Player.Position.x - origin.x) < triggerWidth * .5f && GameSession.Instance.Player.Position.y < origin.y)
                    {
                        State = ActorState.Falling;
                        phase = 0;
                        GameSession.Instance.Juice.PlayCue(GameSound.FallingSpike, transform.position);
                    }
                    // phase was zeroed at the trigger, so the spike hangs for delay seconds before
                    // moving down at speed.
                    if (State == ActorState.Falling && phase > delay) transform.position += Vector3.down * speed * dt;
                    break;
                case Kind.SpikeWall:
                    // The position is computed from the clock rather than accumulated. The wall
                    // therefore sits at origin until delay and then advances at speed along
                    // direction.
                    if (clock > delay)
                    { State = ActorState.Traveling; transform.position = origin + (Vector3)(direction.normalized * (float)(clock - delay) * speed); }
                    break;
                case Kind.ProjectileEmitter:
                    // phase counts from the last shot or reset, so the first shot needs both clock
                    // ≥ delay and a full period since reset. height is passed as the projectile's
                    // lifetime.
                    if (clock >= delay && phase >= period)
                    { phase = 0; State = ActorState.Traveling; GameSession.Instance.Juice.PlayCue(GameSound.Projectile, transform.position); GameSession.Instance.SpawnProjectile(transform.position, direction.normalized * speed, height); }
                    break;
            }
            if (kind == Kind.PitJumper) GetComponent<PitJumperTrail>()?.Advance(dt);
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            // Outside play mode origin has not been captured, so the gizmo follows the live
            // transform.
            var origin = Application.isPlaying ? this.origin : transform.position;
            if (kind == Kind.Walker || kind == Kind.Jumper || kind == Kind.Flyer)
            { Gizmos.DrawLine(origin, origin + (Vector3)endpoint); Gizmos.DrawWireSphere(origin + (Vector3)endpoint, .3f); }
            // The box is triggerWidth wide, matching the horizontal trigger test; its 4-unit depth
            // is drawn only, since the code tests only that the player is below origin.
            if (kind == Kind.FallingSpike) Gizmos.DrawWireCube(origin + Vector3.down * 2f, new Vector3(triggerWidth, 4f, 0));
        }
    }
}
