/*
 * A lethal projectile that moves in a straight line at a fixed velocity for a limited lifetime,
 * advancing only during running gameplay. It listens to GameManager state to pause and resume its
 * child particle systems, and removes itself on restart or on a return to Ready after launch.
 * Launch sets velocity, rotation and lifetime, then runs one step at once. lastMovementStep limits
 * movement to one per Time.fixedTimeAsDouble value, so that call and FixedUpdate in the same
 * physics step do not both move it.
 */
using UnityEngine;

namespace EldaVel
{
    [RequireComponent(typeof(SpriteRenderer),typeof(BoxCollider2D))]
    [DefaultExecutionOrder(-50)]
    /// <summary>Lethal short-lived projectile with active-gameplay-only advancement.</summary>
    public sealed class Projectile:MonoBehaviour
    {
        [Tooltip("Direction the prefab artwork points before rotation. The trail follows the actual path of the projectile in any firing direction.")]
        public Vector2 artworkDirection=Vector2.left;
        private Vector2 velocity;
        private float remainingLifetime;
        private GameManager gameManager;
        private bool running,launched;
        private ParticleSystem[] particles;
        private double lastMovementStep=double.NegativeInfinity;

        public Quaternion RotationForDirection(Vector2 direction)
        {
            // A near-zero direction returns identity instead of an undefined angle, and a
            // near-zero artworkDirection falls back to left. Example: artwork pointing left and a
            // direction of up give a signed angle of -90 degrees.
            if(direction.sqrMagnitude<.0001f)return Quaternion.identity;
            Vector2 source=artworkDirection.sqrMagnitude>.0001f?artworkDirection:Vector2.left;
            return Quaternion.Euler(0,0,Vector2.SignedAngle(source,direction));
        }

        private void Awake(){particles=GetComponentsInChildren<ParticleSystem>(true);}

        private void OnEnable()
        {
            gameManager=GameManager.Instance;
            if(gameManager==null)return;
            gameManager.StateChanged+=HandleStateChanged;
            gameManager.AttemptRestarted+=Remove;
            HandleStateChanged(gameManager.State);
        }

        private void OnDisable()
        {
            if(gameManager==null)return;
            gameManager.StateChanged-=HandleStateChanged;
            gameManager.AttemptRestarted-=Remove;
            gameManager=null;
        }

        private void HandleStateChanged(GameState state)
        {
            running=state==GameState.Running;
            foreach(var particle in particles)
            {
                // Passing false pauses or resumes only this system, not its children; the array
                // already holds every child system.
                if(running&&particle.isPaused)particle.Play(false);
                else if(!running&&particle.isPlaying)particle.Pause(false);
            }
            // A launched projectile is removed on a return to Ready, while one not yet launched
            // survives.
            if(state==GameState.Ready&&launched)Remove();
        }

        public void Launch(Vector2 startingVelocity,float lifetime)
        {
            velocity=startingVelocity;
            if(startingVelocity.sqrMagnitude>.0001f)transform.rotation=RotationForDirection(startingVelocity);
            // Lifetime is at least one second, so a requested 0.5 becomes 1.
            remainingLifetime=Mathf.Max(1f,lifetime);launched=true;
            FixedUpdate();
        }

        private void FixedUpdate()
        {
            // running is set only by HandleStateChanged; without a GameManager at enable time, the
            // projectile neither moves nor expires.
            if(!launched||!running||gameManager==null||!gameManager.GameplayEnabled)return;
            if(lastMovementStep==Time.fixedTimeAsDouble)return;
            lastMovementStep=Time.fixedTimeAsDouble;
            var step=Time.fixedDeltaTime;
            remainingLifetime-=step;
            // Lifetime is checked before moving, so the last step removes the projectile without a
            // final move.
            if(remainingLifetime<=0f){Remove();return;}
            transform.position+=(Vector3)(velocity*step);
        }

        /// <summary>
        /// Deactivating first stops it at once, since Destroy takes effect only at the end of the
        /// frame; OnDisable unsubscribes as part of this.
        /// </summary>
        public void Remove(){gameObject.SetActive(false);Destroy(gameObject);}
    }
}
