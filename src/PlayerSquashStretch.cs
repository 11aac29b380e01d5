/*
 * Gives the player a brief visual squash or stretch on jump and landing by writing a scale into
 * SpriteVisualPose, then easing it back to (1, 1). Jump and Land set the starting pose. Update
 * eases it only while the GameManager reports Running with gameplay enabled, so the pose holds
 * during a pause. Restarts, and any state other than Running or Paused, reset the pose.
 */
using UnityEngine;

namespace EldaVel
{
    [RequireComponent(typeof(SpriteVisualPose))]
    [DefaultExecutionOrder(200)]
    /// <summary>Temporary visual-only deformation. Gameplay position and collider bounds remain unchanged.</summary>
    public sealed class PlayerSquashStretch:MonoBehaviour
    {
        [Tooltip("Visual width/height immediately after a jump, including wall jumps. Does not scale the collider.")]
        public Vector2 jumpStretch=new(.84f,1.18f);
        [Tooltip("Visual width/height on landing. Feet stay anchored to the ground.")]
        public Vector2 landingSquash=new(1.2f,.8f);
        [Min(.01f)]public float jumpRecovery=.18f;
        [Min(.01f)]public float landingRecovery=.2f;

        private SpriteVisualPose visual;
        private float elapsed,duration;
        private Vector2 startingScale=Vector2.one;
        private GameManager manager;

        private void Awake(){visual=GetComponent<SpriteVisualPose>();visual.anchorFeet=true;}
        private void OnEnable()=>Subscribe(); private void Start()=>Subscribe();

        private void Subscribe()
        {
            if(manager||!GameManager.Instance)return;
            manager=GameManager.Instance;manager.AttemptRestarted+=ResetPose;manager.StateChanged+=OnStateChanged;
        }

        private void OnStateChanged(GameState state){if(state!=GameState.Running&&state!=GameState.Paused)ResetPose();}
        public void Jump()=>Begin(jumpStretch,jumpRecovery);
        public void Land()=>Begin(landingSquash,landingRecovery);

        private void Begin(Vector2 pose,float recovery)
        {
            // Clamping recovery to at least 0.01 keeps the division in Update away from zero; a
            // duration above zero is also what switches the easing on.
            startingScale=pose;duration=Mathf.Max(.01f,recovery);elapsed=0f;
            visual.scale=pose;
        }

        private void Update()
        {
            if(!manager||manager.State!=GameState.Running||!manager.GameplayEnabled||duration<=0f)return;
            elapsed+=Time.deltaTime;
            // After the recovery time the ratio passes 1 and SmoothStep clamps it, so the scale
            // settles at exactly one. Example: landing (1.2, 0.8) with recovery 0.2, after 0.1 s
            // SmoothStep gives 0.5 and the scale is (1.1, 0.9).
            visual.scale=Vector2.Lerp(startingScale,Vector2.one,Mathf.SmoothStep(0f,1f,elapsed/duration));
        }

        /// <summary>
        /// Setting duration to 0 stops Update from writing scale, so the reset is not overwritten
        /// on the next frame.
        /// </summary>
        public void ResetPose(){duration=0f;if(visual)visual.ResetPose();}
        private void OnDisable()
        {
            if(manager){manager.AttemptRestarted-=ResetPose;manager.StateChanged-=OnStateChanged;}
            manager=null;ResetPose();
        }
    }
}
