using UnityEngine;

namespace EldaVel
{
    /// <summary>Shows the open door artwork while the character's body overlaps the approach hitbox.</summary>
    public sealed class ExitDoor : MonoBehaviour
    {
        [Tooltip("Larger, non-exit trigger used only to open the door artwork. Resize this child's BoxCollider2D to change the approach distance.")] public BoxCollider2D proximity;
        public SpriteRenderer doorRenderer;
        public Sprite closedSprite, openSprite;
        void OnEnable() { if (doorRenderer && closedSprite) doorRenderer.sprite = closedSprite; }
        /// <summary>Compares real collider geometry once per rendered frame. LateUpdate runs after Unity's physics step and avoids trigger-result timing windows.</summary>
        void LateUpdate()
        {
            var session = GameSession.Instance; var manager = GameManager.Instance;
            if (!session || !session.Player || !manager || !proximity || !doorRenderer) return;
            // In these states the sprite is held as it is, so pausing or dying does not flip the
            // door.
            if (manager.State == GameState.Paused || manager.State == GameState.Dead || manager.State == GameState.Loading) return;
            var body = session.Player.GetComponent<Collider2D>();
            // Physics2D.Distance checks the current geometry directly instead of waiting for
            // trigger callbacks.
            bool opened = body && Physics2D.Distance(proximity, body).isOverlapped;
            doorRenderer.sprite = opened ? openSprite : closedSprite;
        }
    }
}
