/*
 * Draws an object's sprite through a child SpriteRenderer, so scale and offset can change the
 * picture without touching the real transform or collider. The source renderer is kept hidden with
 * forceRenderingOff. Each LateUpdate copies its sprite, color, flip, sorting and mask settings to
 * the child, then applies scale, offset and any FixedStepVisualMotion offset. Other scripts write
 * scale, offset and anchorFeet.
 */
using UnityEngine;

namespace EldaVel
{
    [RequireComponent(typeof(SpriteRenderer))]
    [DefaultExecutionOrder(300)]
    /// <summary>Non-gameplay visual transform for generic objects and the player.</summary>
    public sealed class SpriteVisualPose:MonoBehaviour
    {
        [System.NonSerialized]public Vector2 scale=Vector2.one;
        [System.NonSerialized]public Vector2 offset;
        [System.NonSerialized]public bool anchorFeet;
        private SpriteRenderer source,display;
        private bool wasHidden;
        private FixedStepVisualMotion motion;

        private void Awake()
        {
            source=GetComponent<SpriteRenderer>();
            motion=GetComponent<FixedStepVisualMotion>();
            // wasHidden records whether the source was already forced off; it keeps the child
            // hidden for such objects and lets OnDisable restore the flag.
            wasHidden=source.forceRenderingOff;
            var visualObject=new GameObject("Animated Sprite (visual only)");
            visualObject.layer=gameObject.layer;
            visualObject.transform.SetParent(transform,false);
            display=visualObject.AddComponent<SpriteRenderer>();
        }

        /// <summary>
        /// The child stays disabled until LateUpdate copies the source settings into it.
        /// </summary>
        private void OnEnable(){source.forceRenderingOff=true;display.enabled=false;}

        private void Start()
        {
            motion=GetComponent<FixedStepVisualMotion>();
        }

        private void LateUpdate()
        {
            source.forceRenderingOff=true;
            display.sprite=source.sprite;display.sharedMaterial=source.sharedMaterial;display.color=source.color;
            display.flipX=source.flipX;display.flipY=source.flipY;display.sortingLayerID=source.sortingLayerID;
            display.sortingOrder=source.sortingOrder;display.maskInteraction=source.maskInteraction;
            display.enabled=source.enabled&&!wasHidden;
            display.transform.localScale=new Vector3(scale.x,scale.y,1f);
            var renderedOffset=offset;
            // With anchorFeet, the child is shifted so the sprite's bottom edge stays in place
            // under vertical scaling. Example: bounds min y of -0.5 and scale y of 0.8 add -0.5 ×
            // 0.2 = -0.1, moving the scaled bottom from -0.4 back to -0.5.
            if(anchorFeet&&source.sprite)renderedOffset.y+=source.sprite.bounds.min.y*(1f-scale.y);
            display.transform.localPosition=renderedOffset;
            // The motion offset is added in world space, after the local position has been set.
            if(motion)display.transform.position+=motion.Offset;
        }

        public void ResetPose(){scale=Vector2.one;offset=Vector2.zero;}
        private void OnDisable(){ResetPose();if(source)source.forceRenderingOff=wasHidden;if(display)display.enabled=false;}
        private void OnDestroy(){if(display)Destroy(display.gameObject);}
    }
}
