/*
 * Lays three tiled sprite renderers (left end, centre, right end) along the top edge of the
 * BoxCollider2D in every LateUpdate, including in the editor. Each piece's scale and position are
 * divided by the parent's lossy scale, so widths are in world units. On a moving platform in play
 * mode, it adds a FixedStepVisualMotion if one is missing and shifts the pieces by its Offset. The
 * parent sprite is hidden, and its color and sorting are copied onto the pieces.
 */
using UnityEngine;

namespace EldaVel
{
    /// <summary>
    /// Stretches three counter-scaled tiles to exactly cover the platform collider.
    /// It is editor-time and non-uniform-scale safe, and has no effect on gameplay.
    /// </summary>
    [ExecuteAlways, RequireComponent(typeof(BoxCollider2D))]
    public sealed class OneWayPlatformVisual : MonoBehaviour
    {
        public SpriteRenderer left, center, right;
        FixedStepVisualMotion motion;
        void Start()
        {
            if (!Application.isPlaying || !GetComponent<MovingPlatformController>()) return;
            motion = GetComponent<FixedStepVisualMotion>();
            if (!motion) motion = gameObject.AddComponent<FixedStepVisualMotion>();
        }
        void LateUpdate() => Refresh();

        public void Refresh()
        {
            if (!left || !center || !right) return;
            BoxCollider2D box = GetComponent<BoxCollider2D>();
            Vector3 lossy = transform.lossyScale;
            float sx = Mathf.Abs(lossy.x), sy = Mathf.Abs(lossy.y);
            // A near-zero scale would make the 1 / scale counter-scaling explode, so layout is
            // skipped.
            if (sx < .0001f || sy < .0001f) return;
            float width = box.size.x * sx;
            // End caps are 1 unit wide but shrink to half of a narrow platform. Example: width 5
            // gives 1, 3 and 1; width 1.5 gives 0.75, 0 and 0.75.
            float endWidth = Mathf.Min(1f, width * .5f);
            // Left and top edges of the collider, in scaled units relative to the transform.
            float localLeft = (box.offset.x - box.size.x * .5f) * sx;
            float localTop = (box.offset.y + box.size.y * .5f) * sy;
            Place(left, localLeft, localTop, endWidth, sx, sy);
            Place(center, localLeft + endWidth, localTop, Mathf.Max(0, width - endWidth * 2), sx, sy);
            Place(right, localLeft + width - endWidth, localTop, endWidth, sx, sy);
            if (Application.isPlaying && motion)
            {
                left.transform.position += motion.Offset;
                center.transform.position += motion.Offset;
                right.transform.position += motion.Offset;
            }
            // Hide the parent sprite and copy its color and sorting to the pieces.
            SpriteRenderer self = GetComponent<SpriteRenderer>();
            if (self)
            {
                self.enabled = false;
                foreach (SpriteRenderer piece in new[] { left, center, right })
                {
                    piece.color = self.color;
                    piece.sortingLayerID = self.sortingLayerID;
                    piece.sortingOrder = self.sortingOrder;
                }
            }
        }

        static void Place(SpriteRenderer piece, float x, float top, float width, float sx, float sy)
        {
            // A piece of zero width, such as the centre of a narrow platform, is hidden. Its size
            // is still floored at 0.001.
            piece.enabled = width > .0001f;
            piece.transform.localScale = new Vector3(1f / sx, 1f / sy, 1);
            // Dividing by sx and sy undoes the parent scale, so x and top minus one unit land at
            // those world-unit distances from the parent.
            piece.transform.localPosition = new Vector3(x / sx, (top - 1f) / sy, 0);
            piece.drawMode = SpriteDrawMode.Tiled;
            piece.tileMode = SpriteTileMode.Continuous;
            piece.size = new Vector2(Mathf.Max(.001f, width), 1);
        }
    }
}
