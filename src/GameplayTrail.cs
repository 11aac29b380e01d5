/*
 * Two trail controllers stop a TrailRenderer from advancing whenever gameplay is not running. They
 * bake the trail's current shape into a separate mesh object and hide the live trail.
 * GameplayTrail polls GameManager state each LateUpdate and clears itself on AttemptRestarted.
 * PitJumperTrail watches GameSession instead and is driven by calls to Advance and ResetTrail. In
 * both, the frozen flag keeps the bake to a single one per pause, and resuming clears the live
 * trail before it emits again. Each owns its baked GameObject and Mesh and destroys them together
 * with itself.
 */
using UnityEngine;

namespace EldaVel
{
    [RequireComponent(typeof(TrailRenderer))]
    [DefaultExecutionOrder(250)]
    /// <summary>Keeps the player's ground trail paused with the last slow-motion frame.</summary>
    public sealed class GameplayTrail:MonoBehaviour
    {
        private TrailRenderer trail;
        private GameManager manager;
        private GameObject frozenObject;
        private Mesh frozenMesh;
        private bool frozen;

        private void Awake(){trail=GetComponent<TrailRenderer>();ClearTrail();}
        /// <summary>
        /// Subscribing from both OnEnable and Start covers a GameManager that does not exist yet
        /// when this is first enabled; the manager check in Subscribe prevents a second handler.
        /// </summary>
        private void OnEnable()=>Subscribe(); private void Start()=>Subscribe();

        private void Subscribe()
        {
            if(manager||!GameManager.Instance)return;
            manager=GameManager.Instance;manager.AttemptRestarted+=ClearTrail;
        }

        private void LateUpdate()
        {
            if(manager&&manager.State==GameState.Running&&manager.GameplayEnabled)
            {
                // Resuming after a freeze clears the trail so new emission does not join onto the
                // path drawn before the pause.
                if(frozen)ClearTrail();
                trail.enabled=true;trail.emitting=true;return;
            }
            FreezeTrail();
        }

        private void FreezeTrail()
        {
            // Preserve the last visible trail during slow motion instead of redrawing it in fast motion.
            trail.emitting=false;
            // frozen limits the bake to the first non-running frame; later frames only keep
            // emission off.
            if(frozen)return;
            frozen=true;
            // A single point cannot form a ribbon and the bake needs a camera; if either is
            // missing, the live trail is simply disabled with nothing shown in its place.
            if(trail.positionCount>1&&Camera.main)
            {
                if(!frozenObject)
                {
                    frozenObject=new GameObject("Paused "+name+" trail",new System.Type[]{typeof(MeshFilter),typeof(MeshRenderer)});
                    frozenObject.layer=gameObject.layer;frozenMesh=new Mesh{name="Paused trail ribbon"};frozenObject.GetComponent<MeshFilter>().sharedMesh=frozenMesh;
                }
                // The baked object and mesh are created once and reused, while material and
                // sorting are copied again on each freeze to match the live trail.
                var renderer=frozenObject.GetComponent<MeshRenderer>();renderer.sharedMaterial=trail.sharedMaterial;renderer.sortingLayerID=trail.sortingLayerID;renderer.sortingOrder=trail.sortingOrder;
                trail.BakeMesh(frozenMesh,Camera.main,true);frozenObject.SetActive(true);
            }
            trail.enabled=false;
        }

        public void ClearTrail()
        {
            if(trail){trail.Clear();trail.emitting=false;trail.enabled=true;}
            // frozen is cleared even when trail is missing, so the next freeze can bake again.
            frozen=false;if(frozenObject)frozenObject.SetActive(false);
        }
        /// <summary>
        /// Unsubscribing and nulling manager lets Subscribe attach again on the next enable.
        /// </summary>
        private void OnDisable(){if(manager)manager.AttemptRestarted-=ClearTrail;manager=null;ClearTrail();}
        private void OnDestroy(){if(frozenObject)Destroy(frozenObject);if(frozenMesh)Destroy(frozenMesh);}
    }

    [RequireComponent(typeof(TrailRenderer))]
    /// <summary>Brief bounded trail that freezes in its destroyed state while the player pauses.</summary>
    public sealed class PitJumperTrail:MonoBehaviour
    {
        public float lifetime=.28f;
        private TrailRenderer trail;
        private GameObject frozenObject;
        private Mesh frozenMesh;
        private bool frozen;

        private void Awake()
        {
            trail=GetComponent<TrailRenderer>();
            // trail.time bounds how long points stay in the trail; the default is 0.28 seconds.
            trail.emitting=false;trail.time=lifetime;trail.Clear();
        }

        public void ResetTrail()
        {
            // Calling Awake directly covers calls that arrive before this component's own Awake
            // has run.
            if(!trail)Awake();
            trail.Clear();trail.emitting=false;trail.enabled=true;frozen=false;
            if(frozenObject)frozenObject.SetActive(false);
        }

        public void Advance(float dt)
        {
            if(!trail)Awake();
            // A frozen trail is discarded rather than resumed, so the first step after a pause
            // starts a fresh, empty trail.
            if(frozen){trail.Clear();frozenObject.SetActive(false);frozen=false;}
            trail.enabled=true;trail.time=lifetime;trail.emitting=true;
        }

        private void LateUpdate()
        {
            var session=GameSession.Instance;
            // Freezing happens only while a session exists and is not Running, and only once until
            // Advance or ResetTrail clears frozen.
            if(!trail||!session||session.State==GameSession.AttemptState.Running||frozen)return;
            trail.emitting=false;
            // Fewer than two points give nothing to bake; frozen stays false, so later frames try
            // again.
            if(trail.positionCount<2)return;
            if(!frozenObject)
            {
                frozenObject=new GameObject("Paused pit trail",new System.Type[]{typeof(MeshFilter),typeof(MeshRenderer)});
                frozenMesh=new Mesh();frozenObject.GetComponent<MeshFilter>().sharedMesh=frozenMesh;
                var renderer=frozenObject.GetComponent<MeshRenderer>();renderer.sharedMaterial=trail.sharedMaterial;renderer.sortingLayerID=trail.sortingLayerID;renderer.sortingOrder=trail.sortingOrder;
            }
            trail.BakeMesh(frozenMesh,Camera.main,true);
            frozenObject.SetActive(true);trail.enabled=false;
            frozen=true;
        }
        private void OnDestroy(){if(frozenObject)Destroy(frozenObject);if(frozenMesh)Destroy(frozenMesh);}
    }
}
