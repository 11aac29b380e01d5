/*
 * Keeps a firebar's ember particles and trail lined up with its flame hitbox every frame, sizing
 * both from the hitbox's world-space length. The embers are advanced by hand only while the
 * GameManager is running with gameplay enabled, so they freeze whenever gameplay stops. They are
 * cleared and restarted on each attempt restart.
 */
using UnityEngine;

namespace EldaVel
{
    /// <summary>Visual-only simulated embers and Unity's standard trail around a firebar's existing lethal hitbox.</summary>
    public sealed class FirebarEffects : MonoBehaviour
    {
        [Tooltip("Flame hitbox used to position the effects. Resizing the flame updates the ember emission area automatically.")] public BoxCollider2D flameHitbox;
        [Tooltip("Visual-only child containing the ember particles. The standard Trail Renderer is on a separate child.")] public Transform effectTip;
        [Tooltip("Small square embers across the whole flame. Edit size, color and lifetime on this Particle System.")] public ParticleSystem embers;
        [Tooltip("Standard Unity Trail Renderer centered on the flame; its width follows flame length.")] public TrailRenderer flameTrail;
        [Tooltip("Embers emitted per second per unit of flame length. Higher values leave a denser wake as the bar spins."), Min(0)] public float embersPerUnit = 18;
        GameManager manager;

        void OnEnable() { Subscribe(); }
        void Start() { Subscribe(); ResetEffects(); }
        void Subscribe()
        {
            if (manager || !GameManager.Instance) return;
            manager = GameManager.Instance;
            manager.AttemptRestarted += ResetEffects;
        }
        void PositionTip()
        {
            if (!flameHitbox || !effectTip) return;
            // The box offset is the hitbox centre, so adding half its height puts the tip at the
            // centre of the box's top edge, in the hitbox's local space.
            var localCenter = flameHitbox.offset + Vector2.up * flameHitbox.size.y * .5f;
            effectTip.position = flameHitbox.transform.TransformPoint(localCenter);
            if (flameTrail)
            {
                flameTrail.transform.position = flameHitbox.transform.TransformPoint(flameHitbox.offset);
                // Width is the hitbox height measured in world units, so any parent scaling is
                // included.
                flameTrail.widthMultiplier = flameHitbox.transform.TransformVector(Vector3.up * flameHitbox.size.y).magnitude;
            }
            if (!embers) return;
            var shape = embers.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.position = embers.transform.InverseTransformPoint(flameHitbox.transform.TransformPoint(flameHitbox.offset));
            // Both axes are converted from hitbox space through world space into the particle
            // system's space. This makes the emission box match the flame whatever the scales of
            // the two transforms. Z is 0, giving a flat box.
            Vector3 widthAxis = embers.transform.InverseTransformVector(flameHitbox.transform.TransformVector(Vector3.right * flameHitbox.size.x));
            Vector3 lengthAxis = embers.transform.InverseTransformVector(flameHitbox.transform.TransformVector(Vector3.up * flameHitbox.size.y));
            shape.scale = new Vector3(widthAxis.magnitude, lengthAxis.magnitude, 0);
            var emission = embers.emission;
            float worldLength = flameHitbox.transform.TransformVector(Vector3.up * flameHitbox.size.y).magnitude;
            // For example, 18 embers per unit on a flame 3 world units long emits 54 per second.
            emission.rateOverTime = embersPerUnit * worldLength;
        }
        void LateUpdate()
        {
            PositionTip();
            if (embers && manager && manager.State == GameState.Running && manager.GameplayEnabled)
                embers.Simulate(Time.deltaTime, false, false, false);
        }
        /// <summary>
        /// Clearing, playing and then pausing leaves the system empty and paused, so only the
        /// Simulate calls in LateUpdate move it forward.
        /// </summary>
        void ResetEffects() { PositionTip(); if (embers) { embers.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear); embers.Play(false); embers.Pause(false); } }
        void OnDisable()
        {
            if (manager) manager.AttemptRestarted -= ResetEffects;
            manager = null;
            if (embers) embers.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }
}
