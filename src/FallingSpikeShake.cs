/*
 * Wobbles a falling spike's sprite sideways in a brief rattle each time a per-spike interval of
 * active gameplay has passed, while its hitbox stays in place. The timer only advances while the
 * GameManager is running with gameplay enabled. It is zeroed on each attempt restart, after each
 * rattle and when the component is disabled. Once the spike has triggered or is disabled, the
 * sprite offset is held at zero.
 */
using UnityEngine;
#pragma warning disable SP0001,SP0002,SP0003

namespace EldaVel
{
    /// <summary>Adds a short, wall-independent telegraph before a falling spike's long idle wait.</summary>
    [RequireComponent(typeof(FallingSpike), typeof(SpriteVisualPose))]
    public sealed class FallingSpikeShake : MonoBehaviour
    {
        [Tooltip("Seconds between idle shakes. Each spike picks its own interval when enabled; retry keeps that interval.")] public Vector2 intervalRange = new Vector2(2, 5);
        [Tooltip("Length of each brief rattle, in seconds of active gameplay."), Min(.01f)] public float shakeDuration = .22f;
        [Tooltip("Maximum sideways sprite offset in local units. The hitbox stays still; .04 is less than one 16-PPU pixel."), Min(0)] public float shakeDistance = .04f;
        [Tooltip("Side-to-side vibrations per second during the rattle."), Min(1)] public float shakeFrequency = 6;
        FallingSpike spike; SpriteVisualPose visual; GameManager manager; float interval, elapsed;
        void Awake() { spike = GetComponent<FallingSpike>(); visual = GetComponent<SpriteVisualPose>(); }
        /// <summary>
        /// A reversed range such as (5, 2) still gives 2 to 5 seconds, and the lower bound is never
        /// under .25.
        /// </summary>
        void OnEnable() { var rng = new System.Random(System.Guid.NewGuid().GetHashCode()); float min = Mathf.Max(.25f, Mathf.Min(intervalRange.x, intervalRange.y)), max = Mathf.Max(min, Mathf.Max(intervalRange.x, intervalRange.y)); interval = Mathf.Lerp(min, max, (float)rng.NextDouble()); ResetShake(); Subscribe(); }
        void Start() { Subscribe(); }
        /// <summary>
        /// Start repeats this call in case GameManager.Instance did not exist yet during OnEnable.
        /// </summary>
        void Subscribe() { if (manager || !GameManager.Instance) return; manager = GameManager.Instance; manager.AttemptRestarted += ResetShake; }
        void Update()
        {
            if (spike.HasTriggered || !spike.enabled) { visual.offset = Vector2.zero; return; }
            if (!manager || manager.State != GameState.Running || !manager.GameplayEnabled) return;
            elapsed += Time.deltaTime;
            float local = elapsed - interval;
            if (local < 0) return;
            float duration = Mathf.Max(.01f, shakeDuration);
            if (local >= duration) { ResetShake(); return; }
            // The half-sine envelope starts and ends the rattle at zero offset. With interval 3
            // and duration .22, motion runs from 3 to 3.22 seconds, about 1.3 vibrations at 6 per
            // second.
            float envelope = Mathf.Sin(Mathf.PI * local / duration);
            visual.offset = Vector2.right * (Mathf.Sin(local * shakeFrequency * Mathf.PI * 2) * shakeDistance * envelope);
        }
        void ResetShake() { elapsed = 0; if (visual) visual.offset = Vector2.zero; }
        void OnDisable()
        {
            if (manager) manager.AttemptRestarted -= ResetShake;
            manager = null;
            ResetShake();
        }
    }
}
