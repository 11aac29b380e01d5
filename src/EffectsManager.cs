/*
 * Spawns short-lived TransientEffect children for particle bursts and player afterimages. Every
 * such child is destroyed when the GameManager reports an attempt restart or when this component
 * is disabled. Configure supplies the manager and may load the prefab. Subscription happens from
 * Configure or OnEnable, whichever runs once both a manager and an enabled component exist.
 */
using UnityEngine;

namespace EldaVel
{
    /// <summary>Visual-only sprite embers and afterimages, cleared when an attempt restarts.</summary>
    public sealed class EffectsManager : MonoBehaviour
    {
        public TransientEffect effectPrefab;
        /// <summary>Square visual-only pixel reused for embers and afterimages.</summary>
        public Sprite pixel;
        [Min(0)] public float intensity = 1;
        public Color deathColor = new Color(1, .25f, .32f), movementColor = new Color(1, .87f, .3f), afterimageColor = new Color(1, .86f, .27f, .42f);
        GameManager gameManager; bool subscribed;
        public void Configure(GameManager manager) {
            gameManager = manager; if (!effectPrefab) effectPrefab = Resources.Load<TransientEffect>("EldaVelTransientEffect");
            Subscribe();
        }
        void OnEnable(){ Subscribe(); }
        /// <summary>
        /// The subscribed flag keeps the handler from being added twice when both OnEnable and
        /// Configure reach here.
        /// </summary>
        void Subscribe(){ if (subscribed || !gameManager || !isActiveAndEnabled) return; gameManager.AttemptRestarted += Clear; subscribed = true; }
        void OnDisable() { if (subscribed && gameManager) gameManager.AttemptRestarted -= Clear; subscribed = false; Clear(); }
        public void Burst(Vector2 position, int count, bool death)
        {
            // Truncates toward zero, so count 5 at intensity .5 gives 2 particles, and intensity 0
            // spawns none.
            int totalParticles = (int)(count * intensity);
            for (int index = 0; index < totalParticles; index++)
            {
                // Each index turns the direction by a fixed angle, so successive particles spread
                // around the circle. Speed cycles from 2 to 6 by index % 5, and lifetime from .2
                // to .35 by index % 4.
                float angle = index * 2.39996f;
                Vector2 velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * (2 + index % 5);
                Spawn(position, pixel, death ? deathColor : movementColor, velocity, .2f + index % 4 * .05f, Vector3.one * .13f);
            }
        }
        public void Afterimage(PlayerMotor player)
        {
            Spawn(player.Position, player.GetComponent<SpriteRenderer>().sprite, afterimageColor, Vector2.zero, .17f, Vector3.one);
        }
        void Spawn(Vector2 position, Sprite sprite, Color color, Vector2 velocity, float lifetime, Vector3 scale)
        {
            if (!isActiveAndEnabled || !effectPrefab) return;
            var effect = Instantiate(effectPrefab, position, Quaternion.identity, transform); effect.transform.localScale = scale; effect.Initialize(gameManager, sprite, color, velocity, lifetime);
        }
        public void Clear()
        {
            var effects = GetComponentsInChildren<TransientEffect>(true);
            // Deactivating first hides each effect at once, since Destroy only takes effect later
            // in the frame.
            foreach (var effect in effects) { effect.gameObject.SetActive(false); Destroy(effect.gameObject); }
        }
    }
}
