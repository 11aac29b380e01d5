// Stand-in for Unity's uGUI graphics, canvas and scrolling (UnityEngine.UI, Canvas, RectTransformUtility), not the real one: values only, no drawing or layout.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100;
        public int sortingOrder { get; set; }
        /// <summary>
        /// An empty body: Unity's call flushes pending layout and graphic rebuilds on all canvases,
        /// while this stub has nothing to flush.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public static class RectTransformUtility
    {
        // Bounds of the child's rect and its children's rects, in the root's local space.
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            RectTransform[] rects = child.GetComponentsInChildren<RectTransform>();
            if (rects.Length == 0 || !root) return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            Vector3[] corners = new Vector3[4];
            foreach (RectTransform rect in rects)
            {
                rect.GetWorldCorners(corners);
                foreach (Vector3 corner in corners)
                {
                    Vector3 p = root.InverseTransformPoint(corner);
                    min = Vector3.Min(min, p); max = Vector3.Max(max, p);
                }
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour { }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor { get; set; } = 1;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        Vector2? lastContentPosition;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        /// <summary>
        /// Only stored: Unity's ScrollRect moves the content by its velocity in LateUpdate while it
        /// is not being dragged, but this LateUpdate never reads it.
        /// </summary>
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public float verticalNormalizedPosition { get => GetNormalized(false); set => SetNormalized(value, false); }
        public Vector2 normalizedPosition
        {
            get => new Vector2(GetNormalized(true), GetNormalized(false));
            set { SetNormalized(value.x, true); SetNormalized(value.y, false); }
        }
        public void StopMovement() => velocity = Vector2.zero;

        // Along one axis, in the view's space: how far the view's min edge is past the content's, and how far it can go.
        bool Measure(bool x, out float offset, out float range)
        {
            offset = range = 0;
            RectTransform view = viewport ? viewport : transform as RectTransform;
            if (!content || !view) return false;
            Bounds bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(view, content);
            Rect rect = view.rect;
            offset = x ? rect.xMin - bounds.min.x : rect.yMin - bounds.min.y;
            range = x ? bounds.size.x - rect.width : bounds.size.y - rect.height;
            return range > 0.001f;
        }

        // 0 = content's left/bottom edge on the view's, 1 = its right/top edge on the view's; content that fits reads as at its start.
        float GetNormalized(bool x) => Measure(x, out float offset, out float range) ? offset / range : x ? 0 : 1;

        void SetNormalized(float value, bool x)
        {
            if (!Measure(x, out float offset, out float range)) return;
            float shift = offset - value * range;
            content.anchoredPosition += x ? new Vector2(shift, 0) : new Vector2(0, shift);
        }

        void LateUpdate()
        {
            if (!content) return;
            Vector2 position = content.anchoredPosition;
            if (lastContentPosition == position) return;
            bool first = lastContentPosition == null;
            lastContentPosition = position;
            if (!first) onValueChanged.Invoke(normalizedPosition);
        }
    }
}
