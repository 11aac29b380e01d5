/*
 * A hazard actor that stays put until the player enters a column below its starting position, then
 * waits out a delay and falls at a constant speed. Each physics step, FixedUpdate advances the
 * shared elapsed time and animation, then polls CheckForPlayer until playerDetected latches. After
 * that it counts timeSinceDetection and moves the transform down once fallDelay is exceeded. The
 * fall writes the transform position directly, so nothing in this code checks for collisions.
 * ResetActor clears the latch and the counter so the next attempt can trigger afresh.
 */
using UnityEngine;

namespace EldaVel
{
    [DefaultExecutionOrder(-100)]
    /// <summary>Detects the player below it before falling through solid terrain for the rest of the attempt.</summary>
    public sealed class FallingSpike : GameplayActor
    {
        [Header("Detection")]
        [Tooltip("Full width in world units of the detection column centered below the spike. Width 3 reaches 1.5 units to each side. Vertical reach is controlled by Detection Height."),Min(0f)]public float detectionWidth=3f;
        [Tooltip("Maximum vertical detection distance below the starting position. Zero keeps unlimited detection. Use a finite distance in stacked rooms to avoid triggering from another floor."),Min(0f)]public float detectionHeight;

        [Tooltip("Seconds to wait after detecting the player. Once triggered, it still falls if the player moves away. Retry resets the trigger."),Min(0f)]public float fallDelay=0.3f;
        [Header("Movement")]
        [Tooltip("Constant downward speed in world units per second. Continues falling through terrain until the attempt resets."),Min(0f)]public float fallSpeed=12f;
        public bool HasTriggered{get{return playerDetected;}}

        private bool playerDetected;
        private float timeSinceDetection;

        public override void ResetActor()
        {
            base.ResetActor();
            // Clearing both fields after the base reset lets the next attempt detect the player
            // again; a latch left set would resume the countdown and drop the spike with no player
            // below.
            playerDetected=false;timeSinceDetection=0f;
        }

        private void FixedUpdate()
        {
            if(!CanMove)return;
            // Animation does not move, bubble, or alter collision and therefore remains safe while waiting.
            float step=Time.fixedDeltaTime;elapsedTime+=step;UpdateAnimation(step);
            if(!isActiveAndEnabled)return;
            // Detection and counting never happen in the same step: the step that latches the
            // trigger returns here, so the delay starts on the following step.
            if(!playerDetected){CheckForPlayer();return;}
            timeSinceDetection+=step;
            // Strict comparison: the first move comes on the step where the accumulated time first
            // passes fallDelay, so with fallDelay 0 the spike moves on the first counting step.
            if(timeSinceDetection>fallDelay)
                transform.position+=Vector3.down*fallSpeed*step;
        }

        private void CheckForPlayer()
        {
            Vector2 player=GameSession.Instance.Player.Position;
            // The active downward column is a cheap gameplay probe and does not require trigger colliders.
            float vertical=origin.y-player.y;
            // vertical is positive only when the player is below the origin, and a detectionHeight
            // of zero skips the upper bound. Example: origin y 10 and player y 4 give 6, which
            // passes with detectionHeight 0 or 6 but fails with 5.
            bool verticalReach=vertical>0&&(detectionHeight<=0||vertical<=detectionHeight);
            // Strict less-than on half the width: width 3 accepts players less than 1.5 units to
            // either side, so a player exactly 1.5 away is missed and width 0 never detects.
            bool horizontal=Mathf.Abs(player.x-origin.x)<detectionWidth*.5f;
            if(verticalReach&&horizontal)
            {
                playerDetected=true;timeSinceDetection=0f;
                GameSession.Instance.Audio.PlayCue(GameSound.FallingSpike,transform.position);
            }
        }

        private void OnDrawGizmosSelected()
        {
            // Mirror the unlimited/finite downward detection contract used at play time.
            Vector3 start=Application.isPlaying?origin:transform.position;
            Color previous=Gizmos.color;Gizmos.color=Color.red;
            // Uses the same less-or-equal-to-zero test as detection: unlimited height is drawn as
            // a 4-unit open column ending in arrowheads, while finite height is drawn as a closed
            // box of the real size.
            bool unlimited=detectionHeight<=0;
            float height=unlimited?4f:detectionHeight;
            Vector3 end=start+Vector3.down*height;
            if(unlimited)
            {
                Vector3 halfWidth=Vector3.right*detectionWidth*.5f;
                Gizmos.DrawLine(start-halfWidth,start+halfWidth);
                Gizmos.DrawLine(start-halfWidth,end-halfWidth);
                Gizmos.DrawLine(start+halfWidth,end+halfWidth);
                foreach(float side in new[]{-1f,1f})
                {
                    Vector3 point=end+halfWidth*side;
                    // The two short lines rise from the column's lower corner and form a
                    // downward-pointing arrowhead, marking that the column continues.
                    Gizmos.DrawLine(point,point+new Vector3(-.2f,.4f,0));
                    Gizmos.DrawLine(point,point+new Vector3(.2f,.4f,0));
                }
            }
            else Gizmos.DrawWireCube(start+Vector3.down*height*.5f,new Vector3(detectionWidth,height,0));
            // Restores the previous gizmo color so later gizmo drawing is not tinted red.
            Gizmos.color=previous;
        }
    }
}
