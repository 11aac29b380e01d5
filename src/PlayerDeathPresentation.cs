/*
 * Creates a temporary sprite copy of the player and moves it in a jump-and-fall arc on the
 * unscaled clock, so it still plays while time scale is zero. Begin builds the copy, Update
 * advances it, and ResetPresentation destroys it. ResetPresentation also runs on disable and when
 * the dead state is left. When duration runs out, the death menu opens, but only if the game is
 * still in the Dead state.
 */
using UnityEngine;

namespace EldaVel
{
    // The player body owns its death state and presentation. It spawns a sprite copy rather
    // than moving the body, plays the optional Animator, and opens the death menu when the
    // presentation ends. The visual rises first, then falls with gravity; it runs on the
    // unscaled frame clock.
    public sealed class PlayerDeathPresentation : MonoBehaviour
    {
        [Min(.2f)] public float duration = 1.25f;
        [Min(0f)] public float jumpSpeed = 9f;
        [Min(1f)] public float gravity = 32f;
        [Tooltip("Optional Animator controller for your death animation. Its default state should play the death clip.")]
        public RuntimeAnimatorController deathAnimator;

        GameObject deathVisual;
        float elapsed;
        Vector3 start;

        public bool IsPlaying => deathVisual != null;

        public void Begin()
        {
            // Clears any earlier copy first, so calling Begin twice never leaves two visuals.
            ResetPresentation();
            var bodyRenderer = GetComponent<SpriteRenderer>();
            deathVisual = new GameObject("Death Visual");
            // The copy is a child of the player, but Tick sets its world position directly, so the
            // parent's later movement does not move it.
            deathVisual.transform.SetParent(transform, false);
            var visual = deathVisual.AddComponent<SpriteRenderer>();
            visual.sprite = bodyRenderer.sprite; visual.sharedMaterial = bodyRenderer.sharedMaterial;
            visual.color = bodyRenderer.color; visual.flipX = bodyRenderer.flipX;
            visual.flipY = bodyRenderer.flipY; visual.sortingLayerID = bodyRenderer.sortingLayerID;
            // One sorting order above the body, so the copy draws in front of it.
            visual.sortingOrder = bodyRenderer.sortingOrder + 1;
            if (deathAnimator)
            {
                var animator = deathVisual.AddComponent<Animator>();
                animator.runtimeAnimatorController = deathAnimator;
                // Uses unscaled time to match Tick, so the clip keeps playing while the game is
                // paused.
                animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            }
            start = transform.position; elapsed = 0;
        }

        void Update() => Tick(Time.unscaledDeltaTime);

        void Tick(float deltaTime)
        {
            if (!IsPlaying) return;
            elapsed += deltaTime;
            // Height is start plus jumpSpeed*t - gravity*t*t/2. With the defaults of 9 and 32, the
            // copy peaks about 1.27 units up at t of about 0.28. At t = 1.25 it is 13.75 units
            // below the start.
            deathVisual.transform.position = start + Vector3.up *
                (jumpSpeed * elapsed - .5f * gravity * elapsed * elapsed);
            if (elapsed < duration) return;

            ResetPresentation();
            // The menu opens only while the game is still Dead. If the state changed during the
            // animation, the copy is removed and no menu opens.
            if (GameManager.Instance && GameManager.Instance.State == GameState.Dead) GameSession.Instance.Menu.Death();
        }

        public void ResetPresentation()
        {
            if (deathVisual)
            {
                // Hidden at once, because Destroy takes effect only at the end of the frame.
                deathVisual.SetActive(false);
                Destroy(deathVisual);
            }
            deathVisual = null;
        }

        void OnDisable() => ResetPresentation();
    }
}
