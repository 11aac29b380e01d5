/*
 * Turns the flame child about its local Z axis while the block stays fixed. The angle is rebuilt
 * each fixed step from total elapsed time times speed, so it does not drift. Initialize captures
 * the starting rotation once, and ResetActor restores it.
 */
using UnityEngine;

namespace EldaVel
{
    /// <summary>
    /// Rotates a packed Flame child around this block while the block stays still.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public sealed class RotatingFirebar : GameplayActor
    {
        [Tooltip("The flame child to rotate, including its hitbox. The block stays still.")]
        public Transform rotatingFlame;
        [Tooltip("Degrees per second for the flame around this block. 90 takes 4 seconds for a full turn; negative values turn clockwise. Set the starting angle with the flame child rotation.")]
        public float rotationSpeed = 90f;

        Quaternion startingFlameRotation;
        /// <summary>
        /// Stays false when no flame is found, which makes reset and rotation do nothing.
        /// </summary>
        bool flameInitialized;

        public override void Initialize()
        {
            base.Initialize();
            // Repeat calls keep the first captured rotation instead of recording a turned one.
            if (flameInitialized) return;
            if (!rotatingFlame) rotatingFlame = transform.Find("Flame");
            if (rotatingFlame && rotatingFlame != transform)
            {
                startingFlameRotation = rotatingFlame.localRotation;
                flameInitialized = true;
            }
        }

        public override void ResetActor()
        {
            base.ResetActor();
            if (flameInitialized) rotatingFlame.localRotation = startingFlameRotation;
        }

        void FixedUpdate()
        {
            if (!CanMove) return;
            float delta = Time.fixedDeltaTime;
            double before = elapsedTime;
            elapsedTime += delta;
            UpdateAnimation(delta);
            if (!isActiveAndEnabled) return;
            // Uses time before this step: after 2 seconds at 90 degrees per second the flame sits
            // 180 degrees past its start.
            float angle = (float)before * rotationSpeed;
            if (flameInitialized) rotatingFlame.localRotation = startingFlameRotation * Quaternion.Euler(0f, 0f, angle);
        }
    }
}
